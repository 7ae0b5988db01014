namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Eintrag im Updatearchiv, alles schon als Zeile berechnet, die Tafel druckt nur noch.
/// </summary>
public sealed class Fassungszeile
{
    public string Version { get; init; } = "";
    public long Groesse { get; init; }
    public bool IstStabil { get; init; }
    public bool IstBeta { get; init; }
    public DateTime Abgelegt { get; init; }

    /// <summary>
    /// The size in bytes is shown as whole MiB in current-culture format: 157286400 bytes gives
    /// "150 MB".
    /// </summary>
    public string Groessentext => $"{Groesse / 1024.0 / 1024.0:N0} MB";
    /// <summary>
    /// Abgelegt is treated as UTC whatever Kind it carries, then shown in the machine's local time.
    /// </summary>
    public DateTime AbgelegtOrt => DateTime.SpecifyKind(Abgelegt, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// A version may be stable and beta at once. Neither flag set means it is archived but not
    /// delivered.
    /// </summary>
    public string Zustand => (IstStabil, IstBeta) switch
    {
        (true, true) => "Stabil und Beta",
        (true, _) => "Stabil",
        (_, true) => "Beta",
        _ => "Liegt bereit"
    };

    /// <summary>Stabil oder Beta, also an die Nutzer ausgeliefert.</summary>
    public bool Ausgeliefert => IstStabil || IstBeta;
}

/// <summary>Der Stand des Updatearchivs: alle Fassungen, dazu die stabile und die Beta.</summary>
public sealed class Updatestand
{
    public IReadOnlyList<Fassungszeile> Fassungen { get; init; } = Array.Empty<Fassungszeile>();
    public string Stabil { get; init; } = "";
    public string Beta { get; init; } = "";

    /// <summary>„Stabil 2.14.50 · Beta 2.14.56".</summary>
    public string Kopfzeile => "Stabil " + Stabil + " · Beta " + Beta;
    /// <summary>Beide sind gesetzt und unterscheiden sich.</summary>
    public bool BetaHinkt => Beta.Length > 0 && Stabil.Length > 0 && Beta != Stabil;
}

/// <summary>Eine einzelne App-Installation.</summary>
public sealed class Updatenutzer
{
    public string Name { get; init; } = "";
    public string Version { get; init; } = "";
    public int UserId { get; init; }
    public DateTime Zuletzt { get; init; }
    public bool OpenBeta { get; init; }

    /// <summary>
    /// The last-seen time is read as UTC and printed locally. An empty version shows as
    /// "unbekannt".
    /// </summary>
    public string Zeile => $"Fassung {(Version.Length > 0 ? Version : "unbekannt")} · zuletzt da {DateTime.SpecifyKind(Zuletzt, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}{(OpenBeta ? " · Open Beta" : "")}";
}

/// <summary>Ein Balken der Fassungsverteilung.</summary>
public sealed class Fassungsanteil
{
    public string Version { get; init; } = "";
    public int Tag { get; init; }
    public int Woche { get; init; }
    public double Balken { get; init; }
    public bool IstAktuell { get; init; }

    /// <summary>„3 heute · 11 in 7 Tagen".</summary>
    public string Zahlen => $"{Tag} heute · {Woche} in 7 Tagen";
}
