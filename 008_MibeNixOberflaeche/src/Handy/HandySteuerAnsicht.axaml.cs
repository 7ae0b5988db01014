// ═══════════════════════════════════════════════════════════════════════════
//                            Steuer-Bedienteil
// ═══════════════════════════════════════════════════════════════════════════
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Steuer-Bedienteil: Steuererklärung mit Führerschein, LKW-Kauf,
/// Versicherung, Werkstattkosten und Sprit vom eigenen LKW.
/// </summary>
public partial class HandySteuerAnsicht : UserControl
{
    /// <summary>
    /// Code-behind only; all state and commands come through the bound Fahrersteuerbereich, so the
    /// view holds no logic of its own.
    /// </summary>
    public HandySteuerAnsicht()
    {
        // Loads the AXAML layout; without it the panel stays empty.
        InitializeComponent();
    }
}
