using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Der API-Zugang: Ein Schlüssel pro Spedition, mit dem eine Webseite die
/// Daten der Spedition lesen kann. Zwei Pakete: Webseite mit Touren,
/// Statistik und Erlösen, oder Vollzugriff zusätzlich mit Fuhrpark.
/// </summary>
public partial class ApiZugangAnsicht : UserControl
{
    /// <summary>
    /// Loads the XAML layout; its bindings expect an ApiZugangViewModel as DataContext, set from
    /// outside.
    /// </summary>
    public ApiZugangAnsicht() => InitializeComponent();
}
