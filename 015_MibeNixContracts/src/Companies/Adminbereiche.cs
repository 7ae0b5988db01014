using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Punkt, der im Webpanel links im Alltagsbereich auftaucht.
/// </summary>
public sealed record Bereichsinfo(

    Adminbereich Bereich,

    // So heißt der Punkt im Menü.
    string Name,

    // Ein kurzer Satz darunter, wozu der Bereich da ist.
    string Erklaerung,

    // Ab welcher Rolle der Punkt zu sehen ist. Unter dieser Stufe bleibt er
    // ausgegraut stehen, mit dem genauen Grund, statt einfach zu fehlen.
    Systemrolle Ab,

    // In welchem Teil der linken Leiste der Punkt steht.
    AdminNavGruppe Gruppe = AdminNavGruppe.Support);

/// <summary>
/// Der Aufbau des Web-Systempanels. Welcher Punkt mit welchem Namen und von
/// welcher Stufe an da ist.
/// </summary>
public static class Adminbereiche
{
    /// <summary>
    /// Keep Katalog above Alle. Static fields start up in the order they are written, so if Alle
    /// came first it would sort a null array and the type would fail to initialise. The order
    /// inside this array does not matter, because Alle sorts it.
    /// </summary>
    private static readonly Bereichsinfo[] Katalog =
    {
        new(Adminbereich.Dashboard, "Übersicht", "Offene Logs, Tickets und Anträge auf einen Blick",
            Systemrolle.Supporter, AdminNavGruppe.Start),
        new(Adminbereich.Lage, "Lage", "Wer ist online, was läuft gerade, was bleibt liegen",
            Systemrolle.Supporter, AdminNavGruppe.Support),
        new(Adminbereich.Fehler, "Ereignislogs", "Was die Apps melden: wer, wann, was, und abarbeiten",
            Systemrolle.Supporter, AdminNavGruppe.Support),
        new(Adminbereich.Tickets, "Tickets", "Was Nutzer melden, mit Verlauf und Antwort",
            Systemrolle.Supporter, AdminNavGruppe.Support),
        new(Adminbereich.Benutzer, "Benutzer", "Person suchen, Steckbrief, LKW, Nachricht, Sperre",
            Systemrolle.Supporter, AdminNavGruppe.Support),
        new(Adminbereich.Produktschluessel, "Produktschlüssel", "Prüfen, ob ein Schlüssel von uns stammt und ob er eingelöst wurde",
            Systemrolle.Supporter, AdminNavGruppe.Support),
        new(Adminbereich.Fahrten, "Fahrten", "Fahrten nachsehen, richtigstellen, löschen",
            Systemrolle.Supporter, AdminNavGruppe.Support),
        new(Adminbereich.Antraege, "Anträge", "Namensänderungen sehen und entscheiden",
            Systemrolle.Supporter, AdminNavGruppe.Betrieb),
        new(Adminbereich.Speditionen, "Speditionen und Fuhrpark",
            "Jede Spedition als Karte, mit Kasse, Niederlassungen, Fuhrpark und Mitgliedern",
            Systemrolle.Moderator, AdminNavGruppe.Betrieb),
        new(Adminbereich.BetaTester, "Beta Tester", "Bewerbungen, Liste und Feedback der Beta-Tester",
            Systemrolle.Superadmin, AdminNavGruppe.Betrieb),
        new(Adminbereich.Funktionen, "Funktionen", "Welche Funktionen noch in Beta sind und welche schon Stable",
            Systemrolle.Superadmin, AdminNavGruppe.Betrieb),
        new(Adminbereich.Abos, "Abos", "Probezeit, Käufe und Zustimmungen zum Ingame-Overlay",
            Systemrolle.Superadmin, AdminNavGruppe.Betrieb),
        new(Adminbereich.Auffaellig, "Auffälliges", "Unmögliche Fahrten der letzten 30 Tage",
            Systemrolle.Moderator, AdminNavGruppe.Betrieb),
        new(Adminbereich.Betrieb, "Betrieb", "Wartungsmodus, Steam-Sperren und Namensfilter",
            Systemrolle.Moderator, AdminNavGruppe.Betrieb),
        new(Adminbereich.Ankuendigungen, "Ankündigungen", "Eine Nachricht, die jeder in der App liest",
            Systemrolle.Moderator, AdminNavGruppe.Betrieb),
        new(Adminbereich.Umfragen, "Umfragen", "Fragen an alle Nutzer stellen und die Antworten lesen",
            Systemrolle.Moderator, AdminNavGruppe.Betrieb),
        new(Adminbereich.Systemrollen, "Systemrollen", "Wer im Team welche Stufe hat",
            Systemrolle.Superadmin, AdminNavGruppe.Leitung),
        new(Adminbereich.Updates, "Updates", "Welche Fassung stabil ist, welche Beta",
            Systemrolle.Supervisor, AdminNavGruppe.Leitung),
        new(Adminbereich.Protokoll, "Protokoll", "Wer hat wann was geändert",
            Systemrolle.Supervisor, AdminNavGruppe.Leitung),
        new(Adminbereich.Datenbank, "Datenbank", "Einträge im Rohzustand, wenn sonst nichts mehr hilft",
            Systemrolle.Supervisor, AdminNavGruppe.Leitung),
    };

    /// <summary>Was angezeigt wird und wer es öffnen darf: immer auf einmal.</summary>
    public static Bereichsinfo Info(Adminbereich bereich) =>
        Alle.First(b => b.Bereich == bereich);

    /// <summary>
    /// Darf die Rolle den Bereich öffnen? Unter dieser Stufe bleibt der Punkt
    /// ausgegraut stehen, statt dass er fehlt.
    /// </summary>
    public static bool Darf(Systemrolle eigene, Adminbereich bereich) =>
        eigene >= Info(bereich).Ab;

    /// <summary>Der erste Bereich, den diese Rolle überhaupt sehen kann.</summary>
    public static Adminbereich Erster(Systemrolle eigene)
    {
        // Checked before the loop because Alle puts the highest-rank areas first. Without it, a
        // Supervisor would land in Updates instead of the overview.
        if (Darf(eigene, Adminbereich.Dashboard)) return Adminbereich.Dashboard;
        foreach (var b in Alle)
            if (Darf(eigene, b.Bereich)) return b.Bereich;
        // Used when the role can open nothing. The caller still gets the overview, but it shows
        // greyed out.
        return Adminbereich.Dashboard;
    }

    /// <summary>
    /// Warum dieser Bereich gerade ausgegraut ist. Leer, wenn die Rolle ihn
    /// öffnen darf.
    /// </summary>
    public static string Sperrgrund(Systemrolle eigene, Adminbereich bereich)
    {
        // Info runs before the permission check, so an area without a catalog entry throws here
        // too, even for roles that could open it. An empty string means the area is not greyed
        // out.
        var info = Info(bereich);
        if (Darf(eigene, bereich)) return "";
        return $"Dieser Bereich ist ab {Systemrollen.Name(info.Ab)}. " +
               $"Du bist {Systemrollen.Name(eigene)}.";
    }

    /// <summary>Die Reihenfolge im Menü. Bei gleicher Rolle gewinnt die alte.</summary>
    public static readonly IReadOnlyList<Bereichsinfo> Alle =
        Katalog.OrderByDescending(b => b.Ab).ThenBy(b => (int)b.Bereich).ToList();
}
