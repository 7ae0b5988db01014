using System.Text.RegularExpressions;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Kmzeitraum
///
/// kmgesamt = lifetime (Gesamt); kmsaison = season (Saison)
/// </summary>
public static class Kmzeitraum
{
    /// <summary>
    /// Gesamt counts lifetime kilometres and Saison counts the season; callers store one of these
    /// two values.
    /// </summary>
    public const int Gesamt = 0, Saison = 1;

    /// <summary>
    /// Any value other than Saison, including unknown or stale values, falls back to Gesamt.
    /// </summary>
    public static int Pruefe(int wert) => wert == Saison ? Saison : Gesamt;

    /// <summary>Die Auswahl in der Reihenfolge der Werte.</summary>
    public static IReadOnlyList<string> Alle { get; } = ["Gesamt", "Saison"];
}

/// <summary>
/// Lohntagregeln
///
/// Der Lohntag liegt zwischen dem Ersten und dem 28., damit es ihn in jedem Monat gibt.
/// </summary>
public static class Lohntagregeln
{
    public const int Standard = 1, Hoechstens = 28;

    /// <summary>
    /// Days below 1 become 1 and days above 28 become 28, so 31 is stored as 28.
    /// </summary>
    public static int Pruefe(int tag) => Math.Clamp(tag, Standard, Hoechstens);

    /// <summary>
    /// Range takes a start and a count, so this lists 28 days, from 1 to 28.
    /// </summary>
    public static IReadOnlyList<int> Tage { get; } = [.. Enumerable.Range(Standard, Hoechstens)];
}

/// <summary>
/// Speditionsregeln
///
/// Tempo 30-250 und 1-20 LKW je Fahrer halten wir fuer jede ehrliche Firma.
///
/// Tempo -1 und Schadensgrenze -1 sind nicht kaputt, sondern die abgeschaltete Grenze:
/// wer die Grenze abschaltet, traegt keine.
/// </summary>
public static class Speditionsregeln
{
    /// <summary>
    /// Geschwindigkeit
    /// </summary>
    /// <remarks>30-250 km/h</remarks>
    public const int TempoMinimum = 30, TempoMaximum = 250;

    /// <summary>
    /// Standard
    /// </summary>
    /// <remarks>200 km/h ETS2, 125 km/h ATS</remarks>
    public const int StandardTempoEts2 = 200, StandardTempoAts = 125;

    /// <summary>
    /// LKW
    /// </summary>
    /// <remarks>1-20</remarks>
    public const int LkwMinimum = 1, LkwMaximum = 20;

    /// <summary>
    /// Schadensbericht-Mittelwert
    /// </summary>
    /// <remarks>1-100 Prozent</remarks>
    public const int SchadenMinimum = 1, SchadenMaximum = 100;

    /// <summary>
    /// 512 Zeichen reichen fuer jeden echten Discord-Webhook mit Luft.
    /// </summary>
    public const int WebhookMaximum = 512;

    /// <summary>
    /// -1 ist das Abschalten. Was ausgeschaltet ist, prüft kein Kasten.
    /// </summary>
    public const int Abgeschaltet = -1;

    /// <summary>
    /// Toleranz
    /// </summary>
    /// <remarks>5 km/h</remarks>
    public const int TempoToleranzKmh = 5;

    /// <summary>
    /// Linientreue
    ///
    /// Über zehn Kilometer ist der Fahrer von der Linie ab. Meterscharf wäre in der Baustelle
    /// und in jeder Kurve falsch.
    /// </summary>
    public const float ZielNaeheKm = 10f;

    /// <summary>
    /// Zero counts as on; only negative values, normally Abgeschaltet, switch a limit off.
    /// </summary>
    public static bool IstAn(int wert) => wert >= 0;

    /// <summary>
    /// With a limit of 100, a measurement of 105 still passes and 106 is a violation.
    /// </summary>
    public static bool TempoVerletzt(int limit, int gemessen) => IstAn(limit) && gemessen > limit + TempoToleranzKmh;

    /// <summary>
    /// The limit is clamped to the speed range before conversion, so 250 km/h gives about 69.4 m/s.
    /// A switched-off limit returns 0, and callers must read 0 as no limiter.
    /// </summary>
    public static float BegrenzerMeterJeSekunde(int limit) =>
        IstAn(limit) ? Math.Clamp(limit, TempoMinimum, TempoMaximum) / 3.6f : 0f;

    public static float ToleranzMeterJeSekunde => TempoToleranzKmh / 3.6f;

    /// <summary>
    /// A null distance compares as false, so a missing navigation distance never counts as missing
    /// the target.
    /// </summary>
    public static bool ZielVerfehlt(float? naechsteNavKm) => naechsteNavKm > ZielNaeheKm;

