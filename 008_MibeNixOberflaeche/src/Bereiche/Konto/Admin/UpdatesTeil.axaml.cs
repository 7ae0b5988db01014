using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Die Oberfläche selbst steht in der Datei `UpdatesTeil.axaml`.
/// </summary>
public class UpdatesTeil : UserControl {
    public UpdatesTeil() {
        InitializeComponent();
    }
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true) {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
