namespace MibeNix.Contracts.Companies;

// Reine Regeln des Anfrageweges: Wer darf fragen, taugt der Grund, und wie lange
// hält sich eine Anfrage. Durchsetzen und den Brief schreiben tut der Dienst.
public sealed record Rollenwechselwunsch(int RolleId, string Grund);
public sealed record Rollenwechselentscheid(bool Annehmen);
public static class Rollenwechselregeln
{
    // Ohne Antwort verfällt eine Anfrage nach dieser Frist.
    public static readonly TimeSpan Frist = TimeSpan.FromDays(7);
    public const int GrundMindestens = 3;
    public const int GrundHoechstens = 300;

    /// <summary>
    /// Relies on the enum order: every system role at or above CreativeTeam may ask.
    /// </summary>
    public static bool DarfAnfragen(Systemrolle rolle) => rolle >= Systemrolle.CreativeTeam;

    // Der getrimmte Grund muss zwischen Mindest- und Höchstlänge liegen.
    public static bool GrundTaugt(string? grund)
    {
        // Null counts as empty, so it fails the minimum length, just like a reason made only of
        // spaces.
        int laenge = (grund ?? "").Trim().Length;
        return laenge is >= GrundMindestens and <= GrundHoechstens;
    }

    // Der Text der Anfrage, wie ihn die Spedition erhält.
    public static string Anfragetext(string name, string alteRolle, string neueRolle, string grund)
        => $"Das MibeNix-Team möchte {name} von {(alteRolle.Length > 0 ? alteRolle : "ohne Rolle")} zu {neueRolle} machen. " +
           $"Grund: {grund} Unter Spedition, Personal kann jeder mit Geschäftsführung annehmen oder ablehnen. " +
           "Ohne Antwort verfällt die Anfrage nach sieben Tagen.";
}

public sealed class Rollenwahl
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
}
public sealed class Rollenwechselanfrage
{
    public int Id { get; init; }
    public int UserId { get; init; }
    public string Name { get; init; } = "";
    public string AlteRolle { get; init; } = "";
    public string NeueRolle { get; init; } = "";
    public string Grund { get; init; } = "";
    public string AngefragtVon { get; init; } = "";
    public DateTime AngefragtAm { get; init; }
    public string Ueberschrift => Anzeigetext.Text("{0}: {1} → {2}", Name, AlteRolle.Length > 0 ? AlteRolle : Anzeigetext.Text("ohne Rolle"), NeueRolle);
    /// <summary>
    /// AngefragtAm is treated as UTC whatever its Kind, then shown in the local time zone.
    /// </summary>
    public string Untertitel => Anzeigetext.Text("Angefragt von {0} am {1:dd.MM.yyyy HH:mm}. Grund: {2}", AngefragtVon, DateTime.SpecifyKind(AngefragtAm, DateTimeKind.Utc).ToLocalTime(), Grund);
    /// <summary>
    /// Age is measured against UtcNow, so AngefragtAm is expected to be UTC here as well.
    /// </summary>
    public string Steckbriefzeile => "Rollenwechsel zu " + NeueRolle + " angefragt, wartet auf die Spedition " + Lageregeln.Alter(AngefragtAm, DateTime.UtcNow);
}
