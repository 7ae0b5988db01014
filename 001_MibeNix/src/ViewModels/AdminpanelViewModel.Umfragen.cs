/*
 * Partial view model behind an admin panel that runs a four-step announcement editor and the
 * survey tools. Announcement start and end are held as local date and time strings in the form and
 * are parsed only when needed, then checked and summarised through Ankuendigungsregeln, while
 * Ankuendigungsschritt moves the wizard between steps 1 and 4. The survey part keeps the list of
 * new questions numbered by position and builds a board of free-text answers, grouped by
 * classification, from the loaded Auswertung. Calls to _api that fail with ApiException put their
 * message into Fehler, and successful actions report through Meldung.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;
public sealed partial class AdminpanelViewModel : ObservableObject
{
    public bool DarfAnkuendigen => Ankuendigungsstufen.DarfSchreiben(Rolle);

    public IReadOnlyList<Ankuendigungsstufe> Ankuendigungsstufenliste => Ankuendigungsstufen.Alle;

    /// <summary>
    /// Fills the form from an existing announcement and jumps straight to step 2. Stored times are
    /// taken as UTC and shown in local time, so an Ab of 08:30 UTC appears as 10:30 in a UTC+2
    /// zone.
    /// </summary>
    private void UebernimmAnkuendigung(Ankuendigung ankuendigung, bool mitZeiten)
    {
        NeueAnkuendigungTitel = ankuendigung.Titel;
        NeueAnkuendigungText = ankuendigung.Text;
        NeueAnkuendigungStufe = ankuendigung.Stufe;
        // A company id takes precedence over the open-beta flag, so a company announcement always
        // opens as "firma".
        Ankuendigungsempfaengerart = ankuendigung.CompanyId is not null ? "firma"
            : ankuendigung.NurOpenBeta ? "beta" : "alle";
        GewaehlteSpedition = ankuendigung.CompanyId is not { } id
            ? null
            : new CompanySummary(id, ankuendigung.Spedition ?? "Spedition",
                null, null, ankuendigung.Empfaengerzahl, false);
        // The start is carried over only while the announcement is still waiting, and the end only
        // while it has not expired. Both are skipped when mitZeiten is false.
        DateTime? ab = mitZeiten && ankuendigung.Wartet && ankuendigung.Ab is { } a
            ? DateTime.SpecifyKind(a, DateTimeKind.Utc).ToLocalTime() : null;
        DateTime? bis = mitZeiten && !ankuendigung.Abgelaufen && ankuendigung.Bis is { } b
            ? DateTime.SpecifyKind(b, DateTimeKind.Utc).ToLocalTime() : null;
        // These formats match the dd.MM.yyyy HH:mm pattern that VersucheZeitpunkt parses, so the
        // values read back without loss.
        NeueAnkuendigungAbDatum = ab is { } abWert ? $"{abWert:dd.MM.yyyy}" : "";
        NeueAnkuendigungAbUhrzeit = ab is { } abZeit ? $"{abZeit:HH:mm}" : "";
        NeueAnkuendigungBisDatum = bis is { } bisWert ? $"{bisWert:dd.MM.yyyy}" : "";
        NeueAnkuendigungBisUhrzeit = bis is { } bisZeit ? $"{bisZeit:HH:mm}" : "";
        Fehler = "";
        Meldung = "";
        Ankuendigungsschritt = 2;
    }

    [RelayCommand]
    private void VerwirfAnkuendigungsbearbeitung()
    {
        AnkuendigungInBearbeitung = null;
        LeereAnkuendigungsformular();
        Fehler = "";
    }

    /// <summary>
    /// Resets every form field to its default and returns to step 1. Fehler and Meldung are left
    /// untouched here, so callers clear them themselves.
    /// </summary>
    private void LeereAnkuendigungsformular()
    {
        NeueAnkuendigungTitel = "";
        NeueAnkuendigungText = "";
        NeueAnkuendigungStufe = Ankuendigungsstufe.Normal;
        GewaehlteSpedition = null;
        Ankuendigungsempfaengerart = "alle";
        NeueAnkuendigungAbDatum = "";
        NeueAnkuendigungAbUhrzeit = "";
        NeueAnkuendigungBisDatum = "";
        NeueAnkuendigungBisUhrzeit = "";
        Ankuendigungsschritt = 1;
    }

    [RelayCommand]
    private void WaehleAnkuendigungsart(Ankuendigungsartkarte karte)
    {
        // The command parameter comes from the view and may be null, in which case nothing
        // changes.
        if (karte is null) return;
        NeueAnkuendigungStufe = karte.Stufe;
    }

    [RelayCommand]
    private void UebernimmAnkuendigungsvorlage(Ankuendigungsvorlage vorlage)
    {
        if (vorlage is null) return;
        NeueAnkuendigungStufe = vorlage.Stufe;
        NeueAnkuendigungTitel = vorlage.Titel;
        NeueAnkuendigungText = vorlage.Text;
        Fehler = "";
        // The template text has bracketed placeholders that the user still has to fill in, which
        // is why the message asks for that.
        Meldung = "Text übernommen. Klammern noch ersetzen.";
        Ankuendigungsschritt = 2;
    }

    [RelayCommand]
    private void WaehleAnkuendigungsempfaenger(Ankuendigungsempfaengerkarte karte)
    {
        if (karte is null) return;
        Ankuendigungsempfaengerart = karte.Art;
        // Choosing any other recipient kind drops the chosen company, so the check in
        // WeiterAnkuendigung and the recipient count do not use a stale selection.
        if (karte.Art != "firma") GewaehlteSpedition = null;
    }

    [RelayCommand]
    private void SetzeAnkuendigungsdauer(Ankuendigungsdauer dauer)
    {
        if (dauer is null) return;
        // The return value is ignored. An empty or unparseable start leaves start null, so the
        // duration is counted from the current local time instead.
        LiesAnkuendigungszeit(
            NeueAnkuendigungAbDatum, NeueAnkuendigungAbUhrzeit, "00:00", out DateTime? start);
        DateTime basis = start ?? DateTime.Now;
        // When Ende returns null, the end fields are emptied rather than left with an old value.
        DateTime? ende = Ankuendigungsregeln.Ende(basis, dauer.Tage);
        NeueAnkuendigungBisDatum = ende is { } ende0 ? $"{ende0:dd.MM.yyyy}" : "";
        NeueAnkuendigungBisUhrzeit = ende is { } ende1 ? $"{ende1:HH:mm}" : "";
        // Die Zusammenfassung steht schon in der Vorschau dieses Schritts, nicht erst nach dem Schrittwechsel.
        AktualisiereAnkuendigungspruefung();
    }

    [RelayCommand]
    private void WeiterAnkuendigung()
    {
        Fehler = "";
        // Each step has its own gate: step 2 needs a title and a text, and step 3 needs a company
        // when the announcement targets one. Step 4 is the last step, so the counter never goes
        // past it.
        if (Ankuendigungsschritt == 2 && (string.IsNullOrWhiteSpace(NeueAnkuendigungTitel)
            || string.IsNullOrWhiteSpace(NeueAnkuendigungText)))
        {
            Fehler = "Titel und Text fehlen noch.";
            return;
        }
        if (Ankuendigungsschritt == 3 && IstAnkuendigungFuerSpedition && GewaehlteSpedition is null)
        {
            Fehler = "Wähle noch eine Spedition.";
            return;
        }
        if (Ankuendigungsschritt < 4) Ankuendigungsschritt++;
    }

    [RelayCommand]
    private void ZurueckAnkuendigung()
    {
        Fehler = "";
        if (Ankuendigungsschritt > 1) Ankuendigungsschritt--;
    }

    // Ein leeres Datum gilt als nicht gesetzt; eine leere Uhrzeit nimmt die Vorgabe.
    private static bool LiesAnkuendigungszeit(string datum, string uhrzeit, string ersatz,
        out DateTime? wert)
    {
        // Returns false only when a date is present but does not parse. In that case wert stays
        // null.
        wert = null;
        if (string.IsNullOrWhiteSpace(datum)) return true;
        if (!VersucheZeitpunkt(datum, string.IsNullOrWhiteSpace(uhrzeit) ? ersatz : uhrzeit,
            out DateTime zeit)) return false;
        wert = zeit;
        return true;
    }

    /// <summary>
    /// The parse is exact and uses the invariant culture after trimming both parts. A single-digit
    /// day without a leading zero fails because dd needs two digits.
    /// </summary>
    private static bool VersucheZeitpunkt(string datum, string uhrzeit, out DateTime ergebnis) =>
        DateTime.TryParseExact(datum.Trim() + " " + uhrzeit.Trim(), "dd.MM.yyyy HH:mm",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out ergebnis);

    /// <summary>
    /// Recipient count for the summary: a company audience without a chosen company counts as 0,
    /// and any kind other than "beta" or "firma" counts everyone.
    /// </summary>
    private int Ankuendigungsempfaengerzahl => Ankuendigungsempfaengerart switch
    {
        "beta" => Ankuendigungsempfaengerzahlen.OpenBeta,
        "firma" => GewaehlteSpedition?.MemberCount ?? 0,
        _ => Ankuendigungsempfaengerzahlen.Alle,
    };

    // Ohne Meldung ist der Entwurf schickbar; sonst steht als Text da, was fehlt.
    private string? PruefeAnkuendigungsentwurf(out DateTime? ab, out DateTime? bis)
    {
        // bis has to be set before the first early return because it is an out parameter. Start
        // errors are reported before end errors.
        bis = null;
        if (!LiesAnkuendigungszeit(
            NeueAnkuendigungAbDatum, NeueAnkuendigungAbUhrzeit, "00:00", out ab))
            return "Datum oder Uhrzeit für den Start stimmen nicht.";
        // An end date with no time runs until 23:59 of that day, and a start date with no time
        // begins at 00:00.
        if (!LiesAnkuendigungszeit(
            NeueAnkuendigungBisDatum, NeueAnkuendigungBisUhrzeit, "23:59", out bis))
            return "Datum oder Uhrzeit für das Ende stimmen nicht.";
        if (IstAnkuendigungFuerSpedition && GewaehlteSpedition is null)
            return "Es ist noch keine Spedition gewählt.";
        var meldung = Ankuendigungsregeln.Pruefe(
            NeueAnkuendigungTitel, NeueAnkuendigungText, NeueAnkuendigungStufe, ab, bis);
        return meldung is null ? null : Ankuendigungsregeln.Fehlertext(meldung);
    }

    private void AktualisiereAnkuendigungspruefung()
    {
        // An empty string means the draft passes. The summary is built even when the check fails,
        // so ab or bis may be null there.
        Ankuendigungspruefung = PruefeAnkuendigungsentwurf(out var ab, out var bis) ?? "";
        string empfaenger = Ankuendigungsregeln.Empfaengertext(
            Ankuendigungsempfaengerart == "beta",
            IstAnkuendigungFuerSpedition ? GewaehlteSpedition?.Name ?? "eine Spedition" : null);
        // The parsed times are local, so they are converted to UTC before Laufzeit formats the run
        // time.
        Ankuendigungszusammenfassung = $"Geht an {Ankuendigungsempfaengerzahl} Fahrer " +
            $"({empfaenger}), sichtbar {Ankuendigungsregeln.Laufzeit(ab?.ToUniversalTime(), bis?.ToUniversalTime())}.";
    }

    // Eine beendete Ankündigung wieder anschalten: schlicht gültig setzen.
    [RelayCommand]
    private async Task SchalteAnkuendigungWiederAnAsync(Ankuendigung ankuendigung)
    {
        // Sends the announcement back unchanged apart from its times. Ab is kept only while it is
        // still waiting, Bis only while it has not expired, and the list is reloaded afterwards.
        if (ankuendigung is null || !DarfAnkuendigen) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AnkuendigungBearbeitenAsync(ankuendigung.Id, new Ankuendigungsaenderung(
                ankuendigung.Titel, ankuendigung.Text, ankuendigung.Stufe,
                ankuendigung.Wartet ? ankuendigung.Ab : null,
                ankuendigung.Abgelaufen ? null : ankuendigung.Bis, ankuendigung.CompanyId, true)
            { NurOpenBeta = ankuendigung.NurOpenBeta });
            Meldung = "Wieder angeschaltet.";
            await LadeAnkuendigungenAsync();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    // Die Ankündigungsspedition wählen.
    public ObservableCollection<CompanySummary> SpeditionTreffer { get; } = [];
    /// <summary>
    /// Complementary flags for the view, both derived from GewaehlteSpedition.
    /// </summary>
    public bool HatGewaehlteSpedition => GewaehlteSpedition is not null;
    public bool KeineSpeditionGewaehlt => GewaehlteSpedition is null;

    /// <summary>
    /// Debounces the company search by 300 ms. A cancelled token before or after the request ends
    /// the call without touching the hits, and an API error silently keeps the previous hits.
    /// </summary>
    private async Task SucheSpeditionVerzoegertAsync(CancellationToken ct)
    {
        try { await Task.Delay(300, ct); }
        catch (TaskCanceledException) { return; }
        if (ct.IsCancellationRequested) return;
        try
        {
            var treffer = await _api.AnkuendigungsspeditionssucheAsync(
                SpeditionSuchtext, ct);
            // Abgetipptes nicht doppelt: ältere Antworten liegen sonst spät oben auf.
            if (ct.IsCancellationRequested) return;
            SpeditionTreffer.Clear();
            foreach (var spedition in treffer) SpeditionTreffer.Add(spedition);
        }
        catch (ApiException) { } // still nachlassen
        catch (TaskCanceledException) { }
    }

    [RelayCommand]
    private void WaehleSpedition(CompanySummary spedition)
    {
        // Clears the search text and the hit list so that the picker closes on the chosen company.
        GewaehlteSpedition = spedition;
        SpeditionSuchtext = "";
        SpeditionTreffer.Clear();
    }

    [RelayCommand]
    private void SpeditionEntfernen() => GewaehlteSpedition = null;

    public ObservableCollection<Umfragezeile> Umfrageliste { get; } = [];

    // Die Fragen der neuen Umfrage, die Nummern folgen der Lage in der Liste.
    public ObservableCollection<Neuefrage> NeueFragen { get; } = [];

    /// <summary>
    /// Seeds two questions: an empty first one and a free-text second one with preset text. Their
    /// move flags already match what NummeriereFragen would set.
    /// </summary>
    private static IEnumerable<Neuefrage> Startfragen() =>
        [new Neuefrage { KannRunter = true }, new Neuefrage { Nummer = 2, IstFreitext = true, KannHoch = true, Text = "Was fehlt dir, was stört dich?" }];

    public string Fragenzahltext => $"{NeueFragen.Count} von {Umfrageregeln.FragenHoechstens} Fragen";
    /// <summary>
    /// Adding a question is allowed only below the Umfrageregeln.FragenHoechstens limit, and
    /// FrageHinzufuegen checks the same limit.
    /// </summary>
    public bool KannFrageDazu => NeueFragen.Count < Umfrageregeln.FragenHoechstens;

    public bool KeineUmfragen => Umfrageliste.Count == 0;

    /// <summary>
    /// One dialog host serves three dialogs and is shown while any one of them is open.
    /// </summary>
    public bool ZeigeUmfragedialog => ZeigeNeueUmfrage || ZeigeUmfrageschliessfrage || ZeigeUmfrageantwort;

    // Das Brett für die freien Antworten.
    public ObservableCollection<Umfragespaltenblock> Umfragespalten { get; } = [];

    /// <summary>
    /// Only star-rated questions become tiles. The list is rebuilt on each read and is empty when
    /// no Auswertung is loaded.
    /// </summary>
    public IReadOnlyList<Umfragefrageauswertung> Umfragekacheln => Auswertung?.Fragen
        .Where(f => f.IstSterne).ToList() ?? [];

    public bool HatUmfragekacheln => Umfragekacheln.Count > 0;

    public bool KannUmfrageSchliessen => DarfUmfragen && Auswertung?.Aktiv == true;

    /// <summary>
    /// Creates one column for each Umfrageeinordnung value in enum order, including columns that
    /// would be empty. Cards are sorted newest first, and each card offers every other
    /// classification as a move target, so with N values each card gets N−1 targets.
    /// </summary>
    private void FuelleUmfragebrett()
    {
        Umfragespalten.Clear();
        if (Auswertung is not { } a) return;
        var texte = a.Fragen.SelectMany(f => f.Texte).ToList();
        foreach (var einordnung in Enum.GetValues<Umfrageeinordnung>())
        {
            var karten = texte.Where(t => t.Einordnung == einordnung)
                .OrderByDescending(t => t.Am)
                .Select(t => new Umfragekarte(t,
                    Enum.GetValues<Umfrageeinordnung>().Where(ziel => ziel != einordnung)
                        .Select(ziel => new Umfrageziel(t, ziel, Umfrageregeln.Spaltenname(ziel))).ToList())).ToList();
            Umfragespalten.Add(new Umfragespaltenblock(einordnung, Umfrageregeln.Spaltenname(einordnung), karten));
        }
    }

    // === Neue Umfrage: Fragen sammeln ===

    [RelayCommand]
    private void OeffneNeueUmfrage()
    {
        // Renumbering before the dialog opens makes the numbers and move flags right for the
        // current list.
        if (!DarfUmfragen) return;
        NummeriereFragen();
        ZeigeNeueUmfrage = true;
    }

    [RelayCommand]
    private void VerwirfNeueUmfrage() => ZeigeNeueUmfrage = false;

    [RelayCommand]
    private void VerwirfUmfragedialog()
    {
        // Closes all three survey dialogs together.
        ZeigeNeueUmfrage = false;
        ZuSchliessendeUmfrage = null;
        UmfrageantwortZiel = null;
    }

    [RelayCommand]
    private void FrageHoch(Neuefrage frage)
    {
        if (frage is null) return;
        // IndexOf gives -1 for a question that is not in the list, and 0 for the first one. Both
        // cases stop here.
        int stelle = NeueFragen.IndexOf(frage);
        if (stelle <= 0) return;
        NeueFragen.Move(stelle, stelle - 1);
        NummeriereFragen();
    }

    [RelayCommand]
    private void FrageRunter(Neuefrage frage)
    {
        if (frage is null) return;
        int stelle = NeueFragen.IndexOf(frage);
        // The last question cannot move down, and a question that is not in the list is ignored.
        if (stelle < 0 || stelle >= NeueFragen.Count - 1) return;
        NeueFragen.Move(stelle, stelle + 1);
        NummeriereFragen();
    }

    // Die Einordnung für eine einzelne Antwort.
    [RelayCommand]
    private async Task SetzeUmfrageeinordnungAsync(Umfrageziel ziel)
    {
        // Works only on answers the server allows to be classified, and only for roles that may
        // manage surveys.
        if (ziel?.Text is not { KannEinordnen: true } || !DarfUmfragen) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.UmfragewertEinordnenAsync(ziel.Text.Id,
                new Umfrageeinordnungswunsch(ziel.Einordnung));
            // Das Brett spiegelt den Server sofort, sonst stünde die Antwort falsch.
            ErsetzeUmfragetext(ziel.Text.Id, t => t with { Einordnung = ziel.Einordnung });
            Meldung = $"Die Antwort von {ziel.Text.Von} liegt jetzt bei \"{ziel.Name}\".";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    [RelayCommand]
    private async Task MacheUmfrageticketAsync(Umfragetext text)
    {
        if (text is not { KannTicket: true } || !DarfUmfragen) return;
        Fehler = "";
        Meldung = "";
        try
        {
            // Unlike a reclassification, the evaluation is reloaded from the server here. When the
            // result is null, the message leaves out the ticket id.
            var ergebnis = await _api.UmfragewertTicketAsync(text.Id);
            // Der durchgestrichene Knopf spiegelt, damit kein zweites Ticket entsteht.
            await LadeAuswertungAsync(GewaehlteUmfrage);
            Meldung = ergebnis is { } t
                ? $"Ticket {t.TicketId} für {text.Von} angelegt, es steht bei Tickets unter Neu."
                : "Ticket für " + text.Von + " angelegt, es steht bei Tickets unter Neu.";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    // Ersetzt eine Antwort in der geladenen Auswertung.
    private void ErsetzeUmfragetext(int id, Func<Umfragetext, Umfragetext> aendern)
    {
        // Rebuilds the immutable records with `with` and assigns a new Auswertung, so the change
        // is observable. Every text with a matching id is replaced, across all questions.
        if (Auswertung is not { } a) return;
        Auswertung = a with { Fragen = [.. a.Fragen.Select(f => f with
        {
            Texte = [.. f.Texte.Select(text => text.Id == id ? aendern(text) : text)],
        })] };
    }

    private async Task LadeAuswertungAsync(Umfragezeile? zeile)
    {
        // No selection clears the evaluation.
        if (zeile is null) { Auswertung = null; return; }
        Fehler = "";
        try
        {
            var auswertung = await _api.UmfrageauswertungAsync(zeile.Id);
            // Nur wenn die Wahl noch die gleiche ist.
            if (GewaehlteUmfrage?.Id == zeile.Id) Auswertung = auswertung;
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    public bool DarfUmfragen => Umfrageregeln.DarfVerwalten(Rolle);

    public bool ZeigeAuswertung => Auswertung is not null;

    [RelayCommand]
    private void FrageHinzufuegen()
    {
        // Adding past the limit does nothing.
        if (NeueFragen.Count >= Umfrageregeln.FragenHoechstens) return;
        NeueFragen.Add(new Neuefrage());
        NummeriereFragen();
    }

    [RelayCommand]
    private void FrageEntfernen(Neuefrage frage)
    {
        // At least one question always remains.
        if (frage is null || NeueFragen.Count <= 1) return;
        NeueFragen.Remove(frage);
        NummeriereFragen();
    }

    // Folgt der Lage, eine zweite Buchhaltung ist die Quelle von Verschiebern.
    private void NummeriereFragen()
    {
        // Numbers are 1-based and follow list order. With three questions they become 1, 2 and 3,
        // the first gets KannHoch false and the last gets KannRunter false.
        for (int i = 0; i < NeueFragen.Count; i++)
        {
            NeueFragen[i].Nummer = i + 1;
            NeueFragen[i].KannHoch = i > 0;
            NeueFragen[i].KannRunter = i < NeueFragen.Count - 1;
        }
        // The collection's own notifications do not cover these count-based properties, so they
        // are raised by hand here.
        OnPropertyChanged(nameof(Fragenzahltext));
        OnPropertyChanged(nameof(KannFrageDazu));
    }

    public bool ZeigeUmfrageschliessfrage => ZuSchliessendeUmfrage is not null;

    [RelayCommand]
    private void FrageUmfrageSchliessen(Umfragezeile zeile) => ZuSchliessendeUmfrage = zeile;

    [RelayCommand]
    private void VerwirfUmfrageSchliessen() => ZuSchliessendeUmfrage = null;

    public bool ZeigeUmfrageantwort => UmfrageantwortZiel is not null;

    [RelayCommand]
    private void AntworteAufUmfragetext(Umfragetext text)
    {
        // A reply needs both permissions on the answer.
        if (text is not { KannAntworten: true, KannEinordnen: true }) return;
        // When no evaluation is loaded, the title falls back to a generic survey reference.
        UmfrageantwortTitel = Auswertung is { } a
            ? "Zu deiner Antwort: " + a.Titel
            : "Zu deiner Antwort in der Umfrage";
        // Pre-fills a greeting followed by a blank line, so the text continues below it.
        UmfrageantwortText = $"Hallo {text.Von},{Environment.NewLine}{Environment.NewLine}";
        UmfrageantwortZiel = text;
    }

    [RelayCommand]
    private void VerwirfUmfrageantwort() => UmfrageantwortZiel = null;
}
