using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Der Tisch am Admin-Haus: links die Tabellenblätter, rechts die Zeilen des gewählten
/// Blatts mit einer Suche und die Felder einer geöffneten Zeile.
/// </summary>
[SuppressMessage("Trimming", "IL2026", Justification = "CommunityToolkit")]
[SuppressMessage("Trimming", "IL2091", Justification = "CommunityToolkit")]
[SuppressMessage("Trimming", "IL2075", Justification = "CommunityToolkit")]
public partial class DatenbankTeil : Avalonia.Controls.UserControl
{
    /// <summary>
    /// Loads the XAML with bindings compiled against AdminpanelViewModel. The constructor sets no
    /// DataContext, so the caller must supply an AdminpanelViewModel, or the bindings show nothing.
    /// </summary>
    public DatenbankTeil() => InitializeComponent(true);
}
