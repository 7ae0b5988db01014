using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Jobs;

/// <summary>
/// Wann ein gespeicherter Auftrag nach einem Spielstart neu aufgenommen werden darf.
/// </summary>
public static class Fortsetzregeln
{
    /// <summary>
    /// Ob die aktuelle Fahrt zum gemerkten Auftrag passt: gleiche Spielwelt, gleiche Fracht,
    /// gleicher Zielort. Die Herkunft zählt nur, wenn sie gespeichert ist.
    /// </summary>
    public static bool PasstGenau(LaufenderAuftrag auftrag, TelemetrieStand stand) =>
        stand.AuftragLaeuft &&
        auftrag.Spiel == (stand.IstAts ? Zielkarten.Ats : Zielkarten.Ets2) &&
        Gleich(auftrag.Fracht, stand.Fracht.Length > 0 ? stand.Fracht : stand.FrachtKennung) &&
        Gleich(auftrag.NachStadt, stand.NachStadt) &&
        (auftrag.VonStadt.Length == 0 || Gleich(auftrag.VonStadt, stand.VonStadt));

    /// <summary>Was der Spieler tun muss, sobald Fracht und Fahrtziel parat sind.</summary>
    public static string Hinweis(LaufenderAuftrag auftrag) =>
        auftrag.VonStadt.Length == 0
            ? Anzeigetext.Text("Lade im Spiel genau {0} nach {1}, dann kannst du fortsetzen.", auftrag.Fracht, Stadtanzeige.Name(auftrag.NachStadt))
            : Anzeigetext.Text("Lade im Spiel genau {0} von {1} nach {2}, dann kannst du fortsetzen.",
                auftrag.Fracht, Stadtanzeige.Name(auftrag.VonStadt), Stadtanzeige.Name(auftrag.NachStadt));

    /// <summary>
    /// An empty or all-blank saved value never matches, even when the game value is blank as well.
    /// So a job with no cargo or destination can never be resumed. Leading and trailing spaces and
    /// letter case are ignored on both sides.
    /// </summary>
    private static bool Gleich(string auftrag, string spiel) =>
        auftrag.Trim().Length > 0 && string.Equals(auftrag.Trim(), spiel.Trim(), StringComparison.OrdinalIgnoreCase);
}
