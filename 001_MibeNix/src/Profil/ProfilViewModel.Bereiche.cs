/*
 * Profile page view model: it switches among page parts, areas and settings sub-pages through
 * enum-backed flags and works with the driver rating, the postbox and support tickets through the
 * API client. The constructor stores the services, builds the licence and private-truck areas on
 * one shared Dashboardquelle, starts every initial load without awaiting it and subscribes to
 * session and overlay events, which Verlasse removes again. Postbox data goes from
 * LadePostfachAsync into Postfachliste, and ZeichnePostfach then filters it by folder and search
 * into Postfachansicht and rebuilds Ordnerliste. Ticket commands send, attach or close and then
 * fetch the ticket again, and they check its id so that a reply for a ticket the user has left is
 * not shown.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using System.Globalization;
using System.Net.Http;
using MibeNix.ViewModels;
using MibeNix.Fahrt;
using MibeNix.Services;
using System.Text.RegularExpressions;

namespace MibeNix.Profil;

public sealed partial class ProfilViewModel : ObservableObject, ISeitenabschied, IProfilseite
{
    public void ZeigePostfach() => Bereich = Profilbereich.Postfach;

    /// <summary>
    /// Removes the two outside subscriptions made in the constructor, so that session or overlay
    /// changes stop reaching this page after it is left.
    /// </summary>
    public void Verlasse()
    {
        _sitzung.Changed -= Uebernimm;
        _fahrtdienst.OverlaystandGeaendert -= AufOverlaystand;
    }

    public Fuehrerscheinbereich Fuehrerschein { get; }
    public Privatlkwbereich Privatlkw { get; }
    public Fahrersteuerbereich Steuer { get; }
    public Academybereich Academy { get; }

    public bool AuthcodeVerdeckt => !AuthcodeOffen;

    public string Authcodehinweis =>
        Authcodefehler.Length > 0 ? Authcodefehler
        : AuthcodeOffen ? Authcoderegeln.Offenhinweis
        : Authcoderegeln.Verdeckthinweis;

    /// <summary>
    /// Concurrent runs are allowed, so two clicks during the fetch can both reach the timer; the
    /// counter below lets only the newest one hide the code.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task DeckeAuthcodeAufAsync()
    {
        // A reveal while the code is already shown does nothing, so it neither starts a second
        // timer nor copies the code again.
        if (AuthcodeOffen) return;
        // Each call takes a new number; after its wait a call hides the code only if no later call
        // has taken a number since.
        var meine = ++_aufdeckung;

        try
        {
            var code = await _api.AuthcodeAsync();
            Authcode = code.Code;
            Authcodefehler = "";
        }
        catch (ApiException e)
        {
            Authcodefehler = e.Message;
            return;
        }

        AuthcodeOffen = true;
        _oberflaeche.Kopiere(Authcode);
        await Task.Delay(Authcoderegeln.Sichtbar);

        // A newer reveal owns the timer, so this older call must not hide the code early.
        if (meine != _aufdeckung) return;
        AuthcodeOffen = false;
        // Puts the fixed masked text back, so the fetched code is only held while visible.
        Authcode = "PS-AB23CD45";
    }

    public ProfilViewModel(
        ApiClient api,
        SessionState sitzung,
        IProfileinstellungen einstellungen,
        IProfilanschluss anschluss,
        IProfiloberflaeche oberflaeche,
        Fahrtdienst fahrtdienst)
    {
        _api = api;
        _sitzung = sitzung;
        _einstellungen = einstellungen;
        _anschluss = anschluss;
        _oberflaeche = oberflaeche;
        _fahrtdienst = fahrtdienst;

        // Both areas read from this one source object instead of each making its own.
        var quelle = new Dashboardquelle(api, sitzung);
        Fuehrerschein = new Fuehrerscheinbereich(quelle);
        Privatlkw = new Privatlkwbereich(quelle);
        // These loads are started without awaiting them, so the constructor returns at once and
        // the areas fill in later.
        Fuehrerschein.LadeAsync();
        Privatlkw.LadeAsync();

        Steuer = new Fahrersteuerbereich(api);
        Steuer.LadeAsync();

        Academy = new Academybereich(api, () => oberflaeche.WaehleDateiAsync(Profildatei.Bildschirmfoto));
        Academy.LadeAsync();

        Fuehrerschein.PropertyChanged += AufPapiere;
        Privatlkw.PropertyChanged += AufPapiere;

        // Called once before subscribing, so the page matches the session right away and does not
        // wait for the first change event.
        Uebernimm();
        _sitzung.Changed += Uebernimm;
        _fahrtdienst.OverlaystandGeaendert += AufOverlaystand;
        LadeOverlaystandAsync();
        LadeBewertungAsync();
    }

    private void AufOverlaystand()
    {
        // Falls der Hintergrundabruf von einem anderen Strang meldet, gehört die
        // Anzeige auf den Strang der Oberfläche.
        if (_oberflaechenfaden is { } faden)
            faden.Post(_ => LadeNachOverlaystand(), null);
        else
            LadeNachOverlaystand();
    }

    /// <summary>
    /// The phone state is only reloaded while the connection settings sub-page is selected.
    /// </summary>
    private void LadeNachOverlaystand()
    {
        LadeBetatesterstandAsync();
        if (IstSpielverbindung) LadeHandystandAsync();
    }

    public IReadOnlyList<Sprachwahl> Sprachauswahl => Uebersetzung.Alle;

    public Sprachwahl Oberflaechensprache
    {
        // Returns null when the current language code is not in the list.
        get => Uebersetzung.Alle.FirstOrDefault(s => s.Kuerzel == Uebersetzung.Aktuell);
        set
        {
            // Null or the language already active is ignored, so no change notification fires.
            if (value is null || value.Kuerzel == Uebersetzung.Aktuell) return;
            Uebersetzung.Waehle(value.Kuerzel);
            OnPropertyChanged(nameof(Oberflaechensprache));

            // When an account language has the same code as the chosen UI language, the account
            // setting follows; otherwise it stays as it was.
            if (Sprachen.Alle.FirstOrDefault(s => s.Kennung == value.Kuerzel) is { } konto)
                Sprache = konto;
        }
    }

    public bool ZeigeKopf => !IstKonto;

    /// <summary>
    /// Radio-style flags: setting true selects that part and setting false does nothing, so one
    /// part always stays selected.
    /// </summary>
    public bool IstUebersicht { get => Teil == Profilteil.Uebersicht; set { if (value) Teil = Profilteil.Uebersicht; } }
    public bool IstFahrstilteil { get => Teil == Profilteil.Fahrstil; set { if (value) Teil = Profilteil.Fahrstil; } }
    public bool IstPapiere { get => Teil == Profilteil.Papiere; set { if (value) Teil = Profilteil.Papiere; } }
    public bool IstKontoteil { get => Teil == Profilteil.Konto; set { if (value) Teil = Profilteil.Konto; } }

    [RelayCommand]
    private void ZeigeTeil(string teil)
    {
        // Unparsable names are ignored. Enum.TryParse also accepts numeric strings, so "7" would
        // set the value 7 even when no such member exists.
        if (Enum.TryParse<Profilteil>(teil, out var neuer)) Teil = neuer;
    }

    /// <summary>
    /// Counts expired licences plus blocked trucks, e.g. 2 + 1 gives 3 and shows the hint.
    /// </summary>
    public int OffenePapiere => Fuehrerschein.Abgelaufen + Privatlkw.Gesperrte;
    public bool HatOffenePapiere => OffenePapiere > 0;

    private void AufPapiere(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two counters matter; every other property change of the areas is ignored
        // here.
        if (e.PropertyName is nameof(Fuehrerschein.Abgelaufen) or nameof(Privatlkw.Gesperrte))
        {
            OnPropertyChanged(nameof(OffenePapiere));
            OnPropertyChanged(nameof(HatOffenePapiere));
            // Papers and truck are paid from the private account, whose balance the shop shows.
            _ = LadePrivatshopAsync();
        }
    }

    public bool IstKonto { get => Bereich == Profilbereich.Konto; set { if (value) Bereich = Profilbereich.Konto; } }
    public bool IstEinstellungen { get => Bereich == Profilbereich.Einstellungen; set { if (value) Bereich = Profilbereich.Einstellungen; } }
    public bool IstTicket { get => Bereich == Profilbereich.Ticket; set { if (value) Bereich = Profilbereich.Ticket; } }
    public bool IstPostfach { get => Bereich == Profilbereich.Postfach; set { if (value) Bereich = Profilbereich.Postfach; } }
    public bool IstOpenBeta { get => Bereich == Profilbereich.OpenBeta; set { if (value) Bereich = Profilbereich.OpenBeta; } }
    public bool IstShop { get => Bereich == Profilbereich.Shop; set { if (value) Bereich = Profilbereich.Shop; } }

    public bool IstAllgemein { get => Teilbereich == Einstellungsbereich.Allgemein; set { if (value) Teilbereich = Einstellungsbereich.Allgemein; } }
    public bool IstSpielverbindung { get => Teilbereich == Einstellungsbereich.Spielverbindung; set { if (value) Teilbereich = Einstellungsbereich.Spielverbindung; } }
    public bool IstAnsagen { get => Teilbereich == Einstellungsbereich.Ansagen; set { if (value) Teilbereich = Einstellungsbereich.Ansagen; } }
    public bool IstHintergrundbild { get => Teilbereich == Einstellungsbereich.Hintergrundbild; set { if (value) Teilbereich = Einstellungsbereich.Hintergrundbild; } }
    public bool IstIngameOverlay { get => Teilbereich == Einstellungsbereich.IngameOverlay; set { if (value) Teilbereich = Einstellungsbereich.IngameOverlay; } }

    public bool IstAntiAfk { get => Teilbereich == Einstellungsbereich.AntiAfk; set { if (value) Teilbereich = Einstellungsbereich.AntiAfk; } }

    public string Einstellungsname => Teilbereich switch
    {
        Einstellungsbereich.Spielverbindung => Uebersetzung.Text("Verbindung"),
        Einstellungsbereich.Ansagen => Uebersetzung.Text("Ansagen"),
        Einstellungsbereich.Hintergrundbild => Uebersetzung.Text("Hintergrundbild"),
        Einstellungsbereich.IngameOverlay => Uebersetzung.Text("Ingame-Overlay"),
        Einstellungsbereich.AntiAfk => Uebersetzung.Text("Anti-AFK"),
        _ => Uebersetzung.Text("Allgemein"),
    };

    public string Einstellungstext => Teilbereich switch
    {
        Einstellungsbereich.Spielverbindung => Uebersetzung.Text("Spielordner, TruckersMP, Telemetrie, Handy-App"),
        Einstellungsbereich.Ansagen => Uebersetzung.Text("Sprachansagen während der Fahrt"),
        Einstellungsbereich.Hintergrundbild => Uebersetzung.Text("Eigenes Bild hinter der App"),
        Einstellungsbereich.IngameOverlay => Uebersetzung.Text("Was über dem Spiel eingeblendet wird"),
        Einstellungsbereich.AntiAfk => Uebersetzung.Text("Hält dich bei TruckersMP im Spiel, wenn du kurz weg bist"),
        _ => Uebersetzung.Text("Sprache, Start mit Windows, Größe der Darstellung"),
    };

    [RelayCommand]
    private void OeffneEinstellung(string teil)
    {
        if (!Enum.TryParse<Einstellungsbereich>(teil, out var ziel)) return;

        // Setting the same value would not raise the generated change hook, so it is called
        // directly to refresh an already selected sub-page.
        if (Teilbereich == ziel) OnTeilbereichChanged(ziel);
        else Teilbereich = ziel;

        EinstellungOffen = true;
    }

    [RelayCommand]
    private void SchliesseEinstellung()
    {
        // Closing a setting also ends any wait for a key press.
        HoertAufTaste = false;
        EinstellungOffen = false;
    }

    public string Ringstrich
    {
        get
        {
            // With no rating, or one that carries too little weight, the ring is drawn empty.
            if (Fahrerbewertung is not { Aussagekraeftig: true } b) return "0 100";

            // Points are read as a share of 100 and scaled by π·11; for 50 points that is 0.5 ×
            // 34.5575 = 17.279, giving "17.279 100".
            var anteil = b.Punkte / 100.0;
            return (anteil * Math.PI * 11).ToString("0.###", CultureInfo.InvariantCulture) + " 100";
        }
    }

    public string Punktetext => Fahrerbewertung?.Punktetext ?? Uebersetzung.Text("neu");

    public string Stufentext => Fahrerbewertung?.Stufentext ?? "";

    public bool ZeigeBewertungshinweis => Fahrerbewertung is null;

    /// <summary>
    /// While there is no rating, the text tells apart loading still running from a failed load
    /// through BewertungFehlt.
    /// </summary>
    public string Bewertungstext => Fahrerbewertung?.Kurztext
        ?? (BewertungFehlt ? Uebersetzung.Text("Konnte gerade nicht geladen werden") : Uebersetzung.Text("Wird geladen"));

    public IReadOnlyList<Bewertungszeile> Bewertungszeilen => Fahrerbewertung?.Zeilen ?? [];

    /// <summary>
    /// Detail rows only appear once at least one trip was counted.
    /// </summary>
    public bool ZeigeBewertungszeilen => Fahrerbewertung is { Fahrten: > 0 };

    private async Task LadeBewertungAsync()
    {
        try
        {
            Fahrerbewertung = await _api.FahrerbewertungAsync();
            BewertungFehlt = false;
        }
        catch (Exception e) when (e is ApiException or HttpRequestException or TaskCanceledException)
        {
            BewertungFehlt = true;
        }
    }

    public ObservableCollection<Postfachzeile> Postfachliste { get; } = [];

    public bool ZeigeNachricht => Nachricht is not null;
    public bool FuehrtInsTicket => Nachricht is { Fuehrt: true };
    public bool PostfachLeer => Postfachliste.Count == 0;
    public string Aufbewahrungssatz => Postfachregeln.Aufbewahrungssatz;

    public ObservableCollection<Postfachzeile> Postfachansicht { get; } = [];
    public ObservableCollection<Postfachordner> Ordnerliste { get; } = [];
    /// <summary>
    /// True only when messages exist but the folder and search hide all of them, so this state
    /// stays apart from a fully empty postbox.
    /// </summary>
    public bool PostfachansichtLeer => Postfachansicht.Count == 0 && !PostfachLeer;

    [RelayCommand]
    private void ZeigeOrdner(string ordner)
    {
        // Null or empty folder names are ignored.
        if (ordner is not { Length: > 0 }) return;
        Ordnerwahl = ordner;

        // Folder match only, with an empty search, so every unread row of the folder is marked
        // read whatever is typed in the search box.
        foreach (var zeile in Postfachliste.Where(z => z.Ungelesen && Postfachregeln.Passt(z, ordner, "")))
            MarkiereGelesen(zeile);

        ZeichneOrdner();
    }

    private void MarkiereGelesen(Postfachzeile zeile)
    {
        if (zeile.Gelesen) return;
        zeile.Gelesen = true;
        // Ids are kept so that the "Ungelesen" folder can go on showing messages that were only
        // just marked read.
        _ebenGelesen.Add(zeile.Id);
    }

    private void ZeichneOrdner()
    {
        Ordnerliste.Clear();
        foreach (var ordner in Postfachregeln.Ordner(Postfachliste, Ordnerwahl))
            Ordnerliste.Add(ordner);
    }

    /// <summary>
    /// Remembers which message to open after loading and resets folder and search so that it is not
    /// filtered out.
    /// </summary>
    public void ZeigePostfach(int nachricht)
    {
        _vorgemerkt = nachricht;
        Ordnerwahl = "Alle";
        Postfachsuche = "";
        // When the postbox is already shown, setting Bereich would not be a change, so the reload
        // is started here.
        if (Bereich == Profilbereich.Postfach)
            _ = LadePostfachAsync();
        else
            Bereich = Profilbereich.Postfach;
    }

    private void ZeichnePostfach()
    {
        // The open message is kept before the list is rebuilt, so that it stays selected if it
        // still passes the filter.
        var offen = Nachricht;
        Postfachansicht.Clear();
        // Rows read during this session stay in "Ungelesen" while they still match the search, so
        // they do not vanish as soon as they are opened.
        foreach (var zeile in Postfachliste.Where(z =>
            Postfachregeln.Passt(z, Ordnerwahl, Postfachsuche)
            || Ordnerwahl == "Ungelesen" && _ebenGelesen.Contains(z.Id) && Postfachregeln.Passt(z, "Alle", Postfachsuche)))
            Postfachansicht.Add(zeile);

        ZeichneOrdner();

        // Falls back to the first visible row, or to null when nothing is shown.
        Nachricht = offen is not null && Postfachansicht.Contains(offen) ? offen : Postfachansicht.FirstOrDefault();
        OnPropertyChanged(nameof(PostfachansichtLeer));
    }

    [RelayCommand]
    private void KopiereNachricht()
    {
        if (Nachricht is null) return;
        // Looks for four groups of four capital letters or digits joined by hyphens, e.g.
        // "ABCD-1234-EFGH-5678"; if one is found only it is copied, otherwise the whole text.
        var schluessel = Regex.Match(Nachricht.Text, @"[A-Z0-9]{4}(-[A-Z0-9]{4}){3}");
        _oberflaeche.Kopiere(schluessel.Success ? schluessel.Value : Nachricht.Text);
        Melde(schluessel.Success ? Uebersetzung.Text("Schlüssel in die Zwischenablage kopiert.") : Uebersetzung.Text("In die Zwischenablage kopiert."));
    }

    [RelayCommand]
    private async Task LadePostfachAsync()
    {
        Fehler = "";
        try
        {
            var eintraege = await _api.PostfachAsync();
            // A message asked for through ZeigePostfach wins over the one open now; it is used
            // once and then cleared.
            var offen = _vorgemerkt ?? Nachricht?.Id;
            _vorgemerkt = null;

            Postfachliste.Clear();
            foreach (var eintrag in eintraege) Postfachliste.Add(eintrag);
            OnPropertyChanged(nameof(PostfachLeer));

            Nachricht = Postfachliste.FirstOrDefault(z => z.Id == offen) ?? Postfachliste.FirstOrDefault();
            ZeichnePostfach();

            // The server is told the postbox was read only after the list is shown; an API error
            // here still ends up in Fehler.
            await _api.PostfachGelesenAsync();
        }
        catch (ApiException e) { Fehler = e.Message; }
    }

    [RelayCommand]
    private void OeffneNachricht(Postfachzeile? welche)
    {
        if (welche is not null) Nachricht = welche;
    }

    [RelayCommand]
    private async Task OeffneNachrichtenticketAsync()
    {
        var nachricht = Nachricht;
        // Only messages flagged to lead to a ticket open one, through their BezugId.
        if (nachricht is not { Fuehrt: true }) return;
        await ZeigeTicketAsync(nachricht.BezugId);
    }

    public async Task ZiehNachAsync(int id)
    {
        // The list is reloaded only while the ticket area is shown; the open ticket is fetched
        // again only when its id matches.
        if (Bereich == Profilbereich.Ticket) await LadeTicketsAsync();
        if (OffenesTicket?.Id != id) return;
        try
        {
            var aktualisiert = await _api.TicketAsync(id);
            // Checked again after the await, since the user may have opened another ticket in the
            // meantime. API errors are left unshown.
            if (OffenesTicket?.Id == id) OffenesTicket = aktualisiert;
        }
        catch (ApiException) { }
    }

    public async Task ZeigeTicketAsync(int id)
    {
        Bereich = Profilbereich.Ticket;
        Fehler = "";
        try { OffenesTicket = await _api.TicketAsync(id); }
        catch (ApiException e) { Fehler = e.Message; }
    }

    public ObservableCollection<Ticket> Tickets { get; } = [];

    public bool ZeigeTicket => OffenesTicket is not null;
    public bool DarfNachschieben => OffenesTicket is { IstOffen: true };
    public bool IstZu => OffenesTicket is not null && !OffenesTicket.IstOffen;
    public ObservableCollection<Ticketzeile> Verlauf { get; } = [];

    private async Task BaueVerlaufAsync(Ticket ticket)
    {
        var verlauf = await Ticketzeile.BaueAsync(_api, ticket, false);
        // A history built for a ticket that is no longer open is thrown away.
        if (OffenesTicket?.Id != ticket.Id) return;

        Verlauf.Clear();
        foreach (var eintrag in verlauf) Verlauf.Add(eintrag);
    }

    [RelayCommand]
    private async Task SchiebeNachAsync()
    {
        if (OffenesTicket is not { } ticket) return;
        Fehler = "";

        // Text the rule rejects sends nothing and only shows the hint.
        if (!Ticketregeln.TextTaugt(Nachschubtext))
        {
            Fehler = Uebersetzung.Text("Schreibe kurz, was du ergänzen willst. Mindestens fünf Zeichen.");
            return;
        }

        try
        {
            // The trimmed text is sent, and the input is cleared only after the server accepts it,
            // so a failure keeps what was typed.
            await _api.TicketNachschiebenAsync(ticket.Id, new Ticketnachschub(Nachschubtext.Trim()));
            Nachschubtext = "";
            var aktualisiert = await _api.TicketAsync(ticket.Id);
            if (OffenesTicket?.Id == ticket.Id) OffenesTicket = aktualisiert;
            Melde(Uebersetzung.Text("Deine Nachricht ist da. Die Antwort steht hier und in deinem Postfach."));
            await LadeTicketsAsync();
        }
        catch (ApiException e)
        {
            Fehler = e.Code == "ticket_geschlossen"
                ? Uebersetzung.Text("Das Ticket ist geschlossen. Mache bitte ein neues auf.")
                : e.Message;
        }
    }

    [RelayCommand]
    private async Task HaengeBildAnAsync()
    {
        if (OffenesTicket is not { } ticket) return;

        var pfad = await _oberflaeche.WaehleDateiAsync(Profildatei.Bildschirmfoto);
        // A cancelled file picker changes nothing, and an earlier error stays shown.
        if (pfad is null) return;
        Fehler = "";

        try
        {
            // The current input, trimmed, goes along with the image and is cleared once the upload
            // succeeds.
            await _api.TicketBildAsync(ticket.Id, pfad, Nachschubtext.Trim());
            Nachschubtext = "";
            var aktualisiert = await _api.TicketAsync(ticket.Id);
            if (OffenesTicket?.Id == ticket.Id) OffenesTicket = aktualisiert;
            Melde(Uebersetzung.Text("Bild ist angehängt."));
            await LadeTicketsAsync();
        }
        catch (ApiException e)
        {
            // Known server error codes become translated messages; any other code shows the
            // server's own text.
            Fehler = e.Code switch
            {
                "bild_zu_gross" => Uebersetzung.Text("Das Bild ist zu groß. Sechs Megabyte sind das Höchste."),
                "bild_falscher_typ" => Uebersetzung.Text("Nur PNG und JPG."),
                "ticket_geschlossen" => Uebersetzung.Text("Das Ticket ist geschlossen. Mache bitte ein neues auf."),
                _ => e.Message,
            };
        }
    }

    /// <summary>
    /// Negation of the confirmation flag: FrageSchliessen asks, LassOffen takes it back, and only
    /// then is SchliesseTicketAsync meant to run.
    /// </summary>
    public bool SchliessenOffen => !SchliessenGefragt;

    [RelayCommand]
    private void FrageSchliessen() => SchliessenGefragt = true;

    [RelayCommand]
    private void LassOffen() => SchliessenGefragt = false;

    [RelayCommand]
    private async Task SchliesseTicketAsync()
    {
        if (OffenesTicket is not { } ticket) return;
        Fehler = "";

        try
        {
            await _api.TicketSchliessenAsync(ticket.Id);
            // Once closed on the server the ticket view is emptied before the list is reloaded.
            OffenesTicket = null;
            Melde(Uebersetzung.Text("Ticket ist geschlossen und gelöscht."));
            await LadeTicketsAsync();
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
    }

    public string Betreffvorschau => Ticketregeln.Betreffvorschau(Tickettext);
    /// <summary>
    /// Counts the trimmed length, so "  Hallo  " shows as 5 against the limit.
    /// </summary>
    public string Tickettextzahl => $"{Tickettext.Trim().Length} / {Ticketregeln.TextHoechstens}";
    public string Ticketfassung => ApiClient.EigeneFassung;
}
