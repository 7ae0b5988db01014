/*
 * Carries what the path page shows for one beta tester or applicant, plus the preview row for
 * removals that are due. The profile keeps stored UTC times and lists of applications, star
 * ratings, history and role requests. From these it derives local times, status labels and rating
 * summaries. Status 0 together with the latest application decides whether the person counts as an
 * applicant or as having no status.
 */
namespace MibeNix.Contracts.Companies;

/// <summary>Eine Zeile in der Vorschau der anstehenden Entzüge.</summary>
public sealed class Betaentzugsvorschauzeile
{
    public int UserId { get; init; }
    public string Wer { get; init; } = "";
    public int TageOhneBewertung { get; init; }
    public DateTime? LetzteBewertungAm { get; init; }
}

/// <summary>Alles, was die Pfadseite zu einem Betatester anzeigt.</summary>
public sealed class Betatesterprofil
{
    public int UserId { get; init; }
    public string Wer { get; init; } = "";

    /// <summary>0 keiner, 1 aktiv, 2 deaktiviert.</summary>
    public int Status { get; init; }
    public DateTime? SeitAm { get; init; }
    public string? Notiz { get; init; }
    public string? NotizVon { get; init; }
    public DateTime? NotizAm { get; init; }

    public bool KurzVorEntzug { get; init; }

    /// <summary>Tage seit der letzten Sternebewertung.</summary>
    public int TageOhneBewertung { get; init; }

    /// <summary>Die Discord-Bindung. Leer, solange keine besteht.</summary>
    public string? DiscordId { get; init; }
    public string? DiscordName { get; init; }

    /// <summary>
    /// An empty string counts as not linked, the same as null.
    /// </summary>
    public bool DiscordVerknuepft => DiscordId is { Length: > 0 };

    public Betabewerbungszeile? LetzteBewerbung { get; init; }
    public IReadOnlyList<Betabewerbungszeile> AlleBewerbungen { get; init; } = [];
    public IReadOnlyList<Sternebewertungszeile> Sterne { get; init; } = [];
    public IReadOnlyList<Betaverlaufzeile> Verlauf { get; init; } = [];

    /// <summary>Die Rollenwünsche.</summary>
    public IReadOnlyList<Betarollenzeile> Rollenverlauf { get; init; } = [];

    public bool HatNotizVon => NotizVon is { Length: > 0 };

    public DateTime? SeitOrt => SeitAm is { } t
        ? DateTime.SpecifyKind(t, DateTimeKind.Utc).ToLocalTime()
        : null;

    public DateTime? NotizAmOrt => NotizAm is { } t
        ? DateTime.SpecifyKind(t, DateTimeKind.Utc).ToLocalTime()
        : null;

    /// <summary>
    /// For Status 0 and for any value other than 1 or 2, the label depends on whether the latest
    /// application is still open.
    /// </summary>
    public string Statusname => Status switch
    {
        1 => "Aktiv",
        2 => "Pausiert",
        _ => IstBewerber ? "Bewerbung offen" : "Kein Beta-Tester",
    };

    public bool IstAktiv => Status == 1;
    public bool IstDeaktiviert => Status == 2;

    /// <summary>Bewerber ist, wer keinen Status und eine offene Bewerbung hat.</summary>
    public bool IstBewerber => Status == 0 && LetzteBewerbung is { IstOffen: true };

    public bool IstTester => !IstBewerber;

    public bool OhneStatus => Status == 0 && !IstBewerber;

    /// <summary>
    /// An empty list yields 0 here, where Average would throw.
    /// </summary>
    public double SterneSchnitt => Sterne.Count == 0 ? 0 : Sterne.Average(s => s.Sterne);

    /// <summary>
    /// Counts per star level from 5 down to 1, so ratings 5, 5 and 3 give "5★ 2    4★ 0    3★ 1
    /// 2★ 0    1★ 0". Values outside 1 to 5 are not counted.
    /// </summary>
    public string SterneVerteilungstext => string.Join(
        "    ",
        Enumerable.Range(1, 5).Reverse().Select(stufe => $"{stufe}★ {Sterne.Count(s => s.Sterne == stufe)}"));
}
