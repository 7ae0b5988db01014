namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was die Regeln einer Umfrage hergeben, ohne Band und ohne Raum.
///
/// Die Zählregel: ein Text zählt nur, wenn er mindestens zwei Zeichen hat und wenigstens ein
/// Buchstabe oder eine Ziffer darin steht. Sonderzeichen allein zählen nicht als Antwort.
/// </summary>
public static class Umfrageregeln
{
    /// <summary>Die Obergrenzen einer Umfrage.</summary>
    public const int TitelHoechstens = 140;
    public const int EinleitungHoechstens = 1000;
    public const int FrageHoechstens = 300;
    public const int FreitextHoechstens = 2000;
    public const int FragenHoechstens = 12;

    public static bool FreitextZaehlt(string? text)
    {
        // Null counts as empty text. The length check runs after trimming, so "  a " has length 1
        // and does not count, while "ok" does.
        var getrimmt = (text ?? "").Trim();
        return getrimmt.Length >= 2 && getrimmt.Any(char.IsLetterOrDigit);
    }

    /// <summary>Wer Umfragen verwalten darf.</summary>
    public static bool DarfVerwalten(Systemrolle rolle) => rolle >= Systemrolle.Mitarbeiter;

    /// <summary>
    /// Any integer that is not a defined member falls back to Sterne, so stored values outside the
    /// enum are read as a star question.
    /// </summary>
    public static Umfragefrageart Gesund(int wert) => Enum.IsDefined(typeof(Umfragefrageart), wert)
        ? (Umfragefrageart)wert
        : Umfragefrageart.Sterne;

    /// <summary>
    /// Undefined stored values fall back to Neu, matching the fallback name in Spaltenname.
    /// </summary>
    public static Umfrageeinordnung GesundeEinordnung(int wert) => Enum.IsDefined(typeof(Umfrageeinordnung), wert)
        ? (Umfrageeinordnung)wert
        : Umfrageeinordnung.Neu;

    /// <summary>Der Name einer Einordnung, unbekannte Werte gelten als neu.</summary>
    public static string Spaltenname(Umfrageeinordnung einordnung) => einordnung switch
    {
        Umfrageeinordnung.Neu => "Neu",
        Umfrageeinordnung.Lob => "Lob",
        Umfrageeinordnung.Wunsch => "Wunsch",
        Umfrageeinordnung.Fehler => "Fehler",
        Umfrageeinordnung.Erledigt => "Erledigt",
        _ => "Neu"
    };

    /// <summary>
    /// With no answers the rating is Keine regardless of the average, so an average of 0 is never
    /// called Schwach. The bands are 4 and up, 3 to below 4, and below 3.
    /// </summary>
    public static Umfrageeinstufung Einstufung(decimal schnitt, int antworten) => antworten == 0
        ? Umfrageeinstufung.Keine
        : schnitt >= 4m
            ? Umfrageeinstufung.Gut
            : schnitt >= 3m
                ? Umfrageeinstufung.GehtSo
                : Umfrageeinstufung.Schwach;

    public static string Einstufungstext(Umfrageeinstufung einstufung) => einstufung switch
    {
        Umfrageeinstufung.Gut => "gut",
        Umfrageeinstufung.GehtSo => "geht so",
        Umfrageeinstufung.Schwach => "schwach",
        _ => ""
    };