    /// <summary>
    /// Any negative input becomes Abgeschaltet, so -5 is stored as -1 and 10 is stored as 30.
    /// </summary>
    public static int PruefeTempo(int roh) => roh < 0 ? Abgeschaltet : Math.Clamp(roh, TempoMinimum, TempoMaximum);

    public static int PruefeLkwZahl(int roh) => Math.Clamp(roh, LkwMinimum, LkwMaximum);

    /// <summary>
    /// A limit of 0 is raised to 1, so only negative input turns the damage report off.
    /// </summary>
    public static int PruefeSchadensgrenze(int roh) => roh < 0 ? Abgeschaltet : Math.Clamp(roh, SchadenMinimum, SchadenMaximum);

    /// <summary>
    /// Der Schadensbericht ist Pflicht, wenn einer der beiden Prozentwerte die Grenze erreicht.
    /// </summary>
    /// <remarks>Verglichen wird der angezeigte, auf ganze Prozent gerundete Wert:
    /// ist er gleich der Grenze oder darueber, herrscht Meldepflicht.</remarks>
    public static bool SchadensberichtPflicht(int grenze, float frachtProzent, float anhaengerProzent) =>
        IstAn(grenze) && (Angezeigt(frachtProzent) >= grenze || Angezeigt(anhaengerProzent) >= grenze);

    /// <summary>
    /// Halbe Prozent werden von null weg gerundet, wie toFixed.
    /// </summary>
    private static double Angezeigt(float prozent) => Math.Round(prozent, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Each fee is rounded to cents and then clamped, so -3 becomes 0 and 12.345 becomes 12.35.
    /// </summary>
    public static decimal PruefeSpesen(decimal roh) => Begrenze(roh, SpesenMaximum);

    public static decimal PruefeAbkuehlung(decimal roh) => Begrenze(roh, AbkuehlungMaximum);

    public static decimal PruefeMietpreis(decimal roh) => Begrenze(roh, MietpreisMaximum);

    public static decimal PruefeStorno(decimal roh) => Begrenze(roh, StornoMaximum);

    public const decimal SpesenMaximum = 10000m, AbkuehlungMaximum = 60m, MietpreisMaximum = 100000m, StornoMaximum = 100000m;

    /// <summary>
    /// Nur https-Webhooks von Discord; liefert die bereinigte Adresse oder null.
    /// </summary>
    public static string? PruefeWebhook(string? roh)
    {
        // Null and whitespace-only input both end as an empty string and are rejected below.
        var form = (roh ?? "").Trim();

        if (form.Length == 0)
        {
            return null;
        }

        if (form.Length > WebhookMaximum)
        {
            return null;
        }

        if (!Uri.TryCreate(form, UriKind.Absolute, out var adresse))
        {
            return null;
        }

        if (adresse.Scheme != Uri.UriSchemeHttps || !Discordadresse.IstDiscord(adresse.Host))
        {
            return null;
        }

        // Trailing slashes are removed so that "/github" and the path pattern match with or
        // without one.
        var pfad = adresse.AbsolutePath.TrimEnd('/');

        if (pfad.EndsWith("/github", StringComparison.OrdinalIgnoreCase))
        {
            // The "/github" suffix is removed, so that variant is stored as the plain webhook
            // address.
            pfad = pfad[..^"/github".Length];
        }

        // The expected path is the numeric id followed by a token made of word characters or
        // hyphens.
        if (!Regex.IsMatch(pfad, @"^/api/webhooks/\d+/[\w-]+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
        {
            return null;
        }

        // The address is rebuilt from host and path only, so port, query and fragment are dropped.
        return $"https://{adresse.Host}{pfad}";
    }

    /// <summary>
    /// Rundet auf zwei Stellen und haelt den Betrag zwischen null und dem Hoechstwert.
    /// </summary>
    private static decimal Begrenze(decimal roh, decimal hoechstwert) =>
        Math.Clamp(decimal.Round(roh, 2, MidpointRounding.AwayFromZero), 0m, hoechstwert);
}

/// <summary>
/// Speditionsanlage/Speditionsbearbeitung
/// </summary>
/// <remarks>
/// Was die Anlage schicken darf, um eine Firma zu aendern.
/// </remarks>
public sealed record SpeditionAendernRequest(
    string Name,
    string Tag,
    string Beschreibung,
    string DiscordWebhook,
    decimal SpesenProTag,
    int MaxLkwProFahrer,
    int HoechstTempoEts2,
    int HoechstTempoAts,
    int SchadensberichtAb,
    decimal AbkuehlungProKm,
    decimal Mietpreis,
    decimal Stornogebuehr,
    bool NimmtBewerbungen,
    string? DiscordBewerbungsWebhook = null,
    bool MautZahltFahrer = false,
    int BussgeldRegel = 0,
    int? KmZeitraum = null,
    int? Lohntag = null,
    bool? LkwDarlehen = null,
    int? Darlehensaustritt = null);
