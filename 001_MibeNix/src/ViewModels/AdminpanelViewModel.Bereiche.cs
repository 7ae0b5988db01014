using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>Die Adminsicht: was <see cref="Rolle"/> sehen und tun darf.</summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>Erklärende Zeile zum aktiven Bereich – aus der Bereichsliste.</summary>
    public string? Bereichserklaerung => Aktuell.Erklaerung;
    /// <summary>Die Bereichssperre des aktiven Bereichs.</summary>
    public bool Gesperrt => Aktuell.Gesperrt;
    /// <summary>Der Grund hinter der Sperre.</summary>
    public string? Sperrgrund => Aktuell.Sperrgrund;
    public bool IstDashboard => Zeigt(Adminbereich.Dashboard);

    /// <summary>Klick in der Seitenleiste.</summary>
    [RelayCommand]
    private void WaehleBereich(Bereichseintrag? eintrag)
    {
        if (eintrag is not null) Bereich = eintrag.Bereich;
    }

    /// <summary>Lädt den aktiven Bereich – nichts, solange er gesperrt ist.</summary>
    private Task LadeBereichAsync() => Gesperrt ? Task.CompletedTask : Bereich switch
    {
        Adminbereich.Dashboard => LadeUebersichtAsync(),
        Adminbereich.Ereignisse => LadeEreignisseAsync(),
        Adminbereich.Tickets => LadeTicketsAsync(),
        Adminbereich.Benutzer => LadeBenutzerAsync(),
        Adminbereich.Antraege => LadeAntraegeAsync(),
        Adminbereich.Systemrollen => LadeSystemraengeAsync(),
        Adminbereich.Lage => LadeLageAsync(),
        Adminbereich.Ankuendigungen => LadeAnkuendigungenAsync(),
        Adminbereich.Umfragen => LadeUmfragenAsync(),
        Adminbereich.Speditionen => LadeSpeditionenAsync(),
        Adminbereich.Betatester => LadeBetatesterListeAsync(),
        Adminbereich.Funktionen => LadeFunktionenAsync(),
        Adminbereich.Abos => LadeAbosAsync(),
        Adminbereich.Fahrten => LadeFahrtenAsync(),
        Adminbereich.Produktschluessel => Produktschluessel.LadeAsync(),
        Adminbereich.Auffaellig => LadeAuffaelligAsync(),
        Adminbereich.Betrieb => LadeBetriebAsync(),
        Adminbereich.Updates => LadeUpdatesAsync(),
        Adminbereich.Protokoll => LadeProtokollAsync(),
        Adminbereich.Datenbank => LadeDatenbankAsync(),
        _ => Task.CompletedTask,
    };

    public bool IstAnkuendigungen => Zeigt(Adminbereich.Ankuendigungen);
    public bool IstUmfragen => Zeigt(Adminbereich.Umfragen);
    public bool IstSpeditionen => Zeigt(Adminbereich.Speditionen);
    public bool IstBetaTester => Zeigt(Adminbereich.Betatester);
    public bool IstFunktionen => Zeigt(Adminbereich.Funktionen);
    public bool IstAbos => Zeigt(Adminbereich.Abos);
    public bool IstFahrten => Zeigt(Adminbereich.Fahrten);
    public bool IstProduktschluessel => Zeigt(Adminbereich.Produktschluessel);
    public bool IstLage => Zeigt(Adminbereich.Lage);
    public bool IstAuffaellig => Zeigt(Adminbereich.Auffaellig);
    public bool IstBetrieb => Zeigt(Adminbereich.Betrieb);
    public bool IstUpdates => Zeigt(Adminbereich.Updates);
    public bool IstProtokoll => Zeigt(Adminbereich.Protokoll);
    public bool IstDatenbank => Zeigt(Adminbereich.Datenbank);
    public bool IstEreignisse => Zeigt(Adminbereich.Ereignisse);
    public bool IstTickets => Zeigt(Adminbereich.Tickets);
    public bool IstBenutzer => Zeigt(Adminbereich.Benutzer);
    public bool IstAntraege => Zeigt(Adminbereich.Antraege);
    public bool IstSystemrollen => Zeigt(Adminbereich.Systemrollen);

    /// <summary>Ein ungesperrter Bereich, der noch nicht fertig ist.</summary>
    public bool IstPlatzhalter => !Gesperrt && !Fertig.Contains(Bereich);

    /// <summary>Der aktive Bereich – aber nur, wenn er nicht gesperrt ist.</summary>
    private bool Zeigt(Adminbereich bereich) => Bereich == bereich && !Gesperrt;

    /// <summary>Ob ein Lagebild da ist.</summary>
    public bool ZeigeLage => Lage is not null;

    /// <summary>Die Lage holen.</summary>
    [RelayCommand]
    private Task LadeLageAsync() => HoleLageAsync();

    [RelayCommand]
    private async Task LiegtAbbrechenAsync(Liegengeblieben fahrt)
    {
        Fehler = "";
        string? abbruchfehler = null;
        try { await _api.AdminFahrtAbbrechenAsync(fahrt.AuftragId); }
        catch (Exception fehler) { abbruchfehler = fehler.Message; }
        // The situation reloads even after a failure, so the list reflects the server and not the
        // attempted change.
        await HoleLageAsync();
        if (abbruchfehler is not null) Fehler = abbruchfehler;
    }

    [RelayCommand]
    private async Task LiegtLoeschenAsync(Liegengeblieben fahrt)
    {
        Fehler = "";
        string? loeschfehler = null;
        try
        {
            // The trip is cancelled before it is deleted; if the cancel throws, the delete is
            // skipped and the message shows, but the situation is reloaded either way.
            await _api.AdminFahrtAbbrechenAsync(fahrt.AuftragId);
            await _api.AdminFahrtLoeschenAsync(fahrt.AuftragId, new Fahrtloeschung("Hängende Fahrt aus der Lage gelöscht"));
        }
        catch (Exception fehler) { loeschfehler = fehler.Message; }
        await HoleLageAsync();
        if (loeschfehler is not null) Fehler = loeschfehler;
    }

    private async Task HoleLageAsync()
    {
        Fehler = "";
        try { Lage = await _api.LageAsync(); }
        catch (Exception fehler) { Fehler = fehler.Message; }
    }

    /// <summary>Die Systemränge-Sicht: Mannschaft und Trefferliste.</summary>
    public Systemrangteil Raenge { get; }

    /// <summary>Wartet die Tastenpause ab und läuft die Suche erst danach – eine neue Taste schickt die Lauerei von eben wieder heim.</summary>
    private async Task SucheRangGleichAsync()
    {
        // Cancels the previous wait so only the last keystroke within the pause leads to a search;
        // an older wait ends in the catch and returns without searching.
        _rangsuchwarte?.Cancel();
        var warte = _rangsuchwarte = new CancellationTokenSource();
        // A cancelled delay throws TaskCanceledException; this is the normal path for superseded
        // keystrokes, not an error.
        try { await Task.Delay(Suchpause, warte.Token); }
        catch (TaskCanceledException) { return; }
        await SucheRangAsync();
    }

    public bool ZeigeRangrueckfrage => Rangrueckfrage is not null;

    /// <summary>Die Rückfrage: der Wunsch zurück auf den heutigen Rang, dann wieder zu.</summary>
    [RelayCommand]
    private void VerwirfRangrueckfrage()
    {
        // Resets the card's wish to its current role so a dismissed confirmation leaves no pending
        // change on the card.
        if (Rangrueckfrage is { } karte) karte.Wunsch = karte.Rolle;
        Rangrueckfrage = null;
    }

    /// <summary>Ob die eigene Rolle Ränge vergeben darf.</summary>
    public bool DarfRaengeVergeben => Systemrollen.DarfVergeben(Rolle);

    /// <summary>
    /// Without a signed-in user the id is 0; the cards receive this as the caller's own id.
    /// </summary>
    private int Ich => _sitzung.User?.Id ?? 0;

    /// <summary>Setzt das Ziel als Wunsch der Karte und öffnet die Rückfrage.</summary>
    private void FrageRang(Systemrangkarte? karte, Systemrolle ziel)
    {
        if (karte is null) return;
        karte.Wunsch = ziel;
        Rangrueckfrage = karte;
    }

    [RelayCommand]
    private void RangHoch(Systemrangkarte? karte)
    {
        // One step up the enum order; the card's KannHoch decides whether a higher rank exists and
        // is allowed.
        if (karte is { KannHoch: true }) FrageRang(karte, karte.Rolle + 1);
    }

    [RelayCommand]
    private void RangRunter(Systemrangkarte? karte)
    {
        // One step down the enum order, guarded by the card's KannRunter.
        if (karte is { KannRunter: true }) FrageRang(karte, karte.Rolle - 1);
    }

    [RelayCommand]
    private void HoleAlsSupporter(Systemrangkarte? karte)
    {
        if (karte is { KannHolen: true }) FrageRang(karte, Systemrolle.Supporter);
    }

    [RelayCommand]
    private void KlappeRangstufe(Rangspalte? spalte)
    {
        if (spalte is not null) spalte.Offen = !spalte.Offen;
    }

    /// <summary>„Ja, so“ an der Rückfrage – die Karte kennt ihren Wunsch.</summary>
    [RelayCommand]
    private Task BestaetigeRangAsync() => Rangrueckfrage is { } karte ? SetzeRangAsync(karte) : Task.CompletedTask;

    /// <summary>Die Mannschaft mit heutigem Rang holen.</summary>
    private async Task LadeSystemraengeAsync()
    {
        Fehler = "";
        try
        {
            var zeilen = await _api.SystemrollenAsync();
            Raenge.Mannschaft.Clear();
            foreach (var zeile in zeilen)
                Raenge.Mannschaft.Add(new Systemrangkarte(zeile, Rolle, Ich) { Wunsch = zeile.Rolle });
            // Distribution runs only after the crew list is complete, so columns are built from
            // the full set.
            Raenge.Verteile();
        }
        catch (Exception fehler) { Fehler = fehler.Message; }
    }

    /// <summary>Sucht Benutzer für die Rangvergabe – ab zwei Zeichen.</summary>
    [RelayCommand]
    private async Task SucheRangAsync()
    {
        Fehler = "";
        Meldung = "";
        var suche = Rangsuche.Trim();
        Raenge.Treffer.Clear();
        // Shorter searches end after the hit list has been cleared, so one character leaves an
        // empty list and no message.
        if (suche.Length < 2) return;
        try
        {
            foreach (var zeile in await _api.SystemrollensucheAsync(suche))
                Raenge.Treffer.Add(new Systemrangkarte(zeile, Rolle, Ich) { Wunsch = zeile.Rolle });
            // An empty result is reported as a message, not as an error.
            if (Raenge.Treffer.Count == 0) Meldung = $"Niemand gefunden zu „{suche}“.";
        }
        catch (Exception fehler) { Fehler = fehler.Message; }
    }

    /// <summary>Den Wunsch am Server eintragen – erst nach der Rückfrage. Danach leeren sich Trefferliste und Suche, die Mannschaft wird neu geladen.</summary>
    [RelayCommand]
    private async Task SetzeRangAsync(Systemrangkarte? karte)
    {
        if (karte is not { KannSetzen: true }) return;
        // The first call only opens the confirmation with this card; the server is written only
        // when the same card instance comes back while it is still the open confirmation, so a
        // second confirm on another card just retargets the dialog.
        if (!ReferenceEquals(Rangrueckfrage, karte)) { Rangrueckfrage = karte; return; }
        // The confirmation closes before the await, so a repeated confirm during the request finds
        // no open card and writes nothing.
        Rangrueckfrage = null;
        karte.Laeuft = true;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.SystemrolleSetzenAsync(karte.UserId, karte.Wunsch);
            Meldung = $"{karte.Name} ist jetzt {Systemrollen.Name(karte.Wunsch)}.";
            // Hits and the search text are cleared only after the server accepted the rank; on
            // failure they stay for a retry.
            Raenge.Treffer.Clear();
            Rangsuche = "";
            await LadeSystemraengeAsync();
        }
        catch (Exception fehler) { Fehler = fehler.Message; }
        finally { karte.Laeuft = false; }
    }

    /// <summary>Führt den Schritt auf dem Oberflächenfaden aus, wenn es einen gibt.</summary>
    private void AufOberflaeche(Action schritt)
    {
        // Without a synchronization context the step runs directly on the calling thread.
        if (_faden is null) schritt();
        else _faden.Post(_ => schritt(), null);
    }

    /// <summary>Neuer Eingang: Zähler holen und die betroffenen Bereiche neu laden.</summary>
    private void AufEingang() => AufOberflaeche(() =>
    {
        // Counters reload on every incoming item; only areas that show incoming data are reloaded
        // as well.
        _ = HoleEingangAsync();
        if (Bereich is Adminbereich.Dashboard or Adminbereich.Ereignisse or Adminbereich.Antraege or Adminbereich.Betatester)
            _ = LadeBereichAsync();
    });

    /// <summary>Neuer Nachschub: im Ticketbereich die Liste und das offene Ticket nachziehen.</summary>
    private void AufNachschub() => AufOberflaeche(() =>
    {
        // Outside the ticket area new replies are ignored here.
        if (Bereich != Adminbereich.Tickets) return;
        _ = LadeTicketsAsync();
        if (OffenesTicket is { } ticket) _ = ZiehTicketNachAsync(ticket.Id);
    });

    /// <summary>Holt Eingang und Eingangsliste und verteilt die Wartezahlen auf die Bereiche.</summary>
    public async Task HoleEingangAsync()
    {
        // Both reads are awaited in turn and each may come back null on an ApiException without
        // stopping the other.
        var eingang = await LiesAsync(() => _api.AdminEingangAsync());
        var liste = await LiesAsync(() => _api.AdminEingangslisteAsync());
        // Nur Bereiche, die die Rolle sehen darf, zählen mit.
        foreach (var eintrag in Eintraege)
            eintrag.Wartet = eintrag.Darf ? (eingang?.Fuer(eintrag.Bereich) ?? 0) + (liste?.Fuer(eintrag.Bereich) ?? 0) : 0;
        // The API counts as reachable if at least one of the two reads answered; if both fail,
        // every counter becomes 0.
        ApiLaeuft = eingang is not null || liste is not null;
        Eingangsliste = liste;
        Eingangsstand = DateTime.Now;
    }

    /// <summary>Eine Zählabfrage darf am Panel nicht abbrechen – eine Kachel fehlt, der Rest bleibt.</summary>
    private static async Task<T?> LiesAsync<T>(Func<Task<T>> abruf) where T : class
    {
        // Only ApiException is swallowed; any other exception still reaches the caller.
        try { return await abruf(); }
        catch (ApiException) { return null; }
    }

    public bool ApiStoerung => !ApiLaeuft;
    /// <summary>
    /// With no list yet the version text is empty.
    /// </summary>
    public string Apizeile => Eingangsregeln.Apizeile(ApiLaeuft, Eingangsliste?.Fassung ?? "");
    public string InDerApp => Eingangsliste?.InDerApp?.ToString("N0") ?? "";
    public string Fahren => Eingangsliste?.Fahren?.ToString("N0") ?? "";
    public bool ZeigeInDerApp => Eingangsliste?.InDerApp is not null;
    public bool ZeigeFahren => Eingangsliste?.Fahren is not null;
    /// <summary>Die Summe über alle Bereiche, die die Rolle sehen darf.</summary>
    public string Wartend => Eintraege.Where(eintrag => eintrag.Darf).Sum(eintrag => eintrag.Wartet).ToString("N0");
    /// <summary>Die Uhrzeit des letzten Abrufs.</summary>
    public string Standzeile => Eingangsstand == default ? "" : $"Stand {Eingangsstand:HH:mm} Uhr";

    /// <summary>Die Karten zum Eingang – nach Rolle geordnet.</summary>
    public IReadOnlyList<Eingangskarte> Eingangskarten => Eingangsliste is { } liste
        ? Eingangsregeln.Ordne(Rolle, liste.Posten)
            .Select(posten => new Eingangskarte(posten.Bereich, posten.Titel, Eingangsregeln.Zeile(posten, DateTime.UtcNow), posten.Ton))
            .ToList()
        : new List<Eingangskarte>();

    /// <summary>
    /// Rebuilds the card list on every read just to count it.
    /// </summary>
    public bool EingangLeer => Eingangskarten.Count == 0;

    /// <summary>Die Kacheln der Übersicht, nach den Gruppen der Seitenleiste geordnet – nur, was die Rolle sehen darf.</summary>
    public IReadOnlyList<Uebersichtsgruppe> Uebersichtsgruppen => Uebersicht is { } stand
        ? Navireihenfolge
            .Select(gruppe => new Uebersichtsgruppe(Gruppenname(gruppe), stand.Kacheln
                .Select(kachel => new { kachel, info = Adminbereiche.Alle.FirstOrDefault(info => info.Bereich == kachel.Bereich) })
                .Where(paar => paar.info is not null && paar.info.Gruppe == gruppe && Adminbereiche.Darf(Rolle, paar.kachel.Bereich))
                .Select(paar => new Uebersichtskachel(paar.kachel.Bereich, paar.info?.Name ?? "", paar.kachel.Zahl?.ToString("N0") ?? "", paar.kachel.Zeile, paar.kachel.Ton))
                .ToList()))
            .Where(gruppe => gruppe.Kacheln.Count > 0)
            .ToList()
        : new List<Uebersichtsgruppe>();

    [RelayCommand]
    private void OeffneKachel(Adminbereich bereich)
    {
        // Areas the role may not open are ignored without feedback.
        if (Adminbereiche.Darf(Rolle, bereich)) Bereich = bereich;
    }

    [RelayCommand]
    private async Task LadeUebersichtAsync()
    {
        Fehler = "";
        try { Uebersicht = await _api.AdminUebersichtAsync(); }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    public ObservableCollection<Ereignisampel> Ereignisampeln { get; } = [];
    public ObservableCollection<Ereignisgruppe> Ereignisgruppen { get; } = [];
    /// <summary>Sichtbar, sobald eine Ereignislage da ist.</summary>
    public bool ZeigeEreignisse => Ereignislage is not null;
    public bool HatEreignisfilter => Ereignisfilter.Length > 0;
    public bool KeineEreignisgruppen => Ereignisgruppen.Count == 0;

    [RelayCommand]
    private async Task LadeEreignisseAsync()
    {
        Fehler = "";
        try
        {
            Ereignislage = await _api.AdminEreignislageAsync();
            FuelleEreignisse();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    /// <summary>Füllt Ampeln und Gruppen aus der Lage – gefiltert nach der gewählten Ampel.</summary>
    private void FuelleEreignisse()
    {
        // Without a loaded event situation the lights and groups keep their previous contents.
        if (Ereignislage is not { } lage) return;
        Ereignisampeln.Clear();
        foreach (var ampel in lage.Ampeln)
            Ereignisampeln.Add(new Ereignisampel { Bereich = ampel.Bereich, Anzahl = ampel.Anzahl, Schild = ampel.Schild, Ton = ampel.Ton, Gewaehlt = ampel.Bereich == Ereignisfilter });
        Ereignisgruppen.Clear();
        // An empty filter lets every group through; otherwise only groups of the chosen light.
        foreach (var gruppe in lage.Gruppen.Where(gruppe => !HatEreignisfilter || gruppe.Ampelbereich == Ereignisfilter))
            Ereignisgruppen.Add(gruppe);
        // Notifies by hand because the count comes from the collection, not a generated property.
        OnPropertyChanged(nameof(KeineEreignisgruppen));
    }

    /// <summary>Die Ampel wählen – noch einmal hebt den Filter auf.</summary>
    [RelayCommand]
    private void FiltereEreignisse(Ereignisampel? ampel)
    {
        if (ampel is null) return;
        // Choosing the active light again clears the filter.
        Ereignisfilter = ampel.Bereich == Ereignisfilter ? "" : ampel.Bereich;
        FuelleEreignisse();
    }

    [RelayCommand]
    private void ZeigeAlleEreignisse()
    {
        Ereignisfilter = "";
        FuelleEreignisse();
    }

    public bool EreignisschubladeOffen => Ereignisdetail is not null;

    /// <summary>Die Gruppe im Detail öffnen.</summary>
    [RelayCommand]
    private async Task OeffneEreignisgruppeAsync(Ereignisgruppe? gruppe)
    {
        if (gruppe is null) return;
        Fehler = "";
        try
        {
            var detail = await _api.AdminEreignisgruppeAsync(gruppe);
            // The note is taken from the server before the detail is set, so the drawer opens with
            // the stored note.
            Ereignisnotiz = detail.Gruppe.Notiz;
            Ereignisdetail = detail;
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private void SchliesseEreignisgruppe() => Ereignisdetail = null;

    /// <summary>Der Wunsch zum Setzen des Zustands einer Gruppe.</summary>
    private static Ereignisgruppenwunsch Wunsch(Ereignisgruppe gruppe, int zustand = 0, string? notiz = null)
        => new(gruppe.Regel, gruppe.Bereich, gruppe.Aktion, gruppe.Art, zustand, notiz);

    [RelayCommand]
    private async Task SetzeEreignisInArbeitAsync()
    {
        if (Ereignisdetail is not { } detail) return;
        Fehler = "";
        Meldung = "";
        try
        {
            // State 1 is the value this method sends; the same call also saves the edited note.
            await _api.AdminEreignisZustandAsync(Wunsch(detail.Gruppe, 1, Ereignisnotiz));
            // If the group was already in progress, only the note changed, hence the shorter
            // message.
            Meldung = detail.Gruppe.InArbeit ? "Notiz gespeichert." : $"{detail.Gruppe.Titel} steht auf In Arbeit.";
            // Reload order matters: the list first, then the detail from the refreshed group, then
            // the counters that depend on its state.
            await LadeEreignisseAsync();
            await OeffneEreignisgruppeAsync(detail.Gruppe);
            await HoleEingangAsync();
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    /// <summary>Aus der Übersicht zu den Ereignissen.</summary>
    [RelayCommand]
    private void ZeigeLogs()
    {
        Bereich = Adminbereich.Ereignisse;
    }

    /// <summary>Aus der Übersicht zu den Tickets.</summary>
    [RelayCommand]
    private void ZeigeTickets()
    {
        Bereich = Adminbereich.Tickets;
    }

    /// <summary>Aus der Übersicht zu den Anträgen.</summary>
    [RelayCommand]
    private void ZeigeAntraege()
    {
        Bereich = Adminbereich.Antraege;
    }
}