    /// <summary>
    /// The average is formatted invariantly and the point is then swapped for a comma, so the
    /// output is the same on any thread culture: 3.45 gives "3,5" when rounded by the format.
    /// </summary>
    public static string Schnittzahl(decimal schnitt, int antworten) => antworten == 0
        ? "-"
        : schnitt.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',');

    /// <summary>Der Stern-Schnitt als fünf gefüllte und leere Sterne.</summary>
    public static string Sternzeile(decimal schnitt)
    {
        // Rounding is away from zero, so 2.5 fills three stars. The clamp keeps the count between
        // 0 and 5, so neither string length can go negative.
        var gefuellt = (int)Math.Clamp(Math.Round(schnitt, MidpointRounding.AwayFromZero), 0m, 5m);
        return new string('★', gefuellt) + new string('☆', 5 - gefuellt);
    }

    /// <summary>Betreff und Beginn des Tickets, das die Umfrage an einem Text anlegt.</summary>
    public static string Ticketbetreff(string text) => "Umfrage: " + Ticketregeln.BetreffAus(text);

    public static string Tickettext(string umfrage, string frage, string text)
    {
        // The source note is appended after the trimmed text. When the result is cut at 4000
        // characters, the note is what gets lost first.
        var getrimmt = $"{text.Trim()}\n\nAus der Umfrage \"{umfrage}\", Frage: {frage}";
        return getrimmt.Length <= 4000
            ? getrimmt
            : getrimmt[..4000];
    }

    /// <summary>
    /// Prüft den Wunsch nach einer neuen Umfrage. Das Ergebnis ist ein Fehlercode,
    /// <c>null</c> heißt gültig.
    /// </summary>
    public static string? PruefeWunsch(Umfragewunsch wunsch)
    {
        // The title is measured after trimming, while the introduction below is measured untrimmed
        // including surrounding whitespace.
        if (string.IsNullOrWhiteSpace(wunsch.Titel) || wunsch.Titel.Trim().Length > TitelHoechstens)
        {
            return "titel_ungueltig";
        }

        if ((wunsch.Einleitung ?? "").Length > EinleitungHoechstens)
        {
            return "einleitung_ungueltig";
        }

        // A missing question list counts as empty and is rejected with the same code as too many
        // questions.
        var fragen = wunsch.Fragen ?? Array.Empty<Umfragefragewunsch>();
        if (fragen.Length == 0 || fragen.Length > FragenHoechstens)
        {
            return "fragen_ungueltig";
        }

        foreach (var frage in fragen)
        {
            // A null entry is rejected before its text or kind is read.
            if (frage is null || string.IsNullOrWhiteSpace(frage.Text) || frage.Text.Trim().Length > FrageHoechstens)
            {
                return "frage_ungueltig";
            }

            if (!Enum.IsDefined(typeof(Umfragefrageart), frage.Art))
            {
                return "frage_ungueltig";
            }
        }

        return null;
    }

    /// <summary>
    /// Prüft eine Antwort gegen die Umfrage: nur bekannte Fragen, Sterne 1 bis 5, jeder
    /// Freitext in seiner Obergrenze. <c>null</c> heißt gültig, sonst der Fehlercode.
    /// </summary>
    public static string? PruefeAntwort(Umfrage umfrage, Umfrageantwortwunsch antwort)
    {
        var werte = antwort.Werte ?? Array.Empty<Umfragewert>();
        // Every submitted value must name a question of this survey, and null entries are rejected
        // here. That guarantees the FirstOrDefault below never meets a null.
        if (werte.Any(wert => wert is null || umfrage.Fragen.All(frage => frage.Id != wert.FrageId)))
        {
            return "frage_unbekannt";
        }

        foreach (var frage in umfrage.Fragen)
        {
            // If several values share a question, only the first is checked.
            var wert = werte.FirstOrDefault(kandidat => kandidat.FrageId == frage.Id);
            // A star question without a value, or with stars outside 1 to 5, fails. A missing
            // free-text value passes as empty.
            if (frage.IstSterne && wert?.Sterne is not (>= 1 and <= 5))
            {
                return "sterne_fehlen";
            }

            if (!frage.IstSterne && (wert?.Text ?? "").Length > FreitextHoechstens)
            {
                return "text_zu_lang";
            }
        }

        return null;
    }

    /// <summary>Der Klartext zu einem Antwort-Code.</summary>
    public static string Fehlertext(string code) => code switch
    {
        "sterne_fehlen" => "Bitte gib bei jeder Sternefrage eine Bewertung ab.",
        "text_zu_lang" => $"Der Text ist zu lang, höchstens {FreitextHoechstens} Zeichen.",
        "schon_beantwortet" => "Du hast diese Umfrage schon beantwortet. Danke dir.",
        _ => "Die Antwort ist unvollständig."
    };

    /// <summary>
    /// Wertet eine Frage über die Rohwerte aus: bei Sternen Schnitt und Verteilung, bei
    /// Freitext die zählenden Texte, neueste zuerst.
    /// </summary>
    public static Umfragefrageauswertung Auswerte(Umfragefrage frage, IEnumerable<Umfragerohwert> werte)
    {
        var eigene = werte.Where(wert => wert.FrageId == frage.Id).ToList();

        if (frage.IstSterne)
        {
            // Stored stars outside 1 to 5 are dropped, so they count neither towards the average
            // nor the distribution, and the index stern-1 stays within 0 to 4.
            var sterne = eigene.Where(wert => wert.Sterne is >= 1 and <= 5).Select(wert => wert.Sterne!.Value).ToList();
            var verteilung = new int[5];
            foreach (var stern in sterne)
            {
                verteilung[stern - 1]++;
            }

            // The average is rounded to one decimal here: 4, 5, 5 gives 14/3 = 4.666…, stored as
            // 4.7. With no stars it is 0.
            var schnitt = sterne.Count == 0 ? 0m : Math.Round((decimal)sterne.Sum() / sterne.Count, 1);
            return new Umfragefrageauswertung(frage.Id, frage.Nummer, frage.Text, frage.Art, sterne.Count, schnitt, verteilung, Array.Empty<Umfragetext>());
        }

        // Only texts that pass FreitextZaehlt are kept. Antworten for a free-text question is
        // therefore the number of counting texts, not of submitted values.
        var texte = eigene
            .Where(wert => FreitextZaehlt(wert.Text))
            .OrderByDescending(wert => wert.Am)
            .Select(wert => new Umfragetext(wert.Von, wert.Am, wert.Text.Trim(), wert.UserId, wert.WertId, wert.Einordnung, wert.Antwort, wert.TicketId))
            .ToArray();
        return new Umfragefrageauswertung(frage.Id, frage.Nummer, frage.Text, frage.Art, texte.Length, 0m, new int[5], texte);
    }
}

