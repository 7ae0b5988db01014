using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Services;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// Hebt eine Sperre auf, Steam-Konto oder Wort, je nachdem was die Zeile trägt.
    /// Die Übersicht wird danach neu geladen, sonst stünde die Sperre weiter da,
    /// obwohl sie weg ist.
    /// </summary>
    [RelayCommand]
    private async Task HebeSperreAufAsync(Sperrzeile? zeile)
    {
        if (zeile is null) return;

        Fehler = "";
        Meldung = "";
        try
        {
            // A row carries either a Steam account or a word; with neither, only the overview is
            // reloaded.
            if (zeile.Steam is { } steam)
            {
                await _api.SteamsperreAufhebenAsync(steam.SteamId);
                Meldung = "Sperre aufgehoben.";
            }
            else if (zeile.Wort is { } wort)
            {
                await _api.FilterwortWegAsync(new Filterwunsch(wort.Wort));
                Meldung = $"\"{wort.Wort}\" ist raus.";
            }
            // Reload only after success; on an error the old overview stays as it was.
            await LadeBetriebAsync();
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    // ---- Fahrten ---------------------------------------------------------------
    //
    // Der Admin sucht und filtert links, die gewählte Fahrt sieht er rechts als
    // ganze Akte: Strecke, Zahlen, was unterwegs passiert ist und was schon
    // geändert wurde. Alles, was er verändert, landet im Protokoll.

    /// <summary>Die Auffällig-Fälle, geteilt mit dem großen Fenster der Auffällig-Seite.</summary>
    public Auffaelligbrett Auffaellige { get; } = new();

    /// <summary>Die Botverdachtsfälle, geteilt mit dem großen Fenster.</summary>
    public Botteil Bot { get; }

    /// <summary>Welche Prüfansicht die linke Aufgaben-Karte gerade zeigt.</summary>
    // True solange Fahrten gezeigt werden.
    public bool ZeigeFahrtansicht => !BotAnsicht || !Bot.Sichtbar;

    /// <summary>True, wenn gerade der Botverdacht gezeigt wird.</summary>
    public bool ZeigeBotansicht => BotAnsicht && Bot.Sichtbar;

    /// <summary>
    /// Die Auswahl zeigt das Chip-Band zum Umschalten. Nur wenn es Bot-Fälle gibt,
    /// sonst stünde da nur eine Schaltfläche zu einem Brett, das niemanden interessiert.
    /// </summary>
    public bool ZeigeAnsichtwahl => Bot.Sichtbar;

    /// <summary>Die Titel mit Zahl für die Auswahl.</summary>
    // Der Bot-Titel trägt die Zahl der offenen Verdachtsfälle, der Fahrten-Titel die der Auffälligen.
    public IReadOnlyList<Auffaelligansichtchip> Auffaelligansichten =>
    [
        new(false, $"Fahrten ({Auffaellige.Offen})", ZeigeFahrtansicht),
        new(true, $"Bot-Verdacht ({Bot.Offen})", ZeigeBotansicht),
    ];

    /// <summary>Schaltet auf die gewählte Ansicht um.</summary>
    [RelayCommand]
    private void WaehleAuffaelligansicht(Auffaelligansichtchip? chip)
    {
        // A null chip leaves the view unchanged.
        if (chip is not null) BotAnsicht = chip.Bot;
    }

    // ---- Botverdacht -----------------------------------------------------------
    //
    // Verwarnen und sperren läuft über dieselben Wege wie in der Fahrtansicht,
    // also ist ein Bot sperrbar wie jeder Fahrer.

    /// <summary>Eingriff auf das Konto aus der Prüfkarte.</summary>
    [RelayCommand]
    private void VerwarneBot()
    {
        if (Bot.Konto is not { } konto) return;
        Fehler = "";
        Meldung = "";
        Eingriffziel = new Eingriffziel(konto.UserId, konto.Name, null);
        Verwarntext = Verwarnungsregeln.Vorlagen[0].Text;
        BenutzerDialog = Benutzerdialog.Verwarnen;
    }

    /// <summary>Sperrt das Botkonto, nicht die Fahrt.</summary>
    [RelayCommand]
    private void SperreBot()
    {
        if (Bot.Konto is not { } konto) return;
        Fehler = "";
        Meldung = "";
        Eingriffziel = new Eingriffziel(konto.UserId, konto.Name, null);
        // A confirmed bot gets a different prefilled reason from a mere suspicion.
        Sperrgrundtext = konto.Stand == Botstand.Bestaetigt ? "Bot bestätigt" : "Bot-Verdacht";
        Sperrdauer = Sperrdauern.Vorgabe;
        BenutzerDialog = Benutzerdialog.Sperren;
    }

    /// <summary>Öffnet den Steckbrief des Botkontos im Fahrer-Bereich.</summary>
    [RelayCommand]
    private async Task OeffneBotAkteAsync()
    {
        if (Bot.Konto is not { } konto) return;
        Bereich = Adminbereich.Fahrer;
        await HoleSteckbriefAsync(konto.UserId);
    }

    /// <summary>Aufs Botkonto springen, von einer Fahrtkarte mit Bot-Spur aus.</summary>
    [RelayCommand]
    private async Task OeffneBotdetailAsync(Pruefkarte? karte)
    {
        // Only cards with a bot trace lead to a bot account; any other click does nothing.
        if (karte is null || !karte.IstBot) return;
        BotAnsicht = true;
        Bereich = Adminbereich.Botverdacht;
        await Bot.OeffneKontoAsync(karte.UserId);
    }

    /// <summary>Springt vom Tüv-Fall ins Botdetail des Fahrers.</summary>
    [RelayCommand]
    private async Task OeffneAuffaelligenBotAsync(Auffaelligkarte? fall)
    {
        if (fall is null) return;
        BotAnsicht = true;
        await Bot.OeffneKontoAsync(fall.UserId);
    }

    /// <summary>
    /// Lädt die Auffällig-Fälle und danach die Botverdachtsfälle neu.
    /// </summary>
    private async Task LadeAuffaelligAsync()
    {
        try
        {
            // Das Hier merkt sich jeder Fall für sich, wer ihn gerade prüft. Ohne die Kennung
            // steht der Satz "du prüfst ihn gerade" nirgends.
            Auffaellige.Ich = _sitzung.User?.Id ?? 0;
            var zeilen = await _api.AdminAuffaelligFaelleAsync();
            Auffaellige.Verteile(zeilen);
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
        // Runs even if the flagged cases failed to load, so the bot board still gets refreshed;
        // any error stays in Fehler.
        await Bot.LadeAsync();
        // Reopen the open account with fresh data so the check card does not keep showing the
        // state from before the action.
        if (Bot.Konto is { } verdacht) await Bot.OeffneKontoAsync(verdacht.UserId);
    }

    /// <summary>Filterchip setzen.</summary>
    [RelayCommand]
    private void WaehleAuffaelligfilter(Auffaelligfilterchip? chip)
    {
        if (chip is not null) Auffaellige.Filter = chip.Filter;
    }

    /// <summary>Als in Ordnung geprüft, der Fall verschwindet.</summary>
    [RelayCommand]
    private async Task MarkiereHarmlosAsync(Auffaelligkarte? fall)
    {
        if (fall is null) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminAuffaelligGeprueftAsync(fall.Id);
            Meldung = "Als in Ordnung geprüft. Taucht hier nicht mehr auf.";
            await LadeAuffaelligAsync();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Wählt alle Fälle, die gerade zu sehen sind.</summary>
    [RelayCommand]
    private void WaehleAlleAuffaelligen() => Auffaellige.WaehleAlleSichtbaren();

    /// <summary>Hebt die ganze Auswahl auf.</summary>
    [RelayCommand]
    private void LoeseAuffaelligeAuswahl() => Auffaellige.LoeseAuswahl();

    /// <summary>
    /// Stempelt alle gewählten Fälle auf Harmlos, einzeln über die bestehende Leitung, 
    /// genau wie der Einzel-Button. Erst nach dem letzten muss das Brett nachgefragt werden,
    /// sonst sind die letzten Haken noch nicht gesetzt.
    /// </summary>
    [RelayCommand]
    private async Task MarkiereAuswahlHarmlosAsync()
    {
        // Assumed to be a snapshot; the reload only happens after the loop, so the selection does
        // not change while it is being walked.
        var gewaehlt = Auffaellige.Auswahl;
        if (gewaehlt.Count == 0) return;
        Fehler = "";
        Meldung = "";
        try
        {
            // One call per case, in order; an ApiException stops the loop, so later cases stay
            // open and the message counts none of them.
            foreach (var fall in gewaehlt) await _api.AdminAuffaelligGeprueftAsync(fall.Id);
            Meldung = gewaehlt.Count == 1
                ? "Ein Fall als in Ordnung geprüft."
                : $"{gewaehlt.Count} Fälle als in Ordnung geprüft.";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        // Reloads even after a failure, because the cases marked before the error are already
        // checked on the server and must disappear from the board.
        await LadeAuffaelligAsync();
    }

    /// <summary>Nimmt einen Fall an, beim zweiten Klick wird er wieder freigegeben.</summary>
    [RelayCommand]
    private async Task UebernehmeAuffaelligAsync(Auffaelligkarte? fall)
    {
        if (fall is null) return;
        // The same button toggles: a case taken by oneself is given back, otherwise it is taken
        // over.
        await FuehreAuffaelligAusAsync(() => fall.IstMeiner
            ? _api.AdminAuffaelligAbgebenAsync(fall.Id)
            : _api.AdminAuffaelligUebernehmenAsync(fall.Id));
    }

    /// <summary>Sendet die Notiz zum Fall.</summary>
    [RelayCommand]
    private async Task SpeichereAuffaelligNotizAsync(Auffaelligkarte? fall)
    {
        if (fall is null) return;
        if (!Auffaelligkeitsregeln.NotizTaugt(fall.Notizentwurf))
        {
            Fehler = $"Die Notiz darf höchstens {Auffaelligkeitsregeln.NotizHoechstens} Zeichen haben.";
            return;
        }
        // Checked untrimmed, sent trimmed; a draft with leading spaces may be rejected even though
        // the trimmed text would fit.
        await FuehreAuffaelligAusAsync(() => _api.AdminAuffaelligNotizAsync(fall.Id, fall.Notizentwurf.Trim()));
    }

    /// <summary>Führt eine Aktion aus und lädt die Fälle neu.</summary>
    private async Task FuehreAuffaelligAusAsync(Func<Task> aufruf)
    {
        Fehler = "";
        Meldung = "";
        try
        {
            await aufruf();
            await LadeAuffaelligAsync();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Zieht die Fahrt wieder aus dem Papierkorb raus, als offenen Fall zurück.</summary>
    [RelayCommand]
    private async Task OeffneAuffaelligWiederAsync(Auffaelligkarte? fall)
    {
        if (fall is null) return;
        Fehler = "";
        Meldung = "";
        try
        {
            // A trashed case is restored as a trip, any other one is only reopened; the message
            // text follows the same distinction.
            if (fall.IstPapierkorb) await _api.AdminFahrtZurueckholenAsync(fall.Id);
            else await _api.AdminAuffaelligOffenAsync(fall.Id);
            Meldung = fall.IstPapierkorb
                ? $"Fahrt {fall.Id} ist aus dem Papierkorb zurück und wieder offen."
                : $"Fahrt {fall.Id} ist wieder offen.";
            await LadeAuffaelligAsync();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>True, wenn gerade ein Fall zum Entfernen bestätigt wird.</summary>
    public bool ZeigeAuffaelligPapierkorb => AuffaelligPapierkorbFall is not null;

    /// <summary>Satz im Bestätigungskasten, welche Fahrt und welcher Fahrer es trifft.</summary>
    public string AuffaelligPapierkorbSatz =>
        AuffaelligPapierkorbFall is { } f
            ? $"{f.Strecke} von {f.Fahrer}. Die Fahrt zählt dann nirgends, der Erlös wird der Spedition wieder abgezogen. Unter Erledigt lässt sie sich zurückholen."
            : "";

    /// <summary>Bittet um Bestätigung, der Grund wird dafür mitgegeben.</summary>
    [RelayCommand]
    private void SortiereAuffaelligAus(Auffaelligkarte? fall)
    {
        // Only the role check and the dialog happen here; the actual deletion needs a confirmation
        // in FuehreAuffaelligPapierkorbAusAsync.
        if (fall is null || !DarfFahrtenAendern) return;
        // Prefilled with the case reason, so the dialog starts with a reason that GrundTaugt can
        // accept.
        AuffaelligPapierkorbgrund = fall.Papierkorbgrund;
        AuffaelligPapierkorbFall = fall;
    }

    /// <summary>Bricht den Kasten ab.</summary>
    [RelayCommand]
    private void VerwirfAuffaelligPapierkorb() => AuffaelligPapierkorbFall = null;

    /// <summary>Die Bestätigung, das Ergebnis rechnet sich erst der Server aus.</summary>
    [RelayCommand]
    private async Task FuehreAuffaelligPapierkorbAusAsync()
    {
        // Role checked again, because the confirmation can still run after the role has changed.
        if (AuffaelligPapierkorbFall is not { } fall || !DarfFahrtenAendern) return;
        Fehler = "";
        Meldung = "";
        if (!Fahrtenregeln.GrundTaugt(AuffaelligPapierkorbgrund))
        {
            Fehler = "Bitte einen Grund angeben.";
            return;
        }
        try
        {
            await _api.AdminFahrtLoeschenAsync(fall.Id,
                new Fahrtloeschung(AuffaelligPapierkorbgrund.Trim()));
            // Close the box only on success; after an error it stays open so the reason can be
            // corrected and resent.
            AuffaelligPapierkorbFall = null;
            Meldung = "Fahrt liegt im Papierkorb, der Erlös ist der Spedition abgezogen.";
            await LadeAuffaelligAsync();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Verwarnung für den Fahrer des Falls.</summary>
    [RelayCommand]
    private void VerwarneAuffaellig(Auffaelligkarte? fall)
    {
        if (fall is null) return;
        Fehler = "";
        Meldung = "";
        // The trip Id is stored only when the action starts from a case; from the bot card it is
        // null because no trip is involved.
        Eingriffziel = new Eingriffziel(fall.UserId, fall.Fahrer, fall.Id);
        Verwarntext = Verwarnungsregeln.Vorlagen[0].Text;
        BenutzerDialog = Benutzerdialog.Verwarnen;
    }

    /// <summary>Sperre für den Fahrer des Falls, mit der Begründung schon vorausgefüllt.</summary>
    [RelayCommand]
    private void SperreAuffaellig(Auffaelligkarte? fall)
    {
        if (fall is null) return;
        Fehler = "";
        Meldung = "";
        Eingriffziel = new Eingriffziel(fall.UserId, fall.Fahrer, fall.Id);
        Sperrgrundtext = fall.Papierkorbgrund;
        Sperrdauer = Sperrdauern.Vorgabe;
        BenutzerDialog = Benutzerdialog.Sperren;
    }

    /// <summary>Springt vom Tüv-Fall zur Fahrt im Fahrten-Bereich, mit offener Akte.</summary>
    [RelayCommand]
    private async Task OeffneAuffaelligeFahrtAsync(Auffaelligkarte? zeile)
    {
        if (zeile is null) return;
        // Filter set to Alle so the trip is found regardless of its state.
        Fahrtenfilter = Fahrtenfilter.Alle;
        // Invariant culture, so the search is for the pure number without culture-specific digit
        // grouping.
        FahrtenSuchtext = zeile.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        Bereich = Adminbereich.Fahrten;
        await LadeFahrtenAsync();
        // Opened only if the search actually returns the trip; otherwise the list stays as loaded.
        if (FahrtenListe.FirstOrDefault(fahrt => fahrt.Id == zeile.Id) is { } fahrt) OeffneFahrt(fahrt);
    }

    /// <summary>Springt vom Tüv-Fall in den Fahrer-Bereich, mit dem Steckbrief des Fahrers.</summary>
    [RelayCommand]
    private async Task OeffneAuffaelligenFahrerAsync(Auffaelligkarte? zeile)
    {
        if (zeile is null) return;
        Bereich = Adminbereich.Fahrer;
        await HoleSteckbriefAsync(zeile.UserId);
    }

    // Ein anderer Filter heißt eine andere Liste.
    [RelayCommand]
    private void WaehleFahrtenfilter(Fahrtenfilter filter) => Fahrtenfilter = filter;

    /// <summary>true, wenn eine Fahrt in der Akte offen ist.</summary>
    public bool HatGewaehlteFahrt => GewaehlteFahrt is not null;
    /// <summary>true, wenn die Akte keine Fahrt zeigt.</summary>
    public bool KeineFahrtGewaehlt => GewaehlteFahrt is null;
    /// <summary>true, wenn unter der Akte etwas zu tun ist.</summary>
    public bool ZeigeFahrtEingriffe => DarfFahrtenAendern && GewaehlteFahrt is not null;

    /// <summary>Der Erklärsatz, je nachdem ob der Admin ändern darf.</summary>
    public string Fahrtenerklaerung => DarfFahrtenAendern
        ? "Links suchst und filterst du Fahrten, rechts siehst du die gewählte als Akte: "
          + "Strecke, Zahlen, was unterwegs passiert ist und was schon geändert wurde. "
          + "Eingriffe stehen unten, jeder mit einem Satz, was er bewirkt."
        : "Links suchst und filterst du Fahrten, rechts siehst du die gewählte als Akte: "
          + "Strecke, Zahlen, was unterwegs passiert ist und was schon geändert wurde.";

    /// <summary>Ob die Rolle Fahrten richtigstellen und löschen darf.</summary>
    public bool DarfFahrtenAendern => Fahrtenregeln.DarfAendern(Rolle);

    /// <summary>Noch nicht abgerechnet, also noch veränderbar.</summary>
    public bool FahrtZustandFrei => DarfFahrtenAendern && GewaehlteFahrt is { Abgerechnet: false };

    /// <summary>Das Mitziehen des Lkw gibt es nur für eine laufende Fahrt im Fuhrpark.</summary>
    public bool ZeigeLkwMitziehen
        => GewaehlteFahrt is { LkwImFuhrpark: true, Status: 1 };

    /// <summary>Was unter der Akte gerade aufgeklappt ist, Keiner wenn nichts.</summary>
    public bool ZeigeFahrtdialog => Fahrtdialog != Fahrtdialog.Keiner;
    /// <summary>Richtigstellen ist offen.</summary>
    public bool ZeigeFahrtRichtigstellen => Fahrtdialog == Fahrtdialog.Richtigstellen;
    /// <summary>Abbrechen ist offen.</summary>
    public bool ZeigeFahrtAbbruchdialog => Fahrtdialog == Fahrtdialog.Abbrechen;
    /// <summary>In den Papierkorb ist offen.</summary>
    public bool ZeigeFahrtPapierdialog => Fahrtdialog == Fahrtdialog.Papierkorb;

    /// <summary>Lädt die Liste neu, zusammen mit den Zahlen für die Filterchips.</summary>
    [RelayCommand]
    private async Task LadeFahrtenAsync()
    {
        Fehler = "";
        var suche = FahrtenSuchtext.Trim();
        var filter = Fahrtenfilter;
        try
        {
            Adminfahrt[] zeilen = await _api.AdminFahrtenAsync(suche, filter);
            // The list and the counts are fetched in sequence; if the admin changed filter or
            // search text in between, both results are dropped so an older query cannot overwrite
            // the newer list.
            Fahrtenzahlen zahlen = await _api.AdminFahrtenzahlenAsync(suche);
            // Hat der Admin in der Zwischenzeit anders gefiltert oder neu gesucht,
            // soll das hier nicht mehr nachträglich einschwingen.
            if (filter != Fahrtenfilter || suche != FahrtenSuchtext.Trim()) return;

            _fahrtenzahlen = zahlen;
            // Remember the trip by Id, because the list is rebuilt from new objects; if it is gone
            // after the reload, the first row is selected, or null on an empty list.
            var gewaehlt = GewaehlteFahrt?.Id ?? 0;
            FahrtenListe.Clear();
            foreach (Adminfahrt fahrt in zeilen) FahrtenListe.Add(fahrt);
            FahrtenLeer = FahrtenListe.Count == 0;
            FuelleFahrtenfilter();

            // Reset before selecting, so the file is reloaded even if the same trip stays selected
            // after the reload.
            _fahrtakteFuer = 0;
            GewaehlteFahrt = FahrtenListe.FirstOrDefault(fahrt => fahrt.Id == gewaehlt)
                             ?? FahrtenListe.FirstOrDefault();
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Baut die Reihe der Filterchips aus festem Platz und Anzahl, neu.</summary>
    private void FuelleFahrtenfilter()
    {
        Fahrtenfilterliste.Clear();
        foreach (var filter in Fahrtenregeln.Filterfolge)
            Fahrtenfilterliste.Add(new Fahrtenfilterchip(
                filter, $"{Fahrtenregeln.Filtername(filter)} {_fahrtenzahlen.Anzahl(filter)}",
                filter == Fahrtenfilter));
    }

    /// <summary>Das, was unter der Akte ausgeklappt ist, muss zur Fahrt passen.</summary>
    private async Task LadeFahrtakteAsync(int id)
    {
        _fahrtakteFuer = id;
        FahrtVerlaufListe.Clear();
        FahrtEreignisse.Clear();
        FahrtverlaufLeer = false;
        FahrtereignisseLeer = false;
        try
        {
            Fahrtereigniszeile[] ereignisse = await _api.AdminFahrtereignisseAsync(id);
            Fahrtverlaufzeile[] verlauf = await _api.AdminFahrtVerlaufAsync(id);
            // Ereignisse and Verlauf are loaded one after the other, and the selected trip may
            // change meanwhile; _fahrtakteFuer marks which trip this file belongs to, so a late
            // answer for another trip is discarded.
            if (_fahrtakteFuer != id) return;

            foreach (Fahrtereigniszeile zeile in ereignisse) FahrtEreignisse.Add(zeile);
            foreach (Fahrtverlaufzeile zeile in verlauf) FahrtVerlaufListe.Add(zeile);
            FahrtereignisseLeer = FahrtEreignisse.Count == 0;
            FahrtverlaufLeer = FahrtVerlaufListe.Count == 0;
        }
        catch (ApiException ex)
        {
            // Reset to 0 so the next selection of the same trip loads the file again instead of
            // counting it as already loaded.
            _fahrtakteFuer = 0;
            Fehler = ex.Message;
        }
    }

    /// <summary>Schiebt die Fahrt in die Akte.</summary>
    [RelayCommand]
    private void OeffneFahrt(Adminfahrt? fahrt)
    {
        if (fahrt is null) return;
        GewaehlteFahrt = fahrt;
    }

    /// <summary>Klappt die Richtigstellung unter der Akte auf, mit allem vorbelegt.</summary>
    [RelayCommand]
    private void FrageFahrtRichtigstellen()
    {
        // Prefill uses the current culture, the same one LiesFahrtzahl reads with, so unchanged
        // values parse back. "0.##" allows at most two decimal places, e.g. 12.345 km becomes
        // "12,35" in German.
        if (GewaehlteFahrt is not { KannRichtigstellen: true } fahrt || !DarfFahrtenAendern) return;
        var kultur = System.Globalization.CultureInfo.CurrentCulture;
        FahrtFormZustand = fahrt.Status;
        FahrtFormStrecke = fahrt.StreckeKm.ToString("0.##", kultur);
        FahrtFormFracht = fahrt.Fracht;
        FahrtFormVon = fahrt.VonStadt;
        FahrtFormNach = fahrt.NachStadt;
        FahrtFormGewicht = fahrt.GewichtKg.ToString("0.##", kultur);
        FahrtFormFrachtSchaden = fahrt.FrachtSchadenProzent.ToString("0.##", kultur);
        FahrtFormAnhaengerSchaden = fahrt.AnhaengerSchadenProzent.ToString("0.##", kultur);
        // Set to true every time; FahrtSpeichernAsync sends it only when ZeigeLkwMitziehen also
        // applies.
        FahrtFormLkwMitziehen = true;
        FahrtFormGrund = "";
        Fehler = "";
        Meldung = "";
        Fahrtdialog = Fahrtdialog.Richtigstellen;
    }

    [RelayCommand]
    private void FrageFahrtAbbruch()
    {
        if (GewaehlteFahrt is not { KannAbbrechen: true } || !DarfFahrtenAendern) return;
        FahrtFormGrund = "";
        Fehler = "";
        Meldung = "";
        Fahrtdialog = Fahrtdialog.Abbrechen;
    }

    [RelayCommand]
    private void FrageFahrtPapierkorb()
    {
        if (GewaehlteFahrt is not { KannInPapierkorb: true } || !DarfFahrtenAendern) return;
        FahrtFormGrund = "";
        Fehler = "";
        Meldung = "";
        Fahrtdialog = Fahrtdialog.Papierkorb;
    }

    [RelayCommand]
    private void VerwirfFahrtdialog() => Fahrtdialog = Fahrtdialog.Keiner;

    private bool FahrtgrundFehlt()
    {
        if (Fahrtenregeln.GrundTaugt(FahrtFormGrund)) return false;
        Fehler = $"Bitte eine Begründung mit mindestens {Fahrtenregeln.GrundMindestens} Zeichen eingeben.";
        return true;
    }

    [RelayCommand]
    private async Task FahrtAbbrechenAsync()
    {
        var fahrt = GewaehlteFahrt;
        // FahrtgrundFehlt sets Fehler itself and is evaluated last, so no error appears when the
        // trip or role already blocks the action.
        if (fahrt is not { KannAbbrechen: true } || !DarfFahrtenAendern || FahrtgrundFehlt()) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminFahrtAbbrechenAsync(fahrt.Id,
                new Fahrtloeschung(FahrtFormGrund.Trim()));
            Fahrtdialog = Fahrtdialog.Keiner;
            // Reload first, then set the message, because LadeFahrtenAsync clears Fehler but not
            // Meldung.
            await LadeFahrtenAsync();
            Meldung = $"Fahrt {fahrt.Id} ist abgebrochen, der Fahrer hat eine Nachricht bekommen.";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    /// <summary>Liest eine Zahl im Format der aktuellen Kultur.</summary>
    private static bool LiesFahrtzahl(string text, out float wert)
        => float.TryParse(text.Trim(), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.CurrentCulture, out wert);

    [RelayCommand]
    private async Task FahrtSpeichernAsync()
    {
        var fahrt = GewaehlteFahrt;
        if (fahrt is not { KannRichtigstellen: true } || !DarfFahrtenAendern) return;
        // All four numbers must parse; one bad field rejects the whole change before any rule
        // check.
        if (!LiesFahrtzahl(FahrtFormStrecke, out var strecke)
            || !LiesFahrtzahl(FahrtFormGewicht, out var gewicht)
            || !LiesFahrtzahl(FahrtFormFrachtSchaden, out var schaden)
            || !LiesFahrtzahl(FahrtFormAnhaengerSchaden, out var anhaenger))
        {
            // The hint about the comma matches a German culture; parsing itself follows
            // CurrentCulture.
            Fehler = "Bitte bei Strecke, Gewicht und Schaden eine Zahl eingeben, mit Komma statt Punkt.";
            return;
        }
        var aenderung = new Fahrtaenderung(FahrtFormZustand, strecke,
            FahrtFormFracht.Trim(), FahrtFormVon.Trim(), FahrtFormNach.Trim(), gewicht,
            schaden, anhaenger,
            ZeigeLkwMitziehen && FahrtFormLkwMitziehen,
            FahrtFormGrund.Trim());
        // Local check before the call; a non-null result is the error text and stops the send.
        var fehler = Fahrtenregeln.Beanstandung(aenderung);
        if (fehler is not null) { Fehler = fehler; return; }
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminFahrtAendernAsync(fahrt.Id, aenderung);
            Fahrtdialog = Fahrtdialog.Keiner;
            await LadeFahrtenAsync();
            Meldung = $"Fahrt {fahrt.Id} ist geändert und im Protokoll vermerkt.";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    [RelayCommand]
    private async Task FahrtLoeschenAsync()
    {
        var fahrt = GewaehlteFahrt;
        if (fahrt is not { KannInPapierkorb: true } || !DarfFahrtenAendern || FahrtgrundFehlt()) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminFahrtLoeschenAsync(fahrt.Id,
                new Fahrtloeschung(FahrtFormGrund.Trim()));
            Fahrtdialog = Fahrtdialog.Keiner;
            await LadeFahrtenAsync();
            Meldung = $"Fahrt {fahrt.Id} liegt jetzt im Papierkorb.";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    [RelayCommand]
    private async Task FahrtZurueckholenAsync(Adminfahrt? fahrt)
    {
        // Only trips marked restorable, and only with the right role; others are ignored without a
        // message.
        if (fahrt is not { KannZurueckholen: true } || !DarfFahrtenAendern) return;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminFahrtZurueckholenAsync(fahrt.Id);
            await LadeFahrtenAsync();
            Meldung = $"Fahrt {fahrt.Id} ist wieder da.";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    // ---- Spediteursrolle -------------------------------------------------------

    /// <summary>Ob die Rolle Speditionen sperren darf.</summary>
    public bool DarfSpeditionenEingreifen
        => Speditionseingriffe.DarfSperren(Rolle);

    /// <summary>Ob die Rolle die Firma ändern darf.</summary>
    public bool DarfFirmaAendern => Speditionsverwaltung.DarfFirmaAendern(Rolle);

    /// <summary>Ob die Rolle die Stammdaten ändern darf.</summary>
    public bool DarfStammdatenAendern => Speditionseingriffe.DarfStammdaten(Rolle);

    /// <summary>Ob die Rolle in den Fuhrpark eingreifen darf.</summary>
    public bool DarfFuhrparkEingreifen => Speditionseingriffe.DarfFuhrpark(Rolle);

    /// <summary>Ob die Rolle Firmenrollen ändern darf.</summary>
    public bool DarfFirmenrolleAendern => Speditionseingriffe.DarfRolleAendern(Rolle);

    /// <summary>Ob die Rolle die Regeln der Spedition ändern darf.</summary>
    public bool DarfRegelnAendern => Speditionseingriffe.DarfRegeln(Rolle);

    /// <summary>Ob die Rolle Ausbauten korrigieren darf.</summary>
    public bool DarfAusbautenKorrigieren => Speditionseingriffe.DarfAusbauten(Rolle);

    /// <summary>Ob die Rolle Einnahmen und Ausgaben buchen darf.</summary>
    public bool DarfKasseBuchen => Speditionseingriffe.DarfKasse(Rolle);

    /// <summary>Ob die Rolle Mitglieder entfernen darf.</summary>
    public bool DarfMitgliedEntfernen
        => Speditionseingriffe.DarfMitgliedEntfernen(Rolle);

    /// <summary>Ob die Rolle den Inhaber wechseln darf.</summary>
    public bool DarfInhaberWechseln => Speditionseingriffe.DarfInhaberWechseln(Rolle);

    /// <summary>Ob die Rolle eine Spedition auflösen darf.</summary>
    public bool DarfSpeditionAufloesen => Speditionseingriffe.DarfAufloesen(Rolle);

    /// <summary>Die Speditionen für die Übersicht.</summary>
    public ObservableCollection<Speditionskarte> Speditionskarten { get; } = [];

    /// <summary>Schaltet die Spediteursfilter.</summary>
    [RelayCommand]
    private void WaehleSpeditionsfilter(string? filter) => Speditionsfilter = filter ?? "alle";
}
