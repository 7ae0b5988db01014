using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class ProduktschluesselTeil : UserControl
{
    /// <summary>
    /// Loads the view's layout from its paired AXAML file.
    /// </summary>
    public ProduktschluesselTeil()
    {
        // Must run first, or named controls stay unset.
        this.InitializeComponent();
        // Die zuletzt geprüften Schlüssel stehen als Zeile aus ProduktschluesselTeil.Schluesselzeile.
        Zuletztliste.ItemTemplate = SchluesselZeile;
    }
}
