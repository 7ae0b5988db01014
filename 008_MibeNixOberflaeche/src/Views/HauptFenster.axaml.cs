using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.CodeDom.Compiler;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Oberflaeche.Views;

public class HauptFenster : Window
{
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    internal LayoutTransformControl Skalierung;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    internal ShellAnsicht Ansicht;

    public HauptFenster()
    {
        InitializeComponent();
    }

    /// <summary>Zugriff auf die Shell-Ansicht (der eigentliche Inhalt).</summary>
    public ShellAnsicht Shell => Ansicht;

    /// <summary>Wechselt die Ansicht innerhalb des Fensters ohne Neustart.</summary>
    public void SetzeAnsicht(ShellAnsicht ansicht)
    {
        Skalierung.Child = ansicht;
        Ansicht = ansicht;
    }

    /// <summary>
    /// Skaliert die gesamte Darstellung stufenlos über das LayoutTransformControl.
    /// </summary>
    public void SetzeDarstellung(int prozent)
    {
        double faktor = Darstellungsregeln.Faktor(prozent);
        Skalierung.LayoutTransform = new Avalonia.Media.ScaleTransform(faktor, faktor);
    }
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        var nameScope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope((global::Avalonia.LogicalTree.ILogical)this);
        Skalierung = nameScope?.Find<global::Avalonia.Controls.LayoutTransformControl>("Skalierung");
        Ansicht = nameScope?.Find<global::MibeNix.Oberflaeche.Views.ShellAnsicht>("Ansicht");
    }
}
