using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MibeNix.ViewModels;

/// <summary>
/// Die Adminfläche mit ihren Bereichen.
/// </summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>Speichert die fünf Schwellen, die darüber entscheiden, wer Testnutzer bleibt.</summary>
    [RelayCommand]
    private async Task BetatesterEinstellungenSpeichernAsync()
    {
        if (!DarfBetatesterEingreifen) return;
        if (!int.TryParse(BetatesterEinstMindestAuftraege, out var auftragsmarke)
            || !int.TryParse(BetatesterEinstMindestKontoTage, out var alter)
            || !int.TryParse(BetatesterEinstSperreNachAblehnungTage, out var sperre)
            || !int.TryParse(BetatesterEinstEntzugNachTagenOhneBewertung, out var entzug)
            || !int.TryParse(BetatesterEinstWarnungAbTagen, out var warnung))
        {
            BetaRegelfehler = "Bitte überall eine ganze Zahl eingeben.";
            return;
        }
        // Zero or negative days would withdraw access at once.
        if (entzug < 1)
        {
            BetaRegelfehler = "Der Entzug braucht mindestens einen Tag.";
            return;
        }
        // The warning must fall strictly before the withdrawal. With entzug 30, warnung 29 is
        // accepted and 30 is rejected.
        if (warnung >= entzug)
        {
            BetaRegelfehler = "Die Warnung muss vor dem Entzug kommen.";
            return;
        }
        var wunsch = new Betatestereinstellungenwunsch(auftragsmarke, alter, sperre, entzug, warnung);
        // Ranges and negative values are checked here in addition to the two cross rules above.
        if (!Betatesterregeln.EinstellungGueltig(wunsch))
        {
            BetaRegelfehler = $"Ein Wert ist zu groß oder kleiner als null.";
            return;
        }
        // Old errors are cleared only after all local checks pass, so a failed check keeps the
        // form's last message visible.
        BetaRegelfehler = "";
        Fehler = "";
        Meldung = "";
        try
        {
            var gespeichert = await _api.BetatesterEinstellungenSetzenAsync(wunsch);
            BetatesterEinstellungen        = gespeichert;
            BetatesterEinstellungenOffen   = false;
            Meldung                        = "Gespeichert. Gilt ab der nächsten Prüfung.";
            // Die Liste richtet sich jetzt nach dem neuen Gesetz.
            await LadeBetatesterListeAsync();
        }
        catch (ApiException hinweis)
        {
            BetaRegelfehler = hinweis.Message;
        }
    }

    /// <summary>Der Bereich der Produktschlüssel.</summary>
    public Produktschluesselteil Produktschluessel { get; }

    /// <summary>Welche Funktion offen ist, samt Verlauf.</summary>
    public Funktionenteil Funktionsakte { get; }

    /// <summary>Lädt die Funktionen neu, samt Verlauf der offenen, und die Handy-Freigabe.</summary>
    [RelayCommand]
    private async Task LadeFunktionenAsync()
    {
        Fehler = "";
        try
        {
            var akte = Funktionsakte;
            // Both lists are fetched before Uebernimm, so the file never shows a list together
            // with a state from a different moment.
            akte.Uebernimm(await _api.FunktionenlisteAsync(), await _api.FunktionslageAsync());
            Uebernimm(await _api.AdminHandyfreigabeAsync());
            await LadeFunktionsverlaufAsync();
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Lädt den Verlauf der offenen Funktion neu, damit man sieht, was bisher dazu passierte.</summary>
    private async Task LadeFunktionsverlaufAsync()
    {
        var akte = Funktionsakte;
        var gewaehlt = Funktionsakte.Gewaehlte;
        // With no open feature the history is emptied instead of asking the service.
        akte.ZeigeVerlauf(gewaehlt != null ? await _api.FunktionsverlaufAsync(gewaehlt.Schluessel) : []);
    }

    /// <summary>Öffnet die Akte zu eine Funktion: Stufe frei setzen und was geplant ist.</summary>
    [RelayCommand]
    private async Task WaehleFunktionAsync(Funktionskarte? karte)
    {
        // Clicking the card that is already open would only reload the same history, so it is
        // skipped.
        if (karte == null || karte.Gewaehlt) return;
        Funktionsakte.Wahl = karte.Schluessel;
        Fehler = "";
        try { await LadeFunktionsverlaufAsync(); }
        catch (ApiException hinweis) { Fehler = hinweis.Message; }
    }

    /// <summary>Öffnet den Schaltkasten der Handy-Freigabe.</summary>
    [RelayCommand]
    private void WaehleHandyzugang()
    {
        // This reserved key marks the mobile-release switchbox instead of a feature card.
        Funktionsakte.Wahl = "_handy";
    }

    /// <summary>Leitet den Klick auf eine Stufe weiter: eine freie Stufe warten auf die Bestätigung, was sie tut.</summary>
    [RelayCommand]
    private void FrageFunktionsstufe(Funktionsstufenfeld? feld)
    {
        // Only free levels ask a question. Clicks on the current or blocked levels do nothing.
        if (feld is { Frei: true }) Funktionsakte.Rueckfrage = Funktionsakte.Frage(feld.Stufe);
    }

    /// <summary>Bricht eine Rückfrage wieder ab, ohne etwas zu ändern.</summary>
    [RelayCommand]
    private void VerwirfFunktionsrueckfrage() => Funktionsakte.Rueckfrage = null;

    /// <summary>Setzt die gefragte Stufe, nachdem sie das im Fenster bestätigt hat.</summary>
    [RelayCommand]
    private async Task BestaetigeFunktionsstufeAsync()
    {
        var frage = Funktionsakte.Rueckfrage;
        // The dialog can be opened by anyone, but only SuperAdmin or higher may send the level.
        // Lower roles leave the pending question untouched.
        if (frage == null || Rolle < Systemrolle.Superadmin) return;
        // The question is cleared before the await, so a second click during the call finds null
        // and sends nothing twice.
        Funktionsakte.Rueckfrage = null;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.FunktionsstufeSetzenAsync(frage.Karte.Schluessel, frage.Ziel);
            // Reload before the message so the cards show the new level when the message appears.
            await LadeFunktionenAsync();
            Meldung = frage.Name + ": jetzt " + frage.Zielname + ". Wirkt sofort bei allen.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Plant den Datum-Stufe-Paar, der am gewählten Zeitpunkt automatisch erledigt wird.</summary>
    [RelayCommand]
    private async Task PlaneFunktionAsync()
    {
        var karte = Funktionsakte.Gewaehlte;
        var ziel = Funktionsakte.Planziel;
        if (karte == null || ziel == null) return;
        Fehler = "";
        Meldung = "";
        // PlanzeitpunktUtc returns null together with a reason. That reason is shown as is.
        if (Funktionsakte.PlanzeitpunktUtc(out var grund) is not { } um)
        {
            Fehler = grund;
            return;
        }
        try
        {
            await _api.FunktionPlanenAsync(karte.Schluessel, new Funktionsplanwunsch(ziel.Stufe, um));
            await LadeFunktionenAsync();
            // um is UTC and is shown in local time, for example 02:00 UTC shows as 03:00 in winter
            // in Central Europe.
            Meldung = $"Geplant. Schaltet am {um.ToLocalTime():dd.MM. HH:mm} von selbst.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Nimmt den offenen Paar zurück, der noch nicht eingetreten ist.</summary>
    [RelayCommand]
    private async Task LoescheFunktionsplanAsync()
    {
        var karte = Funktionsakte.Gewaehlte;
        if (karte == null) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.FunktionsplanLoeschenAsync(karte.Schluessel);
            await LadeFunktionenAsync();
            Meldung = "Plan gelöscht.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Die Konten, die die Handy-App nutzen dürfen.</summary>
    public ObservableCollection<Handyfreigabezeile> Handykonten { get; } = [];

    /// <summary>Der Name der aktuellen Stufe der Handy-Freigabe.</summary>
    public string Handystufenname => Handyregeln.Stufenname(Handystufe);

    /// <summary>Ob noch kein Konto freigegeben ist.</summary>
    public bool KeineHandykonten => Handykonten.Count == 0;

    /// <summary>Übernimmt Stufe und Konten der Handy-Freigabe, wie der Dienst sie meldet.</summary>
    private void Uebernimm(Handyfreigabestand stand)
    {
        // Stufe and list are both replaced from the service answer, so the view never mixes local
        // and server state.
        Handystufe = stand.Stufe;
        Handykonten.Clear();
        foreach (var zeile in stand.Konten) Handykonten.Add(zeile);
        // KeineHandykonten is derived from the collection, so it has to be raised by hand after
        // every refill.
        OnPropertyChanged(nameof(KeineHandykonten));
    }

    /// <summary>Stellt die Handy-Freigabe auf die gewählte Stufe.</summary>
    [RelayCommand]
    private async Task SetzeHandystufeAsync(Handystufe stufe)
    {
        Fehler = "";
        Meldung = "";
        try
        {
            Uebernimm(await _api.AdminHandystufeSetzenAsync(stufe));
            Meldung = "Handy-App: jetzt " + Funktionenteil.Handykurzname(Handystufe) + ".";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Gibt das eingegebene Konto für die Handy-App frei.</summary>
    [RelayCommand]
    private async Task HandykontoHinzufuegenAsync()
    {
        var eingabe = HandykontoEingabe.Trim();
        if (eingabe.Length == 0) return;
        Fehler = "";
        Meldung = "";
        // Ids are taken before the call, so afterwards the one new row can be found. If nothing is
        // new, the account was already on the list.
        var vorher = Handykonten.Select(zeile => zeile.UserId).ToHashSet();
        try
        {
            Uebernimm(await _api.AdminHandyfreigabeHinzufuegenAsync(eingabe));
            HandykontoEingabe = "";
            // Relies on the service adding at most one account per call. If more appear, only the
            // first is named.
            var neu = Handykonten.FirstOrDefault(zeile => !vorher.Contains(zeile.UserId));
            Meldung = neu == null ? "Das Konto ist schon drin." : neu.Name + " ist dazu und kann die Handy-App jetzt nutzen.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Nimmt ein Konto aus der Handy-Freigabe.</summary>
    [RelayCommand]
    private async Task HandykontoEntfernenAsync(Handyfreigabezeile? zeile)
    {
        if (zeile == null) return;
        Fehler = "";
        Meldung = "";
        try
        {
            Uebernimm(await _api.AdminHandyfreigabeEntfernenAsync(zeile.UserId));
            Meldung = zeile.Name + " ist aus der Handy-Freigabe entfernt.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Die Fahrten, wie Filter und Suche sie gerade zeigen.</summary>
    public ObservableCollection<Adminfahrt> FahrtenListe { get; } = [];

    /// <summary>Die Filterknöpfe über der Fahrtenliste.</summary>
    public ObservableCollection<Fahrtenfilterchip> Fahrtenfilterliste { get; } = [];

    /// <summary>Die Ereignisse der offenen Fahrt.</summary>
    public ObservableCollection<Fahrtereigniszeile> FahrtEreignisse { get; } = [];

    /// <summary>Die Zustände, die eine Fahrt haben kann, an der Stelle ihrer Zahl.</summary>
    public static IReadOnlyList<string> FahrtZustaende { get; } = [.. Enumerable.Range(0, 3).Select(Fahrtenregeln.Zustandsname)];

    /// <summary>
    /// Debounce: every call cancels the wait of the previous one. Only the last keystroke within
    /// Suchpause actually reaches LadeFahrtenAsync.
    /// </summary>
    private async Task SucheFahrtenGleichAsync()
    {
        _fahrtensuchwarte?.Cancel();
        var antrag = _fahrtensuchwarte = new CancellationTokenSource();
        // A cancelled wait means a newer keystroke has taken over. Return without loading.
        try { await Task.Delay(Suchpause, antrag.Token); } catch (TaskCanceledException) { return; }
        await LadeFahrtenAsync();
    }

    /// <summary>Der Verlauf der offenen Fahrt.</summary>
    public ObservableCollection<Fahrtverlaufzeile> FahrtVerlaufListe { get; } = [];

    /// <summary>Wie viele Zeilen der gewählten Tabelle geladen sind.</summary>
    public string Datenblattstand => Datenblatt is not { } blatt
        ? "Links eine Tabelle wählen"
        : $"{blatt.Zeilen.Count:N0} von {blatt.Gesamt:N0} Zeilen";

    /// <summary>Die Zeilen der gewählten Tabelle.</summary>
    public ObservableCollection<Datenblattzeile> Datenzeilen { get; } = [];

    /// <summary>Die Felder des aufgeklappten Datensatzes.</summary>
    public ObservableCollection<Datenfeld> Datenfelder { get; } = [];

    /// <summary>
    /// ZeigeDatenfelder and ZeigeDatenzeilen are always opposites, so exactly one view is shown.
    /// </summary>
    public bool ZeigeDatenfelder => GewaehlteDatenzeile != null;

    public bool ZeigeDatenzeilen => GewaehlteDatenzeile == null;

    /// <summary>
    /// Same debounce as the trip search. It shares _datenbankladen with LadeDatenblattAsync, so a
    /// direct load also stops a pending delayed one.
    /// </summary>
    private async Task SucheDatenblattGleichAsync()
    {
        _datenbankladen?.Cancel();
        var antrag = _datenbankladen = new CancellationTokenSource();
        try { await Task.Delay(Suchpause, antrag.Token); } catch (TaskCanceledException) { return; }
        await LadeDatenblattAsync();
    }

    /// <summary>Die aktuelle Übersicht über den Datenbestand.</summary>
    [RelayCommand]
    private async Task LadeDatenbankAsync()
    {
        try
        {
            Datenbanklage = await _api.DatenbankueberblickAsync();
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Holt die Zeilen zur gewählten Tabelle, im geschützten Zugriff, also nur ausgewählte Felder, nie Passwörter.</summary>
    private async Task LadeDatenblattAsync()
    {
        // Cancels any pending debounced search and any earlier load. A slow older answer can then
        // no longer overwrite the rows of the table or search chosen later.
        _datenbankladen?.Cancel();
        GewaehlteDatenzeile = null;
        if (GewaehlteDatenbanktabelle is not { } tabelle)
        {
            Datenzeilen.Clear();
            Datenblatt = null;
            return;
        }
        // Each load gets its own token source. Whichever call starts last owns _datenbankladen, so
        // only its result lands in Datenzeilen.
        var antrag = _datenbankladen = new CancellationTokenSource();
        try
        {
            var seite = await _api.DatenblattAsync(tabelle.Name, Datenbanksuche.Trim(), antrag.Token);
            Datenblatt = seite;
            Datenzeilen.Clear();
            foreach (var zeile in Datenbankregeln.Zeilen(seite)) Datenzeilen.Add(zeile);
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
        catch (TaskCanceledException) { }
    }

    /// <summary>Schließt den aufgeklappten Datensatz und zeigt wieder die Tabelle.</summary>
    [RelayCommand]
    private void SchliesseDatenzeile() => GewaehlteDatenzeile = null;

    /// <summary>Was über den Bereich, die Personen und den Zeitraum gewählt ist.</summary>
    public System.Collections.Generic.IReadOnlyList<Protokollwahl<Protokollbereich>> Protokollbereiche => Protokollregeln.Bereichswahl;
    public System.Collections.Generic.IReadOnlyList<Protokollwahl<Protokollzeitraum>> Protokollzeitraeume => Protokollregeln.Zeitraumwahl;
    public ObservableCollection<Protokollperson> Protokollpersonen { get; } = [];
    public ObservableCollection<Protokolleintrag> Protokolleintraege { get; } = [];

    /// <summary>Die leere Liste mit einem ehrlichen Satz statt Stille.</summary>
    public bool ProtokollLeer => Protokolleintraege.Count == 0;

    /// <summary>
    /// Same debounce pattern. It shares _protokollladen with the loads, so any explicit reload also
    /// drops a pending delayed one.
    /// </summary>
    private async Task SucheProtokollGleichAsync()
    {
        _protokollladen?.Cancel();
        var antrag = _protokollladen = new CancellationTokenSource();
        try { await Task.Delay(Suchpause, antrag.Token); }
        catch (TaskCanceledException) { return; }
        await LadeProtokollAsync();
    }

    /// <summary>Die Seite holen, die neueste zuerst, ab <paramref name="vor"/>.</summary>
    private Task<Protokollseite> HoleProtokollAsync(int vor, CancellationToken ct) => _api.AdminprotokollAsync(
        GewaehlterProtokollbereich.Wert, GewaehlterProtokollzeitraum.Wert, GewaehlteProtokollperson?.UserId ?? 0,
        Protokollsuche.Trim(), vor, ct);

    /// <summary>Lädt die erste Seite neu, mit der Auswahl wie sie jetzt gilt.</summary>
    [RelayCommand]
    private async Task LadeProtokollAsync()
    {
        // Cancels a running "more" load too. Otherwise entries of the old filter could be appended
        // after the list was rebuilt.
        _protokollladen?.Cancel();
        var antrag = _protokollladen = new CancellationTokenSource();
        try
        {
            // Passing 0 as the starting point asks for the first and newest page.
            var seite = await HoleProtokollAsync(0, antrag.Token);
            Protokolleintraege.Clear();
            foreach (var eintrag in seite.Eintraege) Protokolleintraege.Add(eintrag);
            ProtokollMehrDa = seite.MehrDa;
            // Die Namen füllen die Wahl nur beim ersten Mal: sie neu zu bauen, wechselte mit jedem Ziehen an der Suche
            // sogar den gewählten Namen, falls ihn niemand mehr geschrieben hat.
            if (Protokollpersonen.Count == 0)
            {
                // The first entry stands for no filter. HoleProtokollAsync then sends 0 because
                // its UserId is unset.
                Protokollpersonen.Add(new Protokollperson { Name = "Alle Personen" });
                foreach (var person in seite.Personen) Protokollpersonen.Add(person);
                GewaehlteProtokollperson = Protokollpersonen[0];
            }
            // ProtokollLeer is computed, so the view only learns of the change through this manual
            // notification.
            OnPropertyChanged(nameof(ProtokollLeer));
        }
        catch (ApiException hinweis) { Fehler = hinweis.Message; }
        catch (TaskCanceledException) { }
    }

    /// <summary>Noch ein Stück: beim Ende der Liste das nächste Stück ab der letzten geladenen Nummer.</summary>
    [RelayCommand]
    private async Task LadeMehrProtokollAsync()
    {
        // With no entries there is no last Id to continue from. The first page must come from
        // LadeProtokollAsync.
        if (Protokolleintraege.Count == 0) return;
        // Sharing the token source with the full reload means a reload started meanwhile cancels
        // this append, and this append cancels a pending one.
        _protokollladen?.Cancel();
        var antrag = _protokollladen = new CancellationTokenSource();
        try
        {
            // The Id of the last loaded entry is the cursor. The service returns entries older
            // than it, so pages follow on without gaps or repeats.
            var seite = await HoleProtokollAsync(Protokolleintraege[^1].Id, antrag.Token);
            foreach (var eintrag in seite.Eintraege) Protokolleintraege.Add(eintrag);
            ProtokollMehrDa = seite.MehrDa;
        }
        catch (ApiException hinweis) { Fehler = hinweis.Message; }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Springt dorthin, wohin der Eintrag verweist, in den passenden Bereich.
    /// </summary>
    [RelayCommand]
    private async Task OeffneProtokollzielAsync(Protokolleintrag? eintrag)
    {
        if (eintrag == null) return;
        switch (eintrag.Ziel)
        {
            case Protokollziel.Person:
                Bereich = Adminbereich.Steckbriefe;
                await HoleSteckbriefAsync(eintrag.Zielnummer);
                break;
            case Protokollziel.Fahrt:
                Fahrtenfilter = Fahrtenfilter.Alle;
                // Invariant culture keeps the number as plain digits, without group separators, so
                // the search matches the trip Id.
                FahrtenSuchtext = eintrag.Zielnummer.ToString(System.Globalization.CultureInfo.InvariantCulture);
                Bereich = Adminbereich.Fahrten;
                await LadeFahrtenAsync();
                // The trip only opens if it is among the loaded results. Otherwise the filtered
                // list stays visible.
                if (FahrtenListe.FirstOrDefault(fahrt => fahrt.Id == eintrag.Zielnummer) is { } fahrt) OeffneFahrt(fahrt);
                break;
            case Protokollziel.Spedition:
                Bereich = Adminbereich.Firmen;
                // Only the Id is filled in. OeffneSpeditionAsync has to load the rest itself.
                await OeffneSpeditionAsync(new Speditionsadminzeile { Id = eintrag.Zielnummer });
                break;
        }
    }

    /// <summary>Lädt die Übersicht: wer gerade auf einer neueren Version sitzt, und wer noch hinterher hängt.</summary>
    [RelayCommand]
    private async Task LadeUpdatesAsync()
    {
        try { Updatelage = await _api.UpdateuebersichtAsync(); }
        catch (ApiException hinweis) { Fehler = hinweis.Message; }
    }

    /// <summary>Zeigt einen Nutzer aus der Updateübersicht in den Steckbriefen.</summary>
    [RelayCommand]
    private async Task OeffneUpdatenutzerAsync(Updatenutzer? nutzer)
    {
        if (nutzer == null) return;
        Bereich = Adminbereich.Steckbriefe;
        await HoleSteckbriefAsync(nutzer.UserId);
    }

    // ---- Wartung und Sperren ----

    /// <summary>Was den Bereich Wartung trägt: die Merkstelle und alle Felder, die der Plan, der Stopp und die Sperren brauchen.</summary>
    public Betriebslage Betriebslage { get; }

    /// <summary>Ob die Rolle Wartungen planen, starten und beenden darf.</summary>
    public bool DarfWartung => Betriebsregeln.DarfWarten(Rolle);

    /// <summary>Holt Wartungsstand, Sperren und Filter wie der Dienst sie gerade hat.</summary>
    private async Task LadeBetriebAsync()
    {
        try
        {
            var stand = await _api.WartungsstandAsync();
            // The three calls run one after another. If any one fails, Fuelle is skipped and the
            // previous state stays.
            var sperren = await _api.SteamsperrenAsync();
            var filter = await _api.FilterwoerterAsync();
            Betriebslage.Fuelle(stand, sperren, filter);
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Trägt die Wartung für den geschriebenen Zeitpunkt ein, aus Datum und Uhrzeit zur festen Rechnung.</summary>
    [RelayCommand]
    private async Task PlaneWartungAsync()
    {
        if (!DarfWartung) return;
        Fehler = "";
        Meldung = "";
        if (!VersucheZeitpunkt(Betriebslage.PlanDatum, Betriebslage.PlanUhrzeit, out var ortszeit))
        {
            Fehler = "Beginn bitte als Datum und Uhrzeit eingeben, zum Beispiel 21.11.2026 und 03:00.";
            return;
        }
        // The date entered counts as the admin's local time and is sent as UTC. 21.11.2026 03:00
        // in Central European winter time becomes 02:00 UTC.
        var beginn = DateTime.SpecifyKind(ortszeit, DateTimeKind.Local).ToUniversalTime();
        var dauer = Betriebslage.PlanDauer.Minuten;
        var vorwarnung = Betriebslage.PlanVorwarnung.Minuten;
        // DateTime.UtcNow is passed in, so the past-time check compares in UTC like beginn.
        if (Betriebsregeln.Planfehler(beginn, dauer, vorwarnung, Betriebslage.PlanText, DateTime.UtcNow) is { } grund)
        {
            Fehler = grund;
            return;
        }
        try
        {
            var wunsch = new Wartungsplanwunsch(beginn, dauer, vorwarnung, Betriebslage.PlanText.Trim());
            var stand = await _api.WartungPlanenAsync(wunsch);
            Betriebslage.Stand = stand;
            Meldung = $"Geplant. Die Fahrer werden {vorwarnung} Minuten vorher gewarnt.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Stoppt sofort, mit dem Grund aus dem Plan-Feld als Banner unten.</summary>
    [RelayCommand]
    private Task StarteWartungSofortAsync() => SetzeWartungAsync(true);

    /// <summary>Beendet die laufende Wartung.</summary>
    [RelayCommand]
    private Task BeendeWartungAsync() => SetzeWartungAsync(false);

    private async Task SetzeWartungAsync(bool an)
    {
        if (!DarfWartung) return;
        Fehler = "";
        Meldung = "";
        // Ein Grund unter drei Zeichen ist keiner: das Banner leerstehend wäre der genaue Zustand, der verhindert wird.
        if (an && !Betriebsregeln.GrundTaugt(Betriebslage.PlanText))
        {
            Fehler = "Bitte einen Text für die Fahrer mit mindestens 3 Zeichen eingeben.";
            return;
        }
        try
        {
            var wunsch = new Wartungswunsch(an, an ? Betriebslage.PlanText.Trim() : "");
            var stand = await _api.WartungSetzenAsync(wunsch);
            Betriebslage.Stand = stand;
            Meldung = an ? "Wartung läuft." : "Wartung beendet.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Sagt die geplante Wartung ab, ohne sie auszuführen.</summary>
    [RelayCommand]
    private async Task SageWartungAbAsync()
    {
        if (!DarfWartung) return;
        Fehler = "";
        Meldung = "";
        try
        {
            var stand = await _api.WartungAbsagenAsync();
            Betriebslage.Stand = stand;
            Meldung = "Abgesagt.";
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    /// <summary>Legt fest, ob die Eingabe eine Steam-ID oder ein Filterwort ist.</summary>
    [RelayCommand]
    private void WaehleSperrart(string? art) => Betriebslage.NeuArt = art == "wort" ? "wort" : "steam";

    /// <summary>Zeigt in der Liste nur Steam-Sperren, nur Wörter oder alle.</summary>
    [RelayCommand]
    private void FiltereSperren(string? art) => Betriebslage.Filter = art is "Steam" or "Wort" ? art : "alle";

    /// <summary>Sperrt, je nach Art, eine Steam-ID oder trägt ein Wort in den Filter ein.</summary>
    [RelayCommand]
    private Task SperreAsync() => Betriebslage.IstNeuWort ? FuegeFilterwortHinzuAsync() : SperreSteamAsync();

    private async Task SperreSteamAsync()
    {
        Fehler = "";
        Meldung = "";
        if (Betriebsregeln.SteamIdAus(Betriebslage.Neu) is not { } steamId)
        {
            Fehler = "Das ist keine Steam-ID. Sie hat 17 Ziffern und beginnt mit 7656119.";
            return;
        }
        if (!Betriebsregeln.GrundTaugt(Betriebslage.NeuGrund))
        {
            Fehler = "Bitte einen Grund mit mindestens 3 Zeichen angeben.";
            return;
        }
        // Duplicates are checked against the locally loaded list. A block added elsewhere since
        // the last load is only caught by the service.
        if (Betriebslage.Alle.Any(zeile => zeile.IstSteam && zeile.Was == steamId))
        {
            Fehler = "Dieses Steam-Konto ist schon gesperrt.";
            return;
        }
        try
        {
            // The preview asks the service for the Steam name and any matching account before
            // anything is blocked, so the confirm dialog can name who is hit.
            var vorschau = await _api.SteamvorschauAsync(steamId);
            var name = vorschau.SteamName.Length > 0
                ? "Steam meldet für diese ID den Namen " + vorschau.SteamName + "."
                : "Steam liefert für diese ID keinen Namen. Prüf die ID lieber noch einmal.";
            var konto = vorschau.KontoName.Length > 0
                ? " Bei uns gehört sie zum Konto " + vorschau.KontoName + ". Es wird abgemeldet und kommt nicht mehr rein."
                : " Hat es ein Konto bei uns, wird es abgemeldet und kommt nicht mehr rein.";
            // Declining the dialog returns without a change and keeps the input fields filled.
            if (!await _oberflaeche.FrageAsync("Steam-Konto sperren?", name + konto + " Ein neues Konto mit diesem Steam geht auch nicht.\n\n" + steamId)) return;
            await _api.SteamSperrenAsync(new Steamsperrwunsch(steamId, Betriebslage.NeuGrund.Trim()));
            Betriebslage.Neu = "";
            Betriebslage.NeuGrund = "";
            Meldung = "Steam-Konto gesperrt.";
            // Reloads so the new block appears with what the service stored.
            await LadeBetriebAsync();
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }

    private async Task FuegeFilterwortHinzuAsync()
    {
        Fehler = "";
        Meldung = "";
        // Stored trimmed and in lower case, so "Abc " and "abc" count as the same word in the
        // duplicate check.
        var wort = Betriebslage.Neu.Trim().ToLowerInvariant();
        if (!Betriebsregeln.WortTaugt(wort))
        {
            Fehler = "Ein Wort braucht 3 bis 64 Zeichen, sonst trifft es zu viele Namen.";
            return;
        }
        if (Betriebslage.Woerter.Contains(wort))
        {
            Fehler = "Das Wort steht schon im Filter.";
            return;
        }
        try
        {
            var ergebnis = await _api.FilterwortDazuAsync(new Filterwunsch(wort));
            Betriebslage.Neu = "";
            // Betroffen counts existing names the word would now reject. It is only mentioned when
            // there are any.
            Meldung = ergebnis.Betroffen > 0
                ? $"\"{wort}\" ist im Filter. {ergebnis.Betroffen} bestehende Namen würden jetzt abgelehnt."
                : $"\"{wort}\" ist im Filter.";
            await LadeBetriebAsync();
        }
        catch (ApiException hinweis)
        {
            Fehler = hinweis.Message;
        }
    }
}
