namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Regeln, bei denen mehrere Programme denselben Satz brauchen.
/// </summary>
public static class Verwarnungsregeln
{
    /// <summary>
    /// Both bounds are inclusive and apply to the trimmed length, so 10 and 1000 characters pass
    /// while 9 and 1001 fail.
    /// </summary>
    public const int TextMindestens = 10;
    public const int TextHoechstens = 1000;

    /// <summary>Der Titel der Verwarnungsnachricht.</summary>
    public const string Postfachtitel = "Verwarnung vom Team";

    public const int Hoechstzahl = 50;

    /// <summary>Wie lange eine Verwarnung für den Hinweis zählt. Älter ist nur noch Verlauf.</summary>
    public const int AktivTage = 90;

    /// <summary>Ab der dritten aktiven Verwarnung erscheint der Sperrhinweis.</summary>
    public const int SperrhinweisAb = 3;

    /// <summary>Wer Nachrichten eines Kontos sehen darf, sieht auch den Hinweis.</summary>
    public static bool DarfSehen(Systemrolle rolle) => rolle >= Systemrolle.Helfer;

    /// <summary>Verwarnen ist Dispatcher aufwärts.</summary>
    public static bool DarfVerwarnen(Systemrolle rolle) => rolle >= Systemrolle.Dispatcher;

    /// <summary>Nur wer verwarnen darf, und nur Rollen unter der eigenen.</summary>
    public static bool DarfVerwarnen(Systemrolle eigene, Systemrolle ziel) =>
        DarfVerwarnen(eigene) && ziel < eigene;

    /// <summary>Sind es nach Kürzung mindestens zehn und höchstens tausend Zeichen.</summary>
    public static bool TextTaugt(string text)
    {
        // A null text counts as empty and therefore fails. Leading and trailing whitespace is
        // ignored, so "  abc  " counts as 3 characters.
        var länge = (text ?? "").Trim().Length;
        // Any text made only of spaces trims to length 0 and is rejected, whatever its raw length.
        return länge >= TextMindestens && länge <= TextHoechstens;
    }

    /// <summary>Wer genau 90 Tage her ist, zählt noch mit.</summary>
    public static bool IstAbgelaufen(DateTime zeitpunkt, DateTime jetzt) =>
        zeitpunkt < jetzt.AddDays(-AktivTage);

    /// <summary>Wie viele zählen für die Entscheidung. Die ältere rutscht stumm aus der Zählung.</summary>
    public static int AktiveZahl(IEnumerable<Verwarnung> verwarnungen, DateTime jetzt) =>
        verwarnungen.Count(warnung => !IstAbgelaufen(warnung.Zeitpunkt, jetzt));

    /// <summary>Die Kachel. Weicht die aktive Zahl ab, nennt sie auch diese.</summary>
    public static string Stufentext(int aktiv, int gesamt) => gesamt switch
    {
        0 => "Verwarnungen",
        _ when aktiv == gesamt => $"Verwarnungen ({gesamt})",
        _ => $"Verwarnungen ({gesamt}, davon {aktiv} aktiv)"
    };

    /// <summary>Ohne aktive steht kein Satz da, ab drei aktiven nennt er die Sperre.</summary>
    public static string Stufenhinweis(int aktiv) => aktiv switch
    {
        < 3 => aktiv == 0 ? "" : $"{aktiv} aktive Verwarnung{(aktiv == 1 ? "" : "en")} in {AktivTage} Tagen.",
        _ => $"{aktiv} aktive Verwarnungen in {AktivTage} Tagen. Eine Sperre ist jetzt angemessen."
    };

    /// <summary>Der Hinweis im Dialog.</summary>
    public static string Dialoghinweis(int aktiv) =>
        $"Das ist die {aktiv + 1}. Verwarnung in {AktivTage} Tagen." + (aktiv + 1 >= SperrhinweisAb ? " Eine Sperre wäre jetzt angemessen." : "");

    /// <summary>
    /// The property returns one shared list built once, so every caller sees the same templates in
    /// the same order. A template's Name is the one-word reason, and its Text is what gets sent.
    /// Any new template should also pass TextTaugt, so that sending it unchanged is accepted.
    /// </summary>
    public static IReadOnlyList<Verwarnungsvorlage> Vorlagen { get; } =
    [
        new("Tempo", "Dein Tempo lag deutlich über dem Erlaubten. Bitte stell den Begrenzer im Spiel wieder ein."),
        new("Geld", "Deine Fahrt hat viel zu viel Geld gebracht. Bitte keine Mods, die Geld oder Spielstand ändern."),
        new("Strecke", "Bei deiner Fahrt passt die Strecke nicht. Melde dich bitte im Ticket, wenn es ein Fehler war."),
        new("Bot", "Deine Fahrten sehen aus, als würde ein Programm für dich fahren. Bitte fahre selbst, sonst sperren wir das Konto."),
        new("Ton", "Dein Ton im Chat oder in Nachrichten war beleidigend. Bitte bleib respektvoll, sonst folgt eine Sperre."),
        new("Fremdlogo", "Das Logo deiner Spedition zeigt eine fremde Marke oder nicht erlaubte Inhalte. Bitte lade ein eigenes Logo hoch."),
        new("Name", "Dein Name oder Speditionsname ist nicht erlaubt. Bitte wähle einen normalen Namen ohne Sonderschrift."),
        new("Spam", "Du hast mehrfach Tickets oder Nachrichten ohne Grund geschickt. Bitte nutze den Support nur, wenn du Hilfe brauchst.")
    ];
}
