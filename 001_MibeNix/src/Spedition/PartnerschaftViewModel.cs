/*
 * Drives a company's partnership page: it loads the partnership state from the API, draws partners
 * and outgoing requests as nodes on an ellipse, and runs the commands for requests, map sharing,
 * partner share proposals and shared tours. A full load or action reply is a Partnerlage.
 * Uebernimm copies it into Partner, Eingehend and Ausgehend, and BaueVerbund then builds the nodes
 * and restores the selection. HoleWaehlbareAsync refills _alle, which Siebe filters into Treffer,
 * and LadeGeteiltAsync refreshes the shared-tour lists. The selected node is a single string key
 * shared by the nodes and by the GewaehlterPartner and GewaehlteAnfrage lookups. The constructor
 * subscribes to the session's Changed event, so Verlasse has to be called when the page is left.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Spedition;

public sealed partial class PartnerschaftViewModel : ObservableObject, ISeitenabschied
{
    /// <summary>
    /// Every server call goes through this client; mutating commands wrap it in TueAsync,
    /// TueAnteilAsync or TueGeteiltAsync, which reload afterwards.
    /// </summary>
    private readonly ApiClient _api;
    /// <summary>
    /// Supplies the company name and tag and answers every rights check; its Changed event
    /// re-raises the Darf properties through MeldeRechte.
    /// </summary>
    private readonly SessionState _sitzung;

    [ObservableProperty] private string? _eigenesLogo;

    /// <summary>
    /// Centre of the ellipse the nodes sit on; BaueVerbund adds a horizontal radius of 320 and a
    /// vertical radius of 96 around it.
    /// </summary>
    private const double MitteX = 450, MitteY = 150;

    /// <summary>
    /// Der Schlüssel des Knotens, der nach dem nächsten Aufbau des Verbunds gewählt sein soll.
    /// </summary>
    private string? _wunschauswahl;

    /// <summary>
    /// Ob die Rückfrage zum Beenden der Partnerschaft offen ist.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeBeendenknopf))] private bool _fragtBeenden;

    /// <summary>
    /// Default percentage that OnAuswahlChanged writes back into the proposal field whenever
    /// another node is chosen.
    /// </summary>
    public const int StandardPartneranteil = 5;

    public PartnerschaftViewModel(ApiClient api, SessionState sitzung)
    {
        _api = api;
        _sitzung = sitzung;
        // The event delegate holds a reference to this instance until Verlasse removes it again.
        _sitzung.Changed += MeldeRechte;
        // Loading starts without being awaited; exceptions thrown inside its try block end up in
        // Fehler instead of escaping.
        _ = LadeAsync();
    }

    public void Verlasse() => _sitzung.Changed -= MeldeRechte;

    /// <summary>
    /// Schaltet die Abschiedsfrage bei einem anderen Knoten aus, sobald man dort hinklickt.
    /// </summary>
    partial void OnAuswahlChanged(string value)
    {
        // Switching to another node closes both confirmation prompts, so a half-confirmed end
        // cannot carry over to a different partner.
        FragtBeenden = false;
        FragtAnteilende = false;
        AnteilVorschlagText = StandardPartneranteil.ToString();

        // Die Knoten tragen ihre Hervorhebung selbst.
        foreach (var knoten in Verbund) knoten.IstGewaehlt = knoten.Schluessel == value;
        // The computed selection properties are not generated, so they have to be raised by hand
        // after the key changes.
        MeldeAuswahl();
    }

    public string Spedition => _sitzung.User?.CompanyName ?? "";
    public string EigenerTag => _sitzung.User?.CompanyTag ?? "";
    public bool KeinVerbund => Verbund.Count == 0;

    /// <summary>
    /// Partners are keyed as "p" plus their Id, so partner 7 matches the key "p7".
    /// </summary>
    public Partnerzeile? GewaehlterPartner => Partner.FirstOrDefault(partner => $"p{partner.Id}" == Auswahl);
    /// <summary>
    /// Outgoing requests use the prefix "a", which keeps a request and a partner with the same Id
    /// apart.
    /// </summary>
    public PartneranfragekarteViewModel? GewaehlteAnfrage => Ausgehend.FirstOrDefault(anfrage => $"a{anfrage.Anfrage.Id}" == Auswahl);
    public bool ZeigePartnerwahl => GewaehlterPartner is not null;
    public bool ZeigeAnfragewahl => GewaehlteAnfrage is not null;
    public bool ZeigeKeineWahl => !ZeigePartnerwahl && !ZeigeAnfragewahl;

    /// <summary>
    /// GewaehlterPartner and the Zeige flags depend on Auswahl and on the list contents, so this
    /// runs after either of them changes.
    /// </summary>
    private void MeldeAuswahl()
    {
        OnPropertyChanged(nameof(GewaehlterPartner));
        OnPropertyChanged(nameof(GewaehlteAnfrage));
        OnPropertyChanged(nameof(ZeigePartnerwahl));
        OnPropertyChanged(nameof(ZeigeAnfragewahl));
        OnPropertyChanged(nameof(ZeigeKeineWahl));
    }

    [RelayCommand]
    private void WaehleKnoten(Verbundknoten? knoten)
    {
        // A null node is ignored and the current selection stays.
        if (knoten is not null) Auswahl = knoten.Schluessel;
    }

    private void BaueVerbund()
    {
        // Each tuple holds key, name, tag, status text, style kind and logo. The style is "Karte"
        // when both sides share the map, "Halb" when only one does, and "Partner" when neither
        // does; outgoing requests are always "Anfrage". Incoming requests get no node.
        var eintraege = Partner.Select(partner => (
            $"p{partner.Id}", partner.Name, partner.Tag ?? "",
            partner.KarteBeideFrei ? Uebersetzung.Text("auf der Karte") : Uebersetzung.Text("Partner"),
            partner.KarteBeideFrei ? "Karte" : (partner.KarteEigeneFrei || partner.KartePartnerFrei ? "Halb" : "Partner"),
            partner.LogoUrl))
            .Concat(Ausgehend.Select(anfrage => (
                $"a{anfrage.Anfrage.Id}", anfrage.Name, anfrage.Tag ?? "", Uebersetzung.Text("wartet auf Antwort"), "Anfrage", anfrage.LogoUrl)))
            .ToList();

        var knoten = eintraege.Select((eintrag, stelle) =>
        {
            // Nodes are spaced evenly, starting half a step past π. With two entries the step is
            // π: entry 0 lands at 3π/2, giving (450, 54) at the top, and entry 1 at 5π/2, giving
            // (450, 246) at the bottom. With one entry the angle is 2π, giving (770, 150). With no
            // entries the lambda never runs.
            var winkel = Math.PI + (stelle + 0.5) * (2 * Math.PI / eintraege.Count);
            return new Verbundknoten(eintrag.Item1, eintrag.Item2, eintrag.Item3, eintrag.Item4, eintrag.Item5,
                MitteX + Math.Cos(winkel) * 320, MitteY + Math.Sin(winkel) * 96, eintrag.Item6);
        }).ToList();

        Fuelle(Verbund, knoten);
        // „Noch niemand verbunden“ liest sich aus KeinVerbund.
        OnPropertyChanged(nameof(KeinVerbund));

        // Der gewünschte Knoten bleibt gewählt, sofern es ihn noch gibt; sonst der erste.
        var wunsch = _wunschauswahl ?? Auswahl;
        _wunschauswahl = null;
        // If the wanted key no longer exists, the first node is chosen instead, or "" when there
        // are no nodes; "" matches no key, so both lookups return null and ZeigeKeineWahl becomes
        // true.
        var gewählt = knoten.Any(eintrag => eintrag.Schluessel == wunsch) ? wunsch : knoten.FirstOrDefault()?.Schluessel ?? "";
        // A changed key raises OnAuswahlChanged, which flags the nodes. When the key is equal the
        // generated setter stays silent, so the else branch flags the freshly built node objects
        // and notifies by hand.
        if (gewählt != Auswahl) Auswahl = gewählt;
        else
        {
            // Der Schlüssel bleibt gleich, die Knoten sind neu.
            foreach (var eintrag in knoten) eintrag.IstGewaehlt = eintrag.Schluessel == Auswahl;
            MeldeAuswahl();
        }
    }

    /// <summary>
    /// Zweistufig wie die Anfragekarte: Beenden → „meint ihr es ernst?" → ja oder doch nicht.
    /// </summary>
    public bool ZeigeBeendenknopf => !FragtBeenden;

    [RelayCommand]
    private void FrageBeenden() => FragtBeenden = true;

    [RelayCommand]
    private void LassBeenden() => FragtBeenden = false;

    /// <summary>
    /// Ob das Beenden des Partneranteils gerade gefragt wird (s. FragtBeenden).
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeAnteilBeendenknopf))]
    private bool _fragtAnteilende;

    [ObservableProperty] private bool _schubladeOffen;
    [ObservableProperty] private bool _laedt;

    public bool ZeigeAnteilBeendenknopf => !FragtAnteilende;

    /// <summary>
    /// Der Satz im Vorschlagsfeld; er beginnt mit StandardPartneranteil.
    /// </summary>
    [ObservableProperty] private string _anteilVorschlagText = StandardPartneranteil.ToString();

    /// <summary>
    /// Die Regel für den Partneranteil: 1 bis 10 % je Partner, zusammen höchstens 25 %.
    /// </summary>
    public string Anteilregeltext => Uebersetzung.Text(
        "{0} bis {1} % je Partner, zusammen höchstens {2} %. Er gilt für Fahrten echter Fahrer.",
        Partneranteilregeln.KleinsterSatz,
        Partneranteilregeln.GroessterSatz,
        Partneranteilregeln.HoechsteSumme);

    [RelayCommand]
    private void FrageAnteilende() => FragtAnteilende = true;

    [RelayCommand]
    private void LassAnteilende() => FragtAnteilende = false;

    /// <summary>
    /// Liest den Satz aus der Eingabe; ein angehängtes Prozentzeichen fällt weg.
    /// </summary>
    public static bool LesePartneranteil(string? eingabe, out int prozent) =>
        int.TryParse((eingabe ?? "").Trim().TrimEnd('%').Trim(), out prozent) && Partneranteilregeln.SatzTaugt(prozent);

    [RelayCommand]
    private Task SchlageAnteilVorAsync(Partnerzeile partner)
    {
        // The input " 7 %" is trimmed to "7 %", loses the trailing percent sign, is trimmed again
        // to "7" and passes only if Partneranteilregeln.SatzTaugt accepts 7. Invalid input sets an
        // error and makes no server call.
        if (!LesePartneranteil(AnteilVorschlagText, out var satz))
        {
            // The old success message is cleared so it does not stand next to the new error.
            Meldung = "";
            Fehler = Uebersetzung.Text("Der Satz muss eine ganze Zahl von {0} bis {1} sein.", Partneranteilregeln.KleinsterSatz, Partneranteilregeln.GroessterSatz);
            return Task.CompletedTask;
        }

        return TueAnteilAsync(() => _api.PartneranteilVorschlagenAsync(partner.Id, satz),
            Uebersetzung.Text("Vorschlag an {0} ist raus.", partner.Name));
    }

    [RelayCommand]
    private Task NimmAnteilAnAsync(Partnerzeile partner)
    {
        // Accepting sends back the percentage the partner proposed, as held in the currently
        // loaded row.
        return TueAnteilAsync(() => _api.PartneranteilAnnehmenAsync(partner.Id, partner.VorschlagProzent),
            Uebersetzung.Text("Mit {0} sind jetzt {1} % vereinbart.", partner.Name, partner.VorschlagProzent));
    }

    [RelayCommand]
    private Task LehneAnteilAbAsync(Partnerzeile partner)
    {
        return TueAnteilAsync(() => _api.PartneranteilAblehnenAsync(partner.Id), Uebersetzung.Text("Vorschlag von {0} abgelehnt.", partner.Name));
    }

    [RelayCommand]
    private Task ZieheAnteilZurueckAsync(Partnerzeile partner)
    {
        return TueAnteilAsync(() => _api.PartneranteilZurueckziehenAsync(partner.Id), Uebersetzung.Text("Vorschlag an {0} zurückgezogen.", partner.Name));
    }

    [RelayCommand]
    private Task BeendeAnteilAsync(Partnerzeile partner)
    {
        // The confirmation prompt is closed before the call, so it is already gone when the result
        // arrives.
        FragtAnteilende = false;

        return TueAnteilAsync(() => _api.PartneranteilBeendenAsync(partner.Id), Uebersetzung.Text("Partneranteil mit {0} beendet.", partner.Name));
    }

    private async Task TueAnteilAsync(Func<Task> tue, string erfolg)
    {
        // Laedt also works as a guard: while any load or action has it set, share actions return
        // without doing anything.
        if (!DarfVerwalten || Laedt) return;
        Laedt = true;
        Meldung = "";
        Fehler = "";
        try
        {
            await tue();
            // The success text is set only when the action did not throw; otherwise Klartext turns
            // the exception into Fehler.
            Meldung = erfolg;
        }
        catch (Exception ex) { Fehler = Klartext(ex); }
        // The rows are reloaded whether the action succeeded or failed, so the view shows the
        // server's current proposal state.
        await LadeAnteileAsync();
        Laedt = false;
    }

    /// <summary>
    /// Holt die laufenden Vorschläge nach, ohne die Ansicht zu sperren.
    /// </summary>
    private async Task LadeAnteileAsync()
    {
        if (!DarfVerwalten) return;
        try
        {
            // Nur geänderte Zeilen ersetzen; der Verbund wird nicht neu aufgebaut.
            var frisch = (await _api.PartnerlageAsync()).Partner;
            foreach (var partner in frisch)
            {
                // A snapshot list is taken because ObservableCollection has no FindIndex. Partners
                // missing from the current list are skipped, so new partners appear only after a
                // full load.
                var lage = Partner.ToList().FindIndex(x => x.Id == partner.Id);
                // Only rows that differ by != are replaced; unchanged rows keep their instance and
                // bindings.
                if (lage >= 0 && Partner[lage] != partner) Partner[lage] = partner;
            }
            // GewaehlterPartner now resolves to the replaced row object, so the detail panel has
            // to be told.
            MeldeAuswahl();
        }
        catch (Exception ex) { Fehler = Klartext(ex); }
    }

    [RelayCommand]
    private void KlappSchublade() => SchubladeOffen = !SchubladeOffen;

    /// <summary>
    /// Passed straight through for callers holding this view model, such as the request cards that
    /// receive it in Uebernimm.
    /// </summary>
    public Task<Partnernachricht[]> VerlaufAsync(int partnerschaft) =>
        _api.PartnerverlaufAsync(partnerschaft);

    public Task<Partnernachricht[]> SchreibeAsync(int partnerschaft, string text) =>
        _api.PartnerSchreibenAsync(partnerschaft, text);

    /// <summary>
    /// Ein Logo hat sich geändert — gehört es zu einer Spedition in den Listen, wird neu geladen.
    /// </summary>
    public void AufLogo(int firma)
    {
        // The changed company is compared with the partner companies, the companies on both
        // request lists and the search hits. Any match starts a full LadeAsync without awaiting
        // it, and a company on none of these lists changes nothing.
        if (Partner.Any(partner => partner.SpeditionId == firma) ||
            Eingehend.Concat(Ausgehend).Any(anfrage => anfrage.Anfrage.SpeditionId == firma) ||
            Treffer.Any(spedition => spedition.Id == firma))
            LadeAsync();
    }

    /// <summary>
    /// Eine neue Nachricht in einem laufenden Gespräch ist da.
    /// </summary>
    public void AufNachschub(int partnerschaft)
    {
        // Cards are matched by partnership Id across incoming and outgoing requests; only cards
        // whose conversation is open reload their history.
        foreach (var anfrage in Eingehend.Concat(Ausgehend))
            if (anfrage.Anfrage.Id == partnerschaft && anfrage.GespraechOffen) anfrage.LadeVerlaufAsync();
    }

    public bool KeinePartner => Partner.Count == 0;
    public bool KeineEingehenden => Eingehend.Count == 0;
    public bool KeineAusgehenden => Ausgehend.Count == 0;
    /// <summary>
    /// Der Schlüssel des gewählten Knotens im Verbund („p…“ für Partner, „a…“ für Anfragen).
    /// </summary>
    [ObservableProperty] private string _auswahl = "";

    /// <summary>
    /// Die Knoten des Verbunds um die eigene Spedition.
    /// </summary>
    public ObservableCollection<Verbundknoten> Verbund { get; } = new();

    public ObservableCollection<Partnerzeile> Partner { get; } = new();

    /// <summary>Was hierher angefragt hat — was du sofort sichtbar annehmen kannst.</summary>
    public ObservableCollection<PartneranfragekarteViewModel> Eingehend { get; } = new();

    /// <summary>Was du angefragt hast und wo noch niemand zugestimmt hat.</summary>
    public ObservableCollection<PartneranfragekarteViewModel> Ausgehend { get; } = new();

    public ObservableCollection<CompanySummary> Treffer { get; } = new();

    /// <summary>
    /// A non-empty message is what makes ZeigeMeldung true and shows the banner.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeMeldung))] private string _meldung = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeFehler))] private string _fehler = "";
    [ObservableProperty] private string _suche = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeAnfrage)), NotifyPropertyChangedFor(nameof(GewaehlterName))]
    private CompanySummary? _gewaehlt;

    public int HoechstlaengeNachricht => Partnerregeln.HoechstlaengeNachricht;

    // Sämtliche Speditionen, über die gesiebt wird — die Suche passt die Trefferliste laufend an.
    private readonly List<CompanySummary> _alle = new();
    /// <summary>
    /// Zeichenzahl is recomputed on every keystroke in the message box.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Zeichenzahl))] private string _nachricht = "";

    /// <summary>Was der oder die Partner von den eigenen Touren und Fahrzeugen gesendet haben.</summary>
    public ObservableCollection<GeteiltekarteViewModel> GeteiltEingehend { get; } = new();

    /// <summary>Was die eigene Spedition an den Partner gesendet hat.</summary>
    public ObservableCollection<GeteiltekarteViewModel> GeteiltAusgehend { get; } = new();

    /// <summary>Die Wahl der Art im Formular — die Farbe zeigt, was gleich mitgehen soll.</summary>
    public ObservableCollection<Teiloption> Arten { get; } = new();

    /// <summary>Wer für Schäden aufkommt.</summary>
    public ObservableCollection<Teiloption> Schadenoptionen { get; } = new();

    /// <summary>
    /// Alles, was die eigene Spedition teilen dürfte — die Liste behält die volle, damit das
    /// Umschalten der Art kein neues Laden nach sich zieht.
    /// </summary>
    private readonly List<Teilquelle> _quellen = new();

    /// <summary>
    /// Was die gewählte Art gerade zu bieten hat.
    /// </summary>
    public ObservableCollection<Teilquelle> SichtbareQuellen { get; } = new();

    /// <summary>
    /// Die Fahrer der Partnerspedition — welche darf die geteilte Tour fahren.
    /// Geladen, sobald der Partner gewählt ist.
    /// </summary>
    public ObservableCollection<Teilfahrer> Partnerfahrer { get; } = new();

    /// <summary>
    /// Default percentage for shared tours, which is separate from StandardPartneranteil for
    /// partner shares.
    /// </summary>
    public const int StandardAnteil = 30;

    /// <summary>
    /// True means the shared-tour tab is shown; IstPartnerReiter is simply its inverse.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstPartnerReiter))] private bool _istGeteilt;
    [ObservableProperty] private bool _zeigeGeteiltReiter;
    [ObservableProperty] private bool _teilenOffen;
    [ObservableProperty] private Partnerzeile? _gewaehlterTeilpartner;
    partial void OnTeilenOffenChanged(bool value)
    {
        // Opening the form starts its preparation without awaiting it; closing it does nothing
        // here.
        if (value) BereiteTeilenVorAsync();
    }

    /// <summary>
    /// Each change of the chosen share partner reloads that partner's drivers.
    /// </summary>
    partial void OnGewaehlterTeilpartnerChanged(Partnerzeile? value) => LadePartnerfahrerAsync(value);
    [ObservableProperty] private Teilquelle? _gewaehlteQuelle;
    [ObservableProperty] private string _anteilText = StandardAnteil.ToString();
    [ObservableProperty] private bool _sendetTeilen;

    /// <summary>
    /// The current form choices live in plain fields; the visible state is held by the IstGewaehlt
    /// flags of the Teiloption chips.
    /// </summary>
    private Teilart _teilart = Teilart.Tour;
    private Schadenzahler _schadenzahler = Schadenzahler.Besitzer;

    /// <summary>
    /// Rights are read live from the session on every access; MeldeRechte only tells the bindings
    /// to read them again.
    /// </summary>
    public bool DarfVerwalten => _sitzung.Darf(Recht.UnternehmenVerwalten);
    public bool DarfSenden => _sitzung.Darf(Recht.PartnerschaftAnfragenSenden);
    public bool DarfAnnehmen => _sitzung.Darf(Recht.PartnerschaftAnfragenAnnehmen);
    public bool DarfBeenden => _sitzung.Darf(Recht.PartnerschaftAufloesen);
    public bool DarfTeilen => _sitzung.Darf(Recht.GeteilteTourenSenden);

    private void MeldeRechte()
    {
        OnPropertyChanged(nameof(DarfVerwalten));
        OnPropertyChanged(nameof(DarfSenden));
        OnPropertyChanged(nameof(DarfAnnehmen));
        OnPropertyChanged(nameof(DarfBeenden));
        OnPropertyChanged(nameof(DarfTeilen));
    }

    public bool KeineTreffer => Treffer.Count == 0;
    public bool ZeigeMeldung => Meldung.Length > 0;
    public bool ZeigeFehler => Fehler.Length > 0;

    partial void OnSucheChanged(string value) => Siebe();

    private void Siebe()
    {
        var suche = Suche.Trim();
        // An empty search shows all of _alle. Otherwise "ab" matches a name "Abc" or a tag "XAB",
        // because both are compared case-insensitively.
        var treffend = suche.Length == 0 ? _alle : _alle.Where(spedition => Passt(spedition, suche)).ToList();
        Fuelle(Treffer, treffend);

        // Fällt die gewählte Spedition aus den Treffern, schließt sich das Anfrageformular.
        if (Gewaehlt is not null && !Treffer.Contains(Gewaehlt)) Gewaehlt = null;
        OnPropertyChanged(nameof(KeineTreffer));
    }

    /// <summary>
    /// Sucht im Namen und im Kürzel der Spedition.
    /// </summary>
    private static bool Passt(CompanySummary spedition, string suche) =>
        spedition.Name.Contains(suche, StringComparison.OrdinalIgnoreCase) ||
        (spedition.Tag ?? "").Contains(suche, StringComparison.OrdinalIgnoreCase);

    public bool ZeigeAnfrage => Gewaehlt is not null;
    public string GewaehlterName => Gewaehlt?.Name ?? "";
    /// <summary>
    /// With 42 characters typed this reads "42 / " followed by
    /// Partnerregeln.HoechstlaengeNachricht.
    /// </summary>
    public string Zeichenzahl => Uebersetzung.Text("{0} / {1}", Nachricht.Length, Partnerregeln.HoechstlaengeNachricht);

    [RelayCommand]
    private async Task LadeAsync()
    {
        // Without the manage right nothing is loaded and every list keeps its contents.
        if (!DarfVerwalten) return;
        Laedt = true;
        Fehler = "";
        try
        {
            // The order is partner state, then candidates, then shared tours; an exception at any
            // step skips the rest, and Laedt is still reset.
            var lage = await _api.PartnerlageAsync();
            Uebernimm(lage);
            await HoleWaehlbareAsync();
            await LadeGeteiltAsync();
        }
        catch (Exception ex) { Fehler = Klartext(ex); }
        finally { Laedt = false; }
    }

    private void Uebernimm(Partnerlage lage)
    {
        Fuelle(Partner, lage.Partner);
        // Each card gets this view model so it can call back into it.
        Fuelle(Eingehend, lage.Eingehend.Select(anfrage => new PartneranfragekarteViewModel(this, anfrage, eingehend: true)).ToList());
        Fuelle(Ausgehend, lage.Ausgehend.Select(anfrage => new PartneranfragekarteViewModel(this, anfrage, eingehend: false)).ToList());

        OnPropertyChanged(nameof(KeinePartner));
        OnPropertyChanged(nameof(KeineEingehenden));
        OnPropertyChanged(nameof(KeineAusgehenden));

        // BaueVerbund runs last because it reads the Partner and Ausgehend lists that were just
        // filled.
        BaueVerbund();
    }

    private static void Fuelle<T>(ObservableCollection<T> ziel, IReadOnlyList<T> neu)
    {
        // Clear raises a reset, and each Add then raises its own change notification.
        ziel.Clear();
        foreach (var eintrag in neu) ziel.Add(eintrag);
    }

    /// <summary>
    /// Holt alle Speditionen, die für eine Anfrage in Frage kommen.
    /// </summary>
    private async Task HoleWaehlbareAsync()
    {
        _alle.Clear();
        // An empty query fetches the whole candidate list once; Siebe then filters it on the
        // client side.
        _alle.AddRange(await _api.PartnersucheAsync(""));
        Siebe();
    }

    [RelayCommand]
    private void Waehle(CompanySummary spedition)
    {
        // Picking a company opens the request form with an empty message and no leftover banners.
        Gewaehlt = spedition;
        Nachricht = "";
        Meldung = "";
        Fehler = "";
    }

    [RelayCommand]
    private void Verwirf()
    {
        Gewaehlt = null;
        Nachricht = "";
    }

    [RelayCommand]
    private async Task FrageAnAsync()
    {
        // The company is captured here because Gewaehlt is cleared a few lines below.
        if (Gewaehlt is not { } ziel) return;
        var name = ziel.Name;
        var text = Nachricht;

        // The form and drawer close before the request is sent; name and text were saved above
        // because these lines wipe them.
        Gewaehlt = null;
        Nachricht = "";
        SchubladeOffen = false;
        await TueAsync(() => _api.PartnerAnfragenAsync(new Partnerwunsch(ziel.Id, text)),
            Uebersetzung.Text("Anfrage an {0} ist raus.", name));
    }

    [RelayCommand]
    private Task NimmAnAsync(PartneranfragekarteViewModel anfrage)
    {
        // Nach dem Annehmen soll der neue Partner im Verbund gewählt sein.
        _wunschauswahl = $"p{anfrage.Anfrage.Id}";
        // TueAsync reloads and BaueVerbund consumes the wanted key; if no node has that key, the
        // current selection or the first node is chosen instead.
        return TueAsync(() => _api.PartnerAnnehmenAsync(anfrage.Anfrage.Id), Uebersetzung.Text("{0} ist jetzt euer Partner.", anfrage.Name));
    }

    [RelayCommand]
    private Task LehnAbAsync(PartneranfragekarteViewModel anfrage)
    {
        return TueAsync(() => _api.PartnerAblehnenAsync(anfrage.Anfrage.Id), Uebersetzung.Text("Anfrage von {0} abgelehnt.", anfrage.Name));
    }

    [RelayCommand]
    private Task ZiehZurueckAsync(PartneranfragekarteViewModel anfrage)
    {
        // Withdrawing an outgoing request uses the same API call as ending a partnership, keyed by
        // the request Id.
        return TueAsync(() => _api.PartnerLoesenAsync(anfrage.Anfrage.Id), Uebersetzung.Text("Anfrage an {0} zurückgezogen.", anfrage.Name));
    }

    [RelayCommand]
    private Task LoeseAsync(Partnerzeile partner)
    {
        return TueAsync(() => _api.PartnerLoesenAsync(partner.Id), Uebersetzung.Text("Partnerschaft mit {0} beendet.", partner.Name));
    }

    [RelayCommand]
    private Task SchalteKarteAsync(Partnerzeile partner)
    {
        // The call flips the own map release. The message is chosen from the state before the
        // flip: if it was on, it is now off; if it was off and the partner already shares, both
        // now see each other; otherwise the partner still has to agree.
        return TueAsync(() => _api.PartnerkarteAsync(partner.Id, !partner.KarteEigeneFrei), partner.KarteEigeneFrei
            ? Uebersetzung.Text("{0} sieht eure Fahrer nicht mehr auf der Karte.", partner.Name)
            : partner.KartePartnerFrei
                ? Uebersetzung.Text("Ihr seht euch jetzt gegenseitig mit {0} auf der Karte.", partner.Name)
                : Uebersetzung.Text("Ihr habt für {0} zugestimmt. Stimmt {0} auch zu, seht ihr euch auf der Karte.", partner.Name));
    }

    /// <summary>
    /// Unlike TueAnteilAsync, this reloads all three areas, sets the success text only after the
    /// reloads succeed, and resets Laedt in finally.
    /// </summary>
    private async Task TueAsync(Func<Task> tue, string erfolg)
    {
        if (!DarfVerwalten) return;
        Laedt = true;
        Meldung = "";
        Fehler = "";
        try
        {
            await tue();
            var lage = await _api.PartnerlageAsync();
            Uebernimm(lage);
            await HoleWaehlbareAsync();
            await LadeGeteiltAsync();
            Meldung = erfolg;
        }
        catch (Exception ex) { Fehler = Klartext(ex); }
        finally { Laedt = false; }
    }

    /// <summary>
    /// Klammert den Anteil zwischen Null und Hundert.
    /// </summary>
    public static int BegrenzeAnteil(int wert) => Math.Clamp(wert, 0, 100);

    /// <summary>
    /// Liest den Anteil aus dem Feld; ist er nicht lesbar, gilt StandardAnteil.
    /// </summary>
    public static bool LeseAnteil(string eingabe, out int anteil)
    {
        // Null is read as empty. "150" returns true with the value 100, "-5" returns true with 0,
        // and "abc" returns false with StandardAnteil, which is 30.
        bool gelesen = int.TryParse((eingabe ?? "").Trim(), out var wert);
        anteil = gelesen ? BegrenzeAnteil(wert) : StandardAnteil;
        return gelesen;
    }

    /// <summary>
    /// Gives the chip label for each kind of item that can be shared; a value not listed gets "".
    /// </summary>
    public static string Arttext(Teilart art) => art switch
    {
        Teilart.Tour => Uebersetzung.Text("Tour"),
        Teilart.Frachtmarkt => Uebersetzung.Text("Frachtmarkt"),
        Teilart.Trailer => Uebersetzung.Text("Trailer"),
        Teilart.Lkw => Uebersetzung.Text("Lkw"),
        _ => ""
    };

    /// <summary>
    /// Gives the chip label for each party that can pay for damage; a value not listed gets "".
    /// </summary>
    public static string Schadentext(Schadenzahler zahler) => zahler switch
    {
        Schadenzahler.Besitzer => Uebersetzung.Text("Besitzer"),
        Schadenzahler.Geber    => Uebersetzung.Text("Fahrer-Spedition"),
        Schadenzahler.Fahrer   => Uebersetzung.Text("Fahrer"),
        _ => ""
    };

    /// <summary>
    /// Ob der Reiter für geteilte Touren erscheint.
    /// </summary>
    public static bool ZeigtReiter(Teilenlage lage) => lage is { Aktiv: true };

    public bool IstPartnerReiter => !IstGeteilt;

    public bool KeinGeteiltEingehend => GeteiltEingehend.Count == 0;
    public bool KeinGeteiltAusgehend => GeteiltAusgehend.Count == 0;

    [RelayCommand]
    private void ZeigePartner() => IstGeteilt = false;

    /// <summary>
    /// The tab opens only when ZeigeGeteiltReiter allows it; otherwise IstGeteilt is set to false.
    /// </summary>
    [RelayCommand]
    private void ZeigeGeteilt() => IstGeteilt = ZeigeGeteiltReiter;

    /// <summary>
    /// Lädt die geteilten Touren in beide Richtungen.
    /// </summary>
    private async Task LadeGeteiltAsync()
    {
        // There is no catch here; LadeAsync, TueAsync, TueGeteiltAsync and LadeGeteiltStillAsync
        // handle the exceptions.
        var lage = await _api.GeteiltLageAsync();
        UebernimmGeteilt(lage);
    }

    private void UebernimmGeteilt(Teilenlage lage)
    {
        // An inactive sharing state hides the tab, then moves the view off it and closes the form.
        ZeigeGeteiltReiter = ZeigtReiter(lage);
        if (!ZeigeGeteiltReiter)
        {
            // Ohne Reiter bleibt die Ansicht nicht auf ihm stehen.
            IstGeteilt = false;
            TeilenOffen = false;
        }

        // DarfTeilen is read once per card when the card is built, so a change of rights reaches
        // the cards only on the next reload.
        Fuelle(GeteiltEingehend, lage.Eingehend.Select(tour => new GeteiltekarteViewModel(tour, DarfTeilen)).ToList());
        Fuelle(GeteiltAusgehend, lage.Ausgehend.Select(tour => new GeteiltekarteViewModel(tour, DarfTeilen)).ToList());
        OnPropertyChanged(nameof(KeinGeteiltEingehend));
        OnPropertyChanged(nameof(KeinGeteiltAusgehend));
    }

    public void AufGeteilt()
    {
        // Both refreshes start without being awaited and run side by side, and each stores its own
        // error in Fehler.
        _ = LadeGeteiltStillAsync();
        _ = LadeAnteileAsync();
    }

    private async Task LadeGeteiltStillAsync()
    {
        try { await LadeGeteiltAsync(); }
        catch (Exception ex) { Fehler = Klartext(ex); }
    }

    /// <summary>Wie TueAsync, lädt danach aber nur die geteilten Touren.</summary>
    private async Task TueGeteiltAsync(Func<Task> tue, string erfolg)
    {
        Laedt = true;
        Meldung = "";
        Fehler = "";
        try
        {
            await tue();
            // Only the shared lists reload, so the partner nodes and the selection stay untouched.
            await LadeGeteiltAsync();
            Meldung = erfolg;
        }
        catch (Exception ex) { Fehler = Klartext(ex); }
        finally { Laedt = false; }
    }

    [RelayCommand]
    private async Task NimmGeteiltAnAsync(GeteiltekarteViewModel karte)
    {
        // Welcher Fahrer soll fahren? – bei mehreren Partnerfahrern muss einer gewählt sein;
        // der einzelne wird unbemerkt mitgeschickt.
        int? fahrerId = karte.Fahrer.Count switch
        {
            0 => null,
            1 => karte.Fahrer[0].Id,
            _ => karte.GewaehlterFahrer?.Id,
        };
        // Several drivers with none picked stop the call before anything reaches the server.
        if (karte.Fahrer.Count > 1 && fahrerId is null)
        {
            Meldung = "";
            Fehler = Uebersetzung.Text("Wähl zuerst den Fahrer, der die Tour fährt.");
            return;
        }
        await TueGeteiltAsync(() => _api.NimmGeteiltAnAsync(karte.Tour.Id, new Teilantwort(fahrerId)), Uebersetzung.Text("Tour \"{0}\" angenommen.", karte.Titel));
    }

    [RelayCommand]
    private Task LehneGeteiltAbAsync(GeteiltekarteViewModel karte)
    {
        return TueGeteiltAsync(() => _api.LehneGeteiltAbAsync(karte.Tour.Id), Uebersetzung.Text("Tour \"{0}\" abgelehnt.", karte.Titel));
    }

    [RelayCommand]
    private Task ZieheGeteiltZurueckAsync(GeteiltekarteViewModel karte)
    {
        return TueGeteiltAsync(() => _api.ZieheGeteiltZurueckAsync(karte.Tour.Id), Uebersetzung.Text("Tour \"{0}\" zurückgezogen.", karte.Titel));
    }

    public bool KeineQuellen => SichtbareQuellen.Count == 0;

    public bool KeinePartnerfahrer => Partnerfahrer.Count == 0;

    public string Anteilhinweis => Uebersetzung.Text("Anteil für den Partner");

    private async Task LadePartnerfahrerAsync(Partnerzeile? partner)
    {
        // The list is emptied at once, so the previous partner's drivers are not shown while the
        // new ones load.
        Fuelle(Partnerfahrer, Array.Empty<Teilfahrer>());
        OnPropertyChanged(nameof(KeinePartnerfahrer));
        if (partner is null) return;
        try
        {
            var fahrer = await _api.PartnerfahrerAsync(partner.Id);
            // A reply for a partner that is no longer selected is dropped, so a late response
            // cannot overwrite the current list.
            if (GewaehlterTeilpartner?.Id != partner.Id) return;
            Fuelle(Partnerfahrer, fahrer.Select(eintrag => new Teilfahrer(eintrag)).ToList());
            OnPropertyChanged(nameof(KeinePartnerfahrer));
        }
        catch (Exception ex) { Fehler = Klartext(ex); }
    }

    private async Task BereiteTeilenVorAsync()
    {
        // Each opening resets the form to kind Tour, damage paid by the owner, a share of 30 and
        // no source; the earlier partner is kept, or else the first one is taken.
        _teilart = Teilart.Tour;
        _schadenzahler = Schadenzahler.Besitzer;
        // One chip is made per enum value, with only the current choice marked.
        Fuelle(Arten, Enum.GetValues<Teilart>().Select(art => new Teiloption((int)art, Arttext(art), art == _teilart)).ToList());
        Fuelle(Schadenoptionen, Enum.GetValues<Schadenzahler>().Select(zahler => new Teiloption((int)zahler, Schadentext(zahler), zahler == _schadenzahler)).ToList());
        AnteilText = StandardAnteil.ToString();
        GewaehlteQuelle = null;
        GewaehlterTeilpartner ??= Partner.FirstOrDefault();
        try
        {
            _quellen.Clear();
            _quellen.AddRange(await _api.TeilbarAsync());
            SiebeQuellen();
        }
        catch (Exception ex) { Fehler = Klartext(ex); }
    }

    /// <summary>
    /// Zeigt nur die Quellen der gewählten Art.
    /// </summary>
    private void SiebeQuellen()
    {
        Fuelle(SichtbareQuellen, _quellen.Where(quelle => quelle.Art == _teilart).ToList());
        // A source that does not belong to the new kind is deselected, so a trailer cannot be sent
        // as a tour.
        if (GewaehlteQuelle is not null && !SichtbareQuellen.Contains(GewaehlteQuelle)) GewaehlteQuelle = null;
        OnPropertyChanged(nameof(KeineQuellen));
    }

    [RelayCommand]
    private void KlappTeilen()
    {
        Meldung = "";
        Fehler = "";
        TeilenOffen = !TeilenOffen;
    }

    [RelayCommand]
    private void WaehleArt(Teiloption option)
    {
        // Wert holds the int value of the enum that BereiteTeilenVorAsync stored in the chip.
        _teilart = (Teilart)option.Wert;
        foreach (var wahl in Arten) wahl.IstGewaehlt = wahl.Wert == option.Wert;
        SiebeQuellen();
    }

    [RelayCommand]
    private void WaehleSchaden(Teiloption option)
    {
        _schadenzahler = (Schadenzahler)option.Wert;
        foreach (var wahl in Schadenoptionen) wahl.IstGewaehlt = wahl.Wert == option.Wert;
    }

    [RelayCommand]
    private async Task SendeTeilenAsync()
    {
        // SendetTeilen blocks a second send while the first request is still running.
        if (!DarfTeilen || SendetTeilen) return;
        Meldung = "";
        Fehler = "";

        if (GewaehlterTeilpartner is not { } partner) { Fehler = Uebersetzung.Text("Wähl zuerst einen Partner."); return; }
        if (GewaehlteQuelle is not { } quelle) { Fehler = Uebersetzung.Text("Wähl zuerst, was geteilt werden soll."); return; }
        if (!LeseAnteil(AnteilText, out var anteil)) { Fehler = Uebersetzung.Text("Der Anteil muss eine Zahl von 0 bis 100 sein."); return; }
        // The field is rewritten with the clamped value, so "250" becomes "100".
        AnteilText = anteil.ToString();

        // The checked partner drivers are sent; an empty list is passed on as is.
        var fahrerIds = Partnerfahrer.Where(fahrer => fahrer.IstGewaehlt).Select(fahrer => fahrer.Id).ToList();
        // FahrzeugId goes out as AnhaengerId only for Trailer and as LkwId only for Lkw; for every
        // other kind both are null.
        var anfrage = new Teilanfrage(partner.Id, quelle.FahrauftragId, quelle.AngebotId, _teilart, anteil, _schadenzahler, fahrerIds,
            AnhaengerId: _teilart == Teilart.Trailer ? quelle.FahrzeugId : null,
            LkwId: _teilart == Teilart.Lkw ? quelle.FahrzeugId : null);

        SendetTeilen = true;
        await TueGeteiltAsync(async () =>
        {
            await _api.TeileAsync(anfrage);
            // The form closes inside the action, so it closes only after TeileAsync returned
            // without an exception.
            TeilenOffen = false;
        }, Uebersetzung.Text("\"{0}\" ist an {1} raus.", quelle.Titel, partner.Name));
        SendetTeilen = false;
    }

    /// <summary>
    /// Known ApiException codes get a fixed text and unknown codes show the server's message; any
    /// other exception gets a generic retry text.
    /// </summary>
    internal static string Klartext(Exception ex) => ex is ApiException api ? api.Code switch
    {
        "schon_partner" => Uebersetzung.Text("Ihr seid bereits Partner."),
        "schon_gefragt" => Uebersetzung.Text("Es läuft schon eine Anfrage zwischen euch."),
        "eigene_spedition" => Uebersetzung.Text("Mit der eigenen Spedition geht das nicht."),
        "no_company" => Uebersetzung.Text("Du gehörst zu keiner Spedition."),
        "vorschlag_offen" => Uebersetzung.Text("Es ist schon ein Vorschlag offen."),
        "schon_vereinbart" => Uebersetzung.Text("Dieser Satz ist schon vereinbart."),
        "summe_eigene" => Uebersetzung.Text("Damit wärt ihr zusammen über {0} % Partneranteile.", Partneranteilregeln.HoechsteSumme),
        "summe_partner" => Uebersetzung.Text("Der Partner käme damit über {0} % Partneranteile.", Partneranteilregeln.HoechsteSumme),
        "anteil_geaendert" => Uebersetzung.Text("Der Stand hat sich geändert. Schau dir den Anteil noch einmal an."),
        _ => api.Message
    } : Uebersetzung.Text("Das hat nicht geklappt. Versuch es gleich noch einmal.");
}