/// <summary>
/// Das Ergebnis einer Frage, über alle Antworten ausgezählt. Eine Sternefrage trägt den
/// Schnitt und die Verteilung 1 bis 5, eine Freitextfrage ihre Texte.
/// </summary>
public sealed record Umfragefrageauswertung(
    int FrageId,
    int Nummer,
    string Text,
    Umfragefrageart Art,
    int Antworten,
    decimal Schnitt,
    int[] Verteilung,
    Umfragetext[] Texte
)
{
    public bool IstSterne => Art == Umfragefrageart.Sterne;
    /// <summary>
    /// N1 follows the current culture, unlike Schnittzahl, which always uses a comma.
    /// </summary>
    public string Schnitttext => Antworten == 0 ? "noch keine Bewertung" : $"{Schnitt:N1} von 5 Sternen, {Antworten} Bewertungen";
    /// <summary>„5★ 7   4★ 3   3★ 2   2★ 0   1★ 1", die Verteilung als eine Zeile.</summary>
    public string Verteilungstext => Antworten == 0
        ? ""
        : string.Join("   ", Enumerable.Range(1, 5).Reverse().Select(stern => $"{stern}★ {Verteilung[stern - 1]}"));
    public string Textezahl => Texte.Length == 1 ? "eine Antwort" : $"{Texte.Length} Antworten";

    public string Schnittzahl => Umfrageregeln.Schnittzahl(Schnitt, Antworten);
    /// <summary>
    /// With no answers the stars are forced empty even if Schnitt holds a value.
    /// </summary>
    public string Sternzeile => Umfrageregeln.Sternzeile(Antworten == 0 ? 0m : Schnitt);
    public string Bewertungstext => Antworten == 1 ? "eine Bewertung" : $"{Antworten} Bewertungen";
    public Umfrageeinstufung Einstufung => Umfrageregeln.Einstufung(Schnitt, Antworten);
    public string Einstufungstext => Umfrageregeln.Einstufungstext(Einstufung);
    public bool IstGut => Einstufung == Umfrageeinstufung.Gut;
    public bool IstGehtSo => Einstufung == Umfrageeinstufung.GehtSo;
    public bool IstSchwach => Einstufung == Umfrageeinstufung.Schwach;
}

/// <summary>
/// Die Auswertung einer Umfrage.
///
/// Erreicht zählt, wer die App seit dem Start der Umfrage geöffnet hat.
/// </summary>
public sealed record Umfrageauswertung(
    int Id,
    string Titel,
    string Einleitung,
    bool Aktiv,
    int Antworten,
    Umfragefrageauswertung[] Fragen,
    int Erreicht = 0
)
{
    public string Antwortentext => Antworten == 1 ? "eine Person hat geantwortet" : $"{Antworten} Personen haben geantwortet";
    public string Quotentext => Erreicht > 0 ? $"{Antworten} von {Erreicht}, die seit dem Start in der App waren" : "";
    /// <summary>Anteil in Prozent, 0 solange niemand in der App war.</summary>
    public int Quote => Erreicht <= 0 ? 0 : (int)Math.Round((decimal)Antworten * 100m / Erreicht, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Without a reach figure this falls back to the plain answer count.
    /// </summary>
    public string Ruecklauftext => Erreicht > 0 ? $"{Antworten} von {Erreicht} haben geantwortet ({Quote} %)" : Antwortentext;
    public string Standtext => Aktiv ? "Läuft" : "Geschlossen";
}
