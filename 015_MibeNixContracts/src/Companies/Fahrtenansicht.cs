using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Wie viele Fahrten welcher Filtergruppe vorliegen. Es gibt diese Zahlen für das
/// ganze Archiv ohne Filter und je Spiel, damit die Umschalter schon vor dem
/// Abrufen die Zahl der jeweiligen Gruppe zeigen können.
/// </summary>
public sealed class Fahrtenzahlen
{
    public int Alle { get; init; }

    public int Laufend { get; init; }

    public int Liegt { get; init; }

    public int Abgeliefert { get; init; }

    public int Abgebrochen { get; init; }

    public int Auffaellig { get; init; }

    public int Papierkorb { get; init; }

    /// <summary>
    /// Any filter without its own case, including Alle, falls back to the total for the whole
    /// archive.
    /// </summary>
    public int Anzahl(Fahrtenfilter filter) => filter switch
    {
        Fahrtenfilter.Laufend => Laufend,
        Fahrtenfilter.Liegt => Liegt,
        Fahrtenfilter.Abgeliefert => Abgeliefert,
        Fahrtenfilter.Abgebrochen => Abgebrochen,
        Fahrtenfilter.Auffaellig => Auffaellig,
        Fahrtenfilter.Papierkorb => Papierkorb,
        _ => Alle,
    };
}

/// <summary>
/// Ein Spielereignis für die Meldungsspalte der Fahrten-Detailansicht. Die Aufbereitung
/// als Text kommt vom Server, die Browser und der Client teilen sich damit dieselbe
/// Darstellung. Kennt der Server zu einem Ereignis keinen Fahrteintrag, ist <see
/// cref="Spiel"/> 0 und es bleibt beim Zeitpunkt und dem Text ohne Ort.
/// </summary>
public sealed class Fahrtereigniszeile
{
    /// <summary>Wann das Spiel das Ereignis gemeldet hat (UTC).</summary>
    public DateTime Zeitpunkt { get; init; }

    public string Text { get; init; } = "";

    /// <summary>Farbton wie in <c>Fahrtenregeln.Ereignston</c>: gruen, rot, gelb oder cyan.</summary>
    public string Ton { get; init; } = "";

    public string? Ort { get; init; }

    public long BetragCents { get; init; }

    /// <summary>1 für ATS, 2 für ETS2, 0 wenn das Ereignis zu keiner Fahrt gehört.</summary>
    public int Spiel { get; init; }

    /// <summary>
    /// Die Meldung als Satz mit Ort und Betrag.
    /// </summary>
    public string Zeile
    {
        get
        {
            // A null or empty place adds nothing, so the sentence never ends in a bare "in".
            var anWo = Ort?.Length > 0 ? $" in {Ort}" : "";
            // Any Spiel other than 1, including 0 for events without a drive, takes the ETS2
            // currency sign.
            var zeichen = Waehrung.Zeichen(Spiel == 1 ? "ATS" : "ETS2");
            // Cents are shown as whole units without decimals, so 12345 cents reads as "123
            // €"-style text with the sign of the game; zero or negative amounts leave the part
            // out.
            var fuer = BetragCents > 0 ? $" für {BetragCents / 100m:N0} {zeichen}" : "";
            return $"{Text}{anWo}{fuer}";
        }
    }

    /// <summary>Uhrzeit in Ortszeit.</summary>
    public string Wann => Fahrtenregeln.Uhrzeit(Zeitpunkt, DateTime.UtcNow);

    // Die Eigenschaften laufen alle über Ton, passt keiner der drei Farbtöne, gilt Cyan.

    public bool IstGruen => Ton == "gruen";

    public bool IstGelb => Ton == "gelb";

    public bool IstRot => Ton == "rot";

    /// <summary>
    /// Cyan is the fallback, so an empty or unknown Ton still yields exactly one true colour
    /// property.
    /// </summary>
    public bool IstCyan => !IstGruen && !IstGelb && !IstRot;
}

/// <summary>
/// Eine Eintragung aus dem Verlauf einer Fahrt: was an ihr geändert wurde.
/// Die Texte baut der Server, die Seiten im Büro teilen sich damit dieselbe Darstellung.
/// </summary>
public sealed class Fahrtverlaufzeile
{
    /// <summary>Nummer der Eintragung, wichtig wo zwei Zeilen dieselbe Uhrzeit haben.</summary>
    public int Id { get; init; }

    public string Spalte { get; init; } = "";

    /// <summary>
    /// Unknown column names are shown as they are, so a new column still shows up, only
    /// untranslated.
    /// </summary>
    public string Feldname => Spalte switch
    {
        "Status" => "Zustand",
        "ActualDistanceKm" => "Strecke in km",
        "CargoName" => "Fracht",
        "SourceCity" => "Von",
        "DestinationCity" => "Nach",
        "CargoMassKg" => "Gewicht in kg",
        "CargoDamagePercent" => "Frachtschaden in Prozent",
        "TrailerDamagePercent" => "Anhängerschaden in Prozent",
        "Korrekturgrund" => "Begründung",
        _ => Spalte,
    };

    /// <summary>
    /// Einen Wert so zeigen, wie ihn das Büro lesen kann. Der Zustand liegt als Zahl vor,
    /// alle übrigen Werte kommen schon als Text.
    /// </summary>
    private string Wert(string? wert)
    {
        // Only the Status column is translated; a non-numeric Status value falls through and is
        // shown as raw text.
        if (Spalte == "Status" && int.TryParse(wert, out var status))
        {
            return Fahrtenregeln.Zustandsname(status);
        }

        return wert ?? "";
    }

    /// <summary>Was damals geändert wurde.</summary>
    public string Aenderung => string.IsNullOrEmpty(Vorher)
        ? $"{Feldname}: {Wert(Nachher)}"
        : $"{Feldname}: {Wert(Vorher)} → {Wert(Nachher)}";

    public string? Vorher { get; init; }

    public string? Nachher { get; init; }

    /// <summary>Wer es geändert hat.</summary>
    public string Von { get; init; } = "";

    public DateTime Zeitpunkt { get; init; }

    /// <summary>
    /// Zeitpunkt is taken as UTC whatever its Kind, then shown in the server's local time.
    /// </summary>
    public string Unterzeile =>
        $"{Von}, {DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}";
}

/// <summary>
/// Die Eingabe bei <c>PATCH /admin/finances/api/drives/{id}</c>: der neue Zustand und
/// eine Pflichtnotiz.
/// </summary>
public sealed record Fahrtkorrektur(int Status, string Grund);

/// <summary>
/// Die Eingabe bei <c>POST /admin/finances/api/drives/{id}/restore</c> und beim
/// Endgültigmachen: eine Pflichtnotiz und sonst nichts.
/// </summary>
public sealed record Fahrtloeschung(string Grund);

/// <summary>
/// Die Eingabe bei <c>PATCH /admin/finances/api/drives/{id}/change</c>: jeder Wert der
/// Fahrt, der sich ändern lässt, und eine Pflichtnotiz.
/// </summary>
public sealed record Fahrtaenderung(
    int Status,
    float StreckeKm,
    string Fracht,
    string VonStadt,
    string NachStadt,
    float GewichtKg,
    float FrachtSchadenProzent,
    float AnhaengerSchadenProzent,
    bool LkwKilometerMitziehen,
    string Grund);
