namespace MibeNix.Contracts.Companies;

/// <summary>Eine Spedition in der eigenen Gesellschaftsübersicht.</summary>
public sealed class Speditionsuebersichtszeile
{
    /// <summary>Die Nummer der Spedition.</summary>
    public int Id { get; init; }

    /// <summary>Der Name der Spedition.</summary>
    public string Name { get; init; } = "";

    /// <summary>Das Kürzel der Spedition, sofern sie eins trägt.</summary>
    public string? Tag { get; init; }

    /// <summary>Der Name des Besitzers.</summary>
    public string Besitzer { get; init; } = "";

    /// <summary>Die Logoadresse, sofern gesetzt.</summary>
    public string? LogoUrl { get; init; }

    /// <summary>Die Anzahl der Mitglieder.</summary>
    public int Mitglieder { get; init; }

    /// <summary>Der Kassenstand der Spedition.</summary>
    public long KasseCents { get; init; }

    /// <summary>Die in den letzten sieben Tagen von der Spedition abgewickelten Fahrten.</summary>
    public int FahrtenWoche { get; init; }

    /// <summary>Der Zeitpunkt der letzten Aktivität in UTC, sofern es eine gab.</summary>
    public DateTime? ZuletztAktiv { get; init; }

    /// <summary>Der Anzeigename, mit vorangestelltem Kürzel, sofern eins gesetzt ist.</summary>
    public string Kopf =>
        Tag is { Length: > 0 } tag ? $"[{tag}] {Name}" : Name;

    /// <summary>Der Kassenstand, geschrieben.</summary>
    public string Kasse =>
        $"{KasseCents / 100m:N0} €";

    /// <summary>Besitzer, Mitgliederzahl und Nummer.</summary>
    public string Untertitel =>
        $"{Besitzer} · {(Mitglieder == 1 ? "1 Mitglied" : $"{Mitglieder} Mitglieder")} · Nummer {Id}";

    /// <summary>Wann die Spedition zum letzten Mal etwas getan hat, örtlich geschrieben.</summary>
    public string Aktivzeile => ZuletztAktiv is { } zuletzt
        ? $"zuletzt {DateTime.SpecifyKind(zuletzt, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}"
        : "noch keine Fahrt";

    /// <summary>Die abgewickelten Fahrten.</summary>
    public string Wochenzeile =>
        FahrtenWoche == 1 ? "1 Fahrt in sieben Tagen" : $"{FahrtenWoche} Fahrten in sieben Tagen";
}

/// <summary>Das geöffnete Blatt einer Spedition: Kopfdaten, Fuhrpark, Mitglieder,
/// Niederlassungen.</summary>
public sealed class Speditionsblatt
{
    /// <summary>Die Kopfdaten.</summary>
    public Speditionsuebersichtszeile Kopfdaten { get; init; } = new Speditionsuebersichtszeile();

    /// <summary>Die Zugmaschinen.</summary>
    public int Lkw { get; init; }

    /// <summary>Die Auflieger.</summary>
    public int Anhaenger { get; init; }

    /// <summary>Die offenen Aufträge.</summary>
    public int OffeneFahrten { get; init; }

    /// <summary>Die offenen Abrechnungen.</summary>
    public int OffeneAbrechnungen { get; init; }

    /// <summary>Die Mitglieder.</summary>
    public IReadOnlyList<Speditionsmitglied> Mitglieder { get; init; } = Array.Empty<Speditionsmitglied>();

    /// <summary>Die Niederlassungen.</summary>
    public IReadOnlyList<Speditionsniederlassung> Niederlassungen { get; init; } = Array.Empty<Speditionsniederlassung>();
}

/// <summary>Ein Mitglied der eigenen Spedition.</summary>
public sealed class Speditionsmitglied
{
    /// <summary>Die Nummer des Mitglieds.</summary>
    public int Id { get; init; }

    /// <summary>Der Name des Mitglieds.</summary>
    public string Name { get; init; } = "";

    /// <summary>Die Rolle, wenn eine vergeben ist; sonst nichts.</summary>
    public string? Rolle { get; init; }

    /// <summary>Ob das Mitglied Besitzer der Spedition ist.</summary>
    public bool Besitzer { get; init; }

    /// <summary>Ob das Mitglied gesperrt ist.</summary>
    public bool Gesperrt { get; init; }

    /// <summary>Der Zeitpunkt der letzten Aktivität des Mitglieds in UTC.</summary>
    public DateTime Zuletzt { get; init; }

    /// <summary>Rolle und Zustand, in einer Zeile.</summary>
    public string Untertitel
    {
        // Computed on every read from the current property values; nothing is cached, so it always
        // reflects the latest init values of Rolle, Besitzer and Gesperrt.
        get
        {
            // Treats both a null and an empty role as "Ohne Rolle", so a blank role string from
            // the source never shows as an empty subtitle.
            var rolle = Rolle is { Length: > 0 } r ? r : "Ohne Rolle";
            // The owner flag takes precedence over any role: an owner who also holds a role is
            // shown only as "Besitzer", and the role text is discarded.
            var art = Besitzer ? "Besitzer" : rolle;
            // The lock marker is appended after the owner or role text rather than replacing it,
            // so a locked owner reads "Besitzer · gesperrt".
            return Gesperrt ? $"{art} · gesperrt" : art;
        }
    }

    /// <summary>Der Zeitpunkt der letzten Aktivität des Mitglieds in Ortszeit.</summary>
    public DateTime ZuletztOrt =>
        DateTime.SpecifyKind(Zuletzt, DateTimeKind.Utc).ToLocalTime();
}

/// <summary>Eine Niederlassung auswärts.</summary>
public sealed class Speditionsniederlassung
{
    /// <summary>Der Ort.</summary>
    public string Stadt { get; init; } = "";

    /// <summary>Die Nummer der Niederlassung.</summary>
    public int Id { get; init; }

    /// <summary>Die LKW-Stellplätze vor Ort.</summary>
    public int Stellplaetze { get; init; }

    /// <summary>Die Anhängerstellplätze vor Ort.</summary>
    public int Anhaengerplaetze { get; init; }

    /// <summary>Die Plätze, zahlenweise.</summary>
    public string Untertitel =>
        $"{Stellplaetze} LKW · {Anhaengerplaetze} Anhänger";
}
