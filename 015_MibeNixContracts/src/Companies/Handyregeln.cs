namespace MibeNix.Contracts.Companies;

/// <summary>
/// Regeln rund ums Handykonto. 
/// </summary>
public static class Handyregeln
{
    /// <summary>Bestimmt, für wen die Handy-App freigegeben ist.</summary>
    public const string StufeEinstellung = "handy.stufe";

    /// <summary>
    /// Den zeigt die Handy-App dem Nutzer, sobald das Handy getrennt wurde.
    /// </summary>
    public const string GetrenntText = "Das Handy wurde in der PC-App getrennt. Melde dich mit einem neuen Code wieder an.";

    /// <summary>
    /// Den zeigt die Handy-App, solange die Zulassung aussteht.
    /// </summary>
    public const string KommtBaldText = "Die Handy-App kommt bald. Wir sagen Bescheid, sobald sie für dich frei ist.";

    /// <summary>Den zeigt die Handy-App, wenn der Nutzer sich auf einem anderen Handy angemeldet hat.</summary>
    public static string AnderesHandyText => Anzeigetext.Text(
        "Du bist jetzt auf einem anderen Handy angemeldet. Hier wurdest du deshalb abgemeldet.");

    /// <summary>
    /// Ob das Handy an dieses Konto kann.
    /// </summary>
    public static bool IstFreigegeben(Companies.Handystufe stufe, bool inListe, bool openBeta, bool team) =>
        team || inListe || stufe == Companies.Handystufe.Alle
             || (stufe == Companies.Handystufe.OpenBeta && openBeta);

    /// <summary>Der Anzeigename einer Freigabestufe.</summary>
    public static string Stufenname(Companies.Handystufe stufe) => stufe switch
    {
        Companies.Handystufe.OpenBeta => "Open Beta und ausgewählte Konten",
        Companies.Handystufe.Alle => "Alle",
        _ => "Nur ausgewählte Konten",
    };

    /// <summary>
    /// So lange gibt es die Handy-App ohne Bezahlung.
    /// </summary>
    public const int ProbezeitTage = 7;

    /// <summary>Dreihundertneunundvierzig Cent.</summary>
    public const int PreisCents = 349;

    /// <summary>Die aktuelle Version des Freigabetexts.</summary>
    public const string AktuelleTextversion = "2026-10-31";

    /// <summary>Der Preis so wie ihn die Verkaufsseite zeigt.</summary>
    public static string Preistext => $"{new decimal(PreisCents, 0, 0, false, 2):N2} €";

    /// <summary>
    /// Ob ein Handykonto gekauft ist oder noch in der Probezeit liegt.
    /// </summary>
    public static bool IstFrei(DateTime? gekauftAm, DateTime? probeBisAm, DateTime jetzt) =>
        gekauftAm != null || probeBisAm > jetzt;

    /// <summary>
    /// Ob ein Text die Form eines Codes hat: richtige Länge und nur erlaubte Zeichen.
    /// </summary>
    public static bool SiehtWieCodeAus(string code) =>
        code != null
        && code.Length == Codelaenge
        && code.All(Codezeichen.Contains);

    /// <summary>
    /// Aus welchen Zeichen der Code besteht. Verwechslungsanfällige Zeichen fehlen.
    /// </summary>
    private const string Codezeichen = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";


    /// <summary>
    /// Länge eines Codes.
    /// </summary>
    public const int Codelaenge = 10;

    /// <summary>
    /// Wie lange ein Code gilt.
    /// </summary>
    public static readonly TimeSpan CodeGueltig = new(hours: 0, minutes: 5, seconds: 0);

    /// <summary>Neuer Code aus zufälligen Zeichen.</summary>
    public static string NeuerCode(Func<int, int> zufall) =>
        new(Enumerable.Range(0, Codelaenge)
                      .Select(_ => Codezeichen[zufall(Codezeichen.Length)])
                      .ToArray());

    /// <summary>Entfernt Leerzeichen und Bindestriche und schreibt groß.</summary>
    public static string Bereinige(string? code) => new (
        (code ?? "").Where(c => !char.IsWhiteSpace(c) && c != '-')
                    .Select(char.ToUpperInvariant)
                    .ToArray());


    /// <summary>
    /// Anfang der Adresse, die der Browser-Link trägt.
    /// </summary>
    public const string Kopplungsvorsatz = "mibenix://koppeln?code=";

    /// <summary>
    /// Adresse für den Nutzer mit einem neuen Code.
    /// </summary>
    public static string Kopplungsadresse(string? code) => Kopplungsvorsatz + code;

    /// <summary>
    /// Adresse, unter der die Handy-App zu laden ist.
    /// </summary>
    public const string Downloadadresse = "https://app.mibenix.com/handy";

    /// <summary>Liest den Code aus einer Adresse oder einem Text; ohne gültigen Code gibt es nichts.</summary>
    public static string? CodeAusAdresse(string? text)
    {
        // Null becomes empty and the edges are trimmed, so a pasted link or code with stray
        // whitespace still matches the prefix check below.
        var adresse = (text ?? "").Trim();
        if (adresse.StartsWith(Kopplungsvorsatz, StringComparison.OrdinalIgnoreCase))
            adresse = adresse[Kopplungsvorsatz.Length..];
        // Cleaning happens after the prefix is removed, so "abcd-efgh 23" from a link becomes
        // "ABCDEFGH23" and passes only if it has exactly Codelaenge allowed characters.
        var code = Bereinige(adresse);
        // Anything else, such as a wrong length, a confusable letter like O or I, or leftover
        // query text, yields null instead of a partial code.
        return SiehtWieCodeAus(code) ? code : null;
    }

    /// <summary>
    /// Höchstlänge der Gerätebezeichnung in der Liste der angemeldeten Handys.
    /// </summary>
    public const int GeraetHoechstens = 80;

    /// <summary>Höchstlänge einer Push-Kennung.</summary>
    public const int PushKennungHoechstens = 255;

    /// <summary>
    /// Gerätebezeichnung ohne Leerraum am Rand, gekürzt auf <see cref="GeraetHoechstens"/>; leer ergibt nichts.
    /// </summary>
    public static string? Geraetename(string? geraet)
    {
        // Whitespace is trimmed before the length check, so a name of only spaces counts as empty
        // and gives null rather than an empty entry.
        var name = (geraet ?? "").Trim();
        // A name longer than GeraetHoechstens is cut to its first 80 characters, so a
        // 100-character name keeps characters 0 to 79; shorter names are returned unchanged.
        return name.Length == 0            ? null
             : name.Length > GeraetHoechstens ? name[..GeraetHoechstens]
             : name;
    }
}
