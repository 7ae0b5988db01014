using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Die Oberfläche selbst steht in der Datei `UpdatesTeil.axaml`.
/// </summary>
public partial class UpdatesTeil : UserControl {
    public UpdatesTeil() {
        InitializeComponent();
    }
}
