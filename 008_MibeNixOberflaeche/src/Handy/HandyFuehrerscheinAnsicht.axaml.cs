using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Führerschein-Übersicht im Handy: je Zeile eine Beschreibung und ein Aktions-Button,
/// bei Bedarf mit Rückfrage („Abbrechen" / „Verlängern"). Unten ein Fehlerhinweis.
/// </summary>
public partial class HandyFuehrerscheinAnsicht : UserControl
{
    public HandyFuehrerscheinAnsicht()
    {
        // Loads the paired axaml. Its bindings are compiled against Fuehrerscheinbereich,
        // so the DataContext must be of that type.
        InitializeComponent();
    }
}
