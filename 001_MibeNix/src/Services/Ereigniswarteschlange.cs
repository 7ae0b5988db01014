using System.Diagnostics;
using System.Text.Json;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Services;

/// <summary>
/// Hält die Fahrtereignisse fest, die noch nicht gemeldet sind, in einer Datei
/// unter den lokalen Anwendungsdaten. Die Datei wird über eine Zwischendatei
/// ersetzt; gehalten werden höchstens <see cref="Hoechstens"/> Einträge, die
/// nicht älter als <see cref="HoechstAlter"/> sind.
/// </summary>
public sealed class Ereigniswarteschlange
{
    /// <summary>Darüber hinaus fallen die ältesten Einträge weg.</summary>
    public const int Hoechstens = 200;

    /// <summary>Nach so vielen gescheiterten Versuchen zählt der Fehler als dauerhaft.</summary>
    public const int HoechsteVersuche = 5;

    /// <summary>Ältere Einträge werden verworfen.</summary>
    public static readonly TimeSpan HoechstAlter = TimeSpan.FromDays(7);

    /// <summary>
    /// The Web defaults write camelCase names and read property names case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(
        JsonSerializerDefaults.Web
    );

    /// <summary>
    /// Standardpfad reads this on every access, so changing it also moves queues built without an
    /// explicit path.
    /// </summary>
    public static string Ordner { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MibeNix"
    );

    public static string Standardpfad =>
        Path.Combine(Ordner, "fahrtereignisse-offen.json");

    private readonly string? _pfad;
    private readonly Func<DateTime> _jetzt;
    private readonly Lock _schloss = new();
    private List<Wartemeldung>? _liste;

    public Ereigniswarteschlange()
        : this(null, () => DateTime.UtcNow) { }

    /// <summary>
    /// jetzt supplies the clock for both the enqueue time and the age check. With pfad null,
    /// Standardpfad is used.
    /// </summary>
    public Ereigniswarteschlange(string? pfad, Func<DateTime> jetzt)
    {
        _pfad = pfad;
        _jetzt = jetzt;
    }

    private string Pfad => _pfad ?? Standardpfad;

    /// <summary>Wie viele Ereignisse auf Nachsendung warten.</summary>
    public int Anzahl
    {
        get
        {
            lock (_schloss)
                return Liste().Count;
        }
    }

    public IReadOnlyList<Wartemeldung> Alle()
    {
        lock (_schloss)
            return [.. Liste()];
    }

    /// <summary>
    /// Reiht ein; läuft die Warteschlange voll, fällt der älteste Eintrag.
    /// </summary>
    public void Einreihen(Fahrtereignismeldung meldung)
    {
        lock (_schloss)
        {
            var liste = Liste();
            liste.Add(new(meldung, _jetzt(), 0));
            // Example: with 200 entries already queued, adding one makes 201. One entry, the
            // oldest at index 0, is then removed.
            if (liste.Count > Hoechstens)
                liste.RemoveRange(0, liste.Count - Hoechstens);
            Speichere();
        }
    }

    /// <summary>
    /// Der nächste Eintrag in der Annahmefrist. Alles, was älter ist, fällt.
    /// </summary>
    public Wartemeldung? Naechste()
    {
        lock (_schloss)
        {
            var liste = Liste();
            // Age counts from the enqueue time, not from when the event happened. An entry queued
            // eight days ago is removed on the next call.
            var grenze = _jetzt() - HoechstAlter;
            if (liste.RemoveAll(eintrag => eintrag.Eingereiht < grenze) > 0)
                Speichere();
            // This returns the head without removing it. The caller must follow up with Erledigt
            // or Fehlversuch.
            return liste.Count > 0 ? liste[0] : null;
        }
    }

    public void Erledigt(Wartemeldung eintrag)
    {
        lock (_schloss)
        {
            // Remove uses the record's value equality. An entry that is already gone is ignored
            // and nothing is saved.
            if (Liste().Remove(eintrag))
                Speichere();
        }
    }

    /// <summary>
    /// Zählt den Fehlversuch und lässt den Eintrag ans Ende, damit ein einzelner
    /// Eintrag, der Fehler macht, nicht jeden Durchlauf erneut aufhält.
    /// </summary>
    public void Fehlversuch(Wartemeldung eintrag)
    {
        lock (_schloss)
        {
            var liste = Liste();
            if (!liste.Remove(eintrag))
                return;
            // Example: at Versuche 4, the sum 4 + 1 is not below 5, so the entry is dropped. An
            // entry is tried at most five times.
            if (eintrag.Versuche + 1 < HoechsteVersuche)
                liste.Add(eintrag with { Versuche = eintrag.Versuche + 1 });
            Speichere();
        }
    }

    /// <summary>
    /// Wie ein Nachmeldungsfehlschlag zu behandeln ist.
    /// </summary>
    public static Sendeurteil Beurteile(string code) =>
        code switch
        {
            // Die Leitung ist nicht erreichbar oder weist den Versuch vorerst ab;
            // der Eintrag bleibt, ohne dass ein Fehlversuch gezählt wird.
            "offline" or "timeout" or "unauthorized" or "rate_limited"
            or "nicht_vorhanden" => Sendeurteil.Behalten,
            // Ungültige Meldungen werden verworfen.
            "ungueltige_kennung" or "unbekannte_art" => Sendeurteil.Verwerfen,
            _ => Sendeurteil.Wiederholen,
        };

    /// <summary>
    /// The list is loaded lazily on first access. Every caller reaches this while holding _schloss.
    /// </summary>
    private List<Wartemeldung> Liste() => _liste ??= Lade();

    private List<Wartemeldung> Lade()
    {
        try
        {
            if (!File.Exists(Pfad))
                return [];
            return JsonSerializer.Deserialize<List<Wartemeldung>>(
                    File.ReadAllText(Pfad),
                    JsonOptionen
                )
                ?? [];
        }
        catch (Exception ausfall)
            when (ausfall is IOException
                or UnauthorizedAccessException
                or JsonException
            )
        {
            Trace.TraceWarning(
                $"Warteschlange der Fahrtereignisse nicht lesbar: {ausfall.Message}"
            );
            // An unreadable file counts as an empty queue; the next save overwrites it.
            return [];
        }
    }

    private void Speichere()
    {
        try
        {
            var pfad = Pfad;
            Directory.CreateDirectory(Path.GetDirectoryName(pfad)!);
            // The list is written to a side file and then moved over the real one. A crash
            // mid-write therefore leaves the previous file intact.
            var neu = pfad + ".neu";
            File.WriteAllText(neu, JsonSerializer.Serialize(Liste(), JsonOptionen));
            File.Move(neu, pfad, true);
        }
        catch (Exception ausfall)
            when (ausfall is IOException or UnauthorizedAccessException)
        {
            // Die Einträge bleiben im Speicher erhalten.
            Trace.TraceWarning(
                $"Warteschlange der Fahrtereignisse nicht gespeichert: {ausfall.Message}"
            );
        }
    }
}

/// <summary>
/// Ein wartendes Fahrtereignis mit dem Zeitpunkt des Einreihens und der Zahl der
/// Fehlversuche.
/// </summary>
public sealed record Wartemeldung(
    Fahrtereignismeldung Meldung,
    DateTime Eingereiht,
    int Versuche = 0
);
