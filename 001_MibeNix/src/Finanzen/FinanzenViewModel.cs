/*
 * Sets up the finance view model: its services, a statement cache per account, the selectable
 * accounts with their stacked cards, the paging of booked days, and the reaction to a changed
 * selection. The constructor subscribes to the session event and to the optional driving-service
 * event, and Verlasse must unsubscribe both. BaueKonten lists the private account plus the company
 * accounts the rights allow, lays a card for each and reselects the previous account.
 * OnGewaehltesKontoChanged then reorders the cards, refreshes the company-dependent loads, and
 * shows the statement from memory or fetches it. Rights for an account of the other company come
 * from a resumed login of that company.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;
using MibeNix.Spedition;

namespace MibeNix.Finanzen;

public sealed partial class FinanzenViewModel : ObservableObject, ISeitenabschied
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly IZwischenablage? _ablage;
    private readonly Fahrtdienst? _dienst;
    /// <summary>Der Kontext der Oberfläche beim Anlegen; dort dürfen die Stände neu gesetzt werden.</summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;
    /// <summary>
    /// Starts as the empty statement, so Rechne can read it before any load.
    /// </summary>
    private Kontoauszug _auszug = Kontoauszug.Leer;
    // Stände je Konto, zwischengespeichert: das Fächer zeigt die anderen Konten
    // mit ihrem letzten Stand, statt sie kurz leer stehen zu lassen.
    private readonly Dictionary<(Kontoart, Firmenart?), Kontoauszug> _auszuege = new();
    /// <summary>
    /// Every recipient from the server; FuellEmpfaenger filters out the source IBAN.
    /// </summary>
    private Empfaenger[] _alleEmpfaenger = [];
    /// <summary>
    /// Permission bits in the other company. This is null when the login cannot switch, has no
    /// company there, or the lookup failed.
    /// </summary>
    private long? _andereRechte;
    /// <summary>
    /// The company whose credits were last requested; compared on account change to skip a second
    /// fetch.
    /// </summary>
    private Firmenart? _krediteFuer;
    /// <summary>
    /// The company whose recipients were last requested; used the same way.
    /// </summary>
    private Firmenart? _empfaengerFuer;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(DarfUeberweisen), nameof(Ueberweisungskopf),
        nameof(Zeichen))]
    private Kontowahl? _gewaehltesKonto;

    /// <summary>Das Konto, dessen Auszug gerade angezeigt wird.</summary>
    private Kontowahl? _geladen;

    /// <summary>
    /// The clipboard and the driving service are optional; without the service, cash events trigger
    /// no reload.
    /// </summary>
    public FinanzenViewModel(ApiClient api, SessionState sitzung, IZwischenablage? ablage = null, Fahrtdienst? dienst = null)
    {
        _api = api;
        _sitzung = sitzung;
        _ablage = ablage;
        // Eine Buchung auf der Kasse (Ablieferung, Strafe, Überweisung) holt die Stände neu.
        _dienst = dienst;
        if (_dienst is not null)
            _dienst.SpeditionskasseGeaendert += AufKasse;
        _sitzung.Changed += AufRechte;
        Steuer = new Steuerbereich(api);
        Versicherung = new Versicherungsbereich(api);
        Werbung = new Werbebereich(api);
        Verlauf = new Verlaufsbereich(api);
        BaueMonate();
    }

    /// <summary>
    /// Must be called when the page is left. It cancels a running IBAN lookup and removes both
    /// handlers, which would otherwise keep this instance reachable from the session and the
    /// service.
    /// </summary>
    public void Verlasse()
    {
        BeendeErkennung();
        if (_dienst is not null)
            _dienst.SpeditionskasseGeaendert -= AufKasse;
        _sitzung.Changed -= AufRechte;
    }

    /// <summary>
    /// The event arrives on the hub's thread; the reload is posted to the context captured at
    /// construction, because the bound collections may only be touched there.
    /// </summary>
    private void AufKasse()
    {
        void Hole()
        {
            _ = LadeAsync();
            _ = HoleAndereKartenAsync();
        }
        // Without a captured context, the reload runs directly on the calling thread.
        if (_oberflaeche is null)
            Hole();
        else
            _oberflaeche.Post(_ => Hole(), null);
    }

    // ---- Rechte der Konten ----

    /// <summary>Das Fächer neu aufsetzen, wenn sich die Anmeldung ändert.</summary>
    private void AufRechte()
    {
        BaueKonten();
        OnPropertyChanged(nameof(DarfUeberweisen));
        OnPropertyChanged(nameof(DarfSteuer));
        OnPropertyChanged(nameof(ZeigeSteuer));
        OnPropertyChanged(nameof(ZeigeVersicherung));
        OnPropertyChanged(nameof(ZeigeWerbung));
        OnPropertyChanged(nameof(DarfLohntag));
        if (ZeigeSteuer && GewaehltesKonto is { } steuerkonto)
            Steuer.ZeigeAsync(steuerkonto.Spiel == "ATS", steuerkonto.Firma);
        // The balance is fetched again, since the rights may have changed which accounts are
        // visible.
        _ = LadeAsync();
    }

    /// <summary>
    /// The key leaves out the game, so the ETS2 and ATS accounts of one company share a cached
    /// statement and a card balance.
    /// </summary>
    private static (Kontoart, Firmenart?) Schluessel(Kontowahl konto) => (konto.Art, konto.Firma);

    /// <summary>Die aktive Firma der Anmeldung.</summary>
    private Firmenart AktiveFirma => _sitzung.User?.Firmenart ?? Firmenart.Spedition;

    private bool Darf(Recht recht) => Darf(GewaehltesKonto?.Firma, recht);

    /// <summary>Gehört das Konto dem anderen Unternehmen, gelten die dort mitgebrachten
    /// Rechte (aus <see cref="HoleAndereFirmaAsync"/>), sonst die der eigenen Anmeldung.</summary>
    private bool Darf(Firmenart? firma, Recht recht)
    {
        // An account of the active company, or one with no company, uses the session's rights. The
        // other company uses _andereRechte, and without them every right is denied.
        if (firma is { } konkret && konkret != AktiveFirma)
            return _andereRechte is { } rechte && Rechtekatalog.Erlaubt(rechte, recht);
        return _sitzung.Darf(recht);
    }

    /// <summary>
    /// A company account is queried through _api.Fuer for its company; the private account through
    /// the default client.
    /// </summary>
    private ApiClient Api(Kontowahl konto) => konto.Firma is { } firma ? _api.Fuer(firma) : _api;

    /// <summary>Die Anmeldung, unter der das ausgewählte Konto abgefragt wird,
    /// oder — ohne Auswahl — die eigene.</summary>
    private ApiClient KontoApi => GewaehltesKonto is { } konto ? Api(konto) : _api;

    /// <summary>Der Stand eines Kontos: das eigene gehört der Anmeldung, ein
    /// fremdes holt die Spedition selbst.</summary>
    private Task<Kontoauszug> HoleAuszugAsync(Kontowahl konto) => konto.Art == Kontoart.Privat
        ? _api.EigenesKontoAsync()
        : Api(konto).SpeditionskontoAsync();

    /// <summary>Die Rechte im anderen Unternehmen, aus der dort fortgesetzten
    /// Anmeldung; der Inhaber darf alles.</summary>
    private async Task HoleAndereFirmaAsync()
    {
        // Reset first, so a failed or absent lookup leaves no rights from an earlier run.
        _andereRechte = null;
        if (_sitzung.User is { KannUmschalten: true })
        {
            // The other company is the one that is not active.
            var andere = AktiveFirma == Firmenart.Spedition
                ? Firmenart.Busunternehmen
                : Firmenart.Spedition;
            try
            {
                var anderes = await _api.Fuer(andere).ResumeSessionAsync();
                var firmanId = andere == Firmenart.Busunternehmen
                    ? anderes.BusunternehmenId : anderes.SpeditionId;
                // The resumed login must belong to a company of the matching kind there; otherwise
                // the rights stay null.
                if (anderes.CompanyId != firmanId)
                    return;                                  // dort ohne Unternehmen
                // An owner gets the full catalogue; everyone else gets the permissions of that
                // login.
                _andereRechte = anderes.IsOwner
                    ? Rechtekatalog.Alle
                    : anderes.Permissions;
            }
            catch (ApiException)
            {
                _andereRechte = null;
            }
        }
    }

    /// <summary>Alle Tage des Zeitraums mit ihren Buchungen, neueste zuerst.</summary>
    public ObservableCollection<Buchungstag> Tage { get; } = [];
    public ObservableCollection<Kontowahl> Konten { get; } = [];

    // ----- Kontofächer: beschriftete Karten, vor und zurück -----

    /// <summary>Die Karten, im Stapel wie ein Fächer: die vorderste überdeckt
    /// die anderen.</summary>
    public ObservableCollection<Kontokarte> Karten { get; } = [];
    /// <summary>
    /// The stack fans out only when there is more than one card.
    /// </summary>
    public bool Faecherbar => Karten.Count > 1;

    /// <summary>Die Reihenfolge der Karten von vorn nach hinten; die gewählte
    /// tauscht den Platz mit der vordersten.</summary>
    private readonly List<Kontowahl> _reihenfolge = [];

    /// <summary>
    /// The private account comes first. Next come the ETS2 and ATS freight accounts, if the session
    /// has a freight company and bookkeeping rights there. Last comes one ETS2 bus account, under
    /// the same condition for the bus company.
    /// </summary>
    private void BaueKonten()
    {
        var vorher = GewaehltesKonto;
        var user = _sitzung.User;
        Konten.Clear();
        Konten.Add(new Kontowahl(user?.Anzeigename ?? Uebersetzung.Text("Mein Konto"), Kontoart.Privat, null, null));
        if (user?.SpeditionName is { Length: > 0 } spedition
            && Darf(Firmenart.Spedition, Recht.Finanzbuchhaltung))
        {
            Konten.Add(new Kontowahl(spedition + " · Euro Truck Simulator 2", Kontoart.Speditionskonto, "ETS2", Firmenart.Spedition));
            Konten.Add(new Kontowahl(spedition + " · American Truck Simulator", Kontoart.Speditionskonto, "ATS", Firmenart.Spedition));
        }
        if (user?.BusunternehmenName is { Length: > 0 } bus
            && Darf(Firmenart.Busunternehmen, Recht.Finanzbuchhaltung))
            Konten.Add(new Kontowahl(bus + " · Euro Truck Simulator 2", Kontoart.Speditionskonto, "ETS2", Firmenart.Busunternehmen));

        Karten.Clear();
        LegeKarten(Konten.Where(konto => konto.Art == Kontoart.Privat), user?.Anzeigename);
        LegeKarten(Konten.Where(konto => konto.Firma == Firmenart.Spedition), user?.SpeditionName);
        LegeKarten(Konten.Where(konto => konto.Firma == Firmenart.Busunternehmen), user?.BusunternehmenName);

        // The earlier account is found again by kind, game and company because the list holds
        // newly built entries; if it is gone, the private account at index 0 is chosen.
        GewaehltesKonto = Konten.FirstOrDefault(konto => konto.Art == vorher?.Art
            && konto.Spiel == vorher?.Spiel
            && konto.Firma == vorher?.Firma) ?? Konten[0];
        // Called here as well, because the setter above raises no change when the found entry
        // equals the previous one.
        OrdneKarten();
        OnPropertyChanged(nameof(Faecherbar));
        OnPropertyChanged(nameof(DarfSpeditionskonto));
    }

    private void LegeKarten(IEnumerable<Kontowahl> konten, string? inhaber)
    {
        foreach (var konto in konten)
        {
            var karte = new Kontokarte(konto, inhaber ?? "") { Faecherbar = Konten.Count > 1 };
            // A cached statement lets the new card show its last balance straight away.
            if (_auszuege.TryGetValue(Schluessel(konto), out var auszug))
                karte.Uebernimm(auszug);
            Karten.Add(karte);
        }
    }

    private void OrdneKarten()
    {
        // Accounts without a card are dropped and new ones are appended at the back, so the
        // existing order survives a rebuild.
        _reihenfolge.RemoveAll(wahl => Karten.All(karte => karte.Wahl != wahl));
        foreach (var karte in Karten)
        {
            if (!_reihenfolge.Contains(karte.Wahl))
                _reihenfolge.Add(karte.Wahl);
        }

        var stelle = GewaehltesKonto is null ? -1 : _reihenfolge.IndexOf(GewaehltesKonto);
        // The selected card swaps places with the front one instead of moving to the front, so the
        // other cards keep their places: with order A B C D and C chosen, the order becomes C B A
        // D.
        if (stelle > 0)
            (_reihenfolge[0], _reihenfolge[stelle]) = (_reihenfolge[stelle], _reihenfolge[0]);

        for (var rang = 0; rang < _reihenfolge.Count; rang++)
        {
            var wahl = _reihenfolge[rang];
            var karte = Karten.First(eintrag => eintrag.Wahl == wahl);
            karte.Gewaehlt = karte.Wahl == GewaehltesKonto;
            karte.Rang = rang;
            // The front card gets layer 10 and offset 0. Each further card is one layer lower and
            // 14 further along, so rank 2 has layer 8 and offset 28.
            karte.Ebene = 10 - rang;
            karte.Ruheversatz = rang * 14;
            karte.RuheversatzY = 0d;
        }
    }

    [RelayCommand]
    private void WaehleKarte(Kontokarte? karte)
    {
        if (karte is not null)
            GewaehltesKonto = karte.Wahl;
    }

    private void UebernimmStaende(Kontowahl konto, Kontoauszug auszug)
    {
        _auszuege[Schluessel(konto)] = auszug;
        foreach (var karte in Karten.Where(k => Schluessel(k.Wahl) == Schluessel(konto)))
            karte.Uebernimm(auszug);
    }

    /// <summary>Die Stände der übrigen Konten für das Fächer.</summary>
    private async Task HoleAndereKartenAsync()
    {
        // One fetch per key, so two cards of a company share one request. The selected account's
        // key is skipped because LadeAsync fetches that one.
        var andere = Konten
            .Where(konto => GewaehltesKonto is null || Schluessel(konto) != Schluessel(GewaehltesKonto))
            .DistinctBy(Schluessel)
            .ToList();
        foreach (var konto in andere)
        {
            try
            {
                var auszug = await HoleAuszugAsync(konto);
                UebernimmStaende(konto, auszug);
            }
            catch (ApiException)
            {
                // A failed fetch blanks the balance text on the affected cards.
                foreach (var karte in Karten.Where(k => Schluessel(k.Wahl) == Schluessel(konto)))
                    karte.Standtext = "";
            }
        }
    }

    // ----- Sichtbare Tage, seitenweise -----

    private const int Seitengroesse = 40;
    /// <summary>
    /// The number of bookings shown, starting with one page of 40.
    /// </summary>
    private int _sichtbar = Seitengroesse;
    /// <summary>
    /// Collapsed days are kept by date across rebuilds, so a collapsed day stays collapsed after
    /// recomputing or paging.
    /// </summary>
    private readonly HashSet<DateTime> _zugeklappt = [];

    /// <summary>Die gezeigten Tage, höchstens so viele Buchungen, wie schon
    /// aufgeblättert sind.</summary>
    public ObservableCollection<Buchungstag> SichtbareTage { get; } = [];

    [ObservableProperty]
    private bool _hatMehr;

    [ObservableProperty]
    private string _mehrtext = "";

    private void MerkeKlappe(Buchungstag tag)
    {
        if (tag.Zu)
            _zugeklappt.Add(tag.Tag.Date);
        else
            _zugeklappt.Remove(tag.Tag.Date);
    }

    [RelayCommand]
    private void ZeigeMehr()
    {
        _sichtbar += Seitengroesse;
        BaueSichtbare();
    }

    /// <summary>
    /// Walks the days newest first and shows whole days until the booking budget runs out. A day
    /// larger than the rest is cut to the rest and keeps its full list in Ganzer. With a budget of
    /// 40 and days of 25 and 30 bookings, the first day shows fully and the second shows 15.
    /// </summary>
    private void BaueSichtbare()
    {
        var stelle = 0;
        var rest = _sichtbar;
        foreach (var tag in Tage)
        {
            if (rest <= 0)
                break;
            var sichtbar = tag.Buchungen.Count > rest
                ? new Buchungstag
                {
                    Tag = tag.Tag,
                    Buchungen = [.. tag.Buchungen.Take(rest)],
                    Ganzer = tag.Buchungen,
                }
                : tag;
            sichtbar.Zu = _zugeklappt.Contains(tag.Tag.Date);
            sichtbar.Umgeklappt = MerkeKlappe;
            LegeTag(stelle++, sichtbar);
            rest -= tag.Buchungen.Count;
        }
        while (SichtbareTage.Count > stelle)
            SichtbareTage.RemoveAt(SichtbareTage.Count - 1);

        // With 100 bookings and 40 visible, 60 remain, and the link offers the next 40 of 60.
        var offen = Math.Max(0, Buchungszahl - _sichtbar);
        HatMehr = offen > 0;
        Mehrtext = Uebersetzung.Text("Weitere {0} von {1} anzeigen", Math.Min(offen, Seitengroesse), offen);
    }

    /// <summary>
    /// An equal entry found from this position on is moved rather than replaced, so unchanged days
    /// keep their UI element; only new content is inserted.
    /// </summary>
    private void LegeTag(int stelle, Buchungstag neu)
    {
        var alt = SichtbareTage.Skip(stelle).FirstOrDefault(tag => Gleich(tag, neu));
        if (alt is null)
        {
            SichtbareTage.Insert(stelle, neu);
            return;
        }
        var bisher = SichtbareTage.IndexOf(alt);
        if (bisher != stelle)
            SichtbareTage.Move(bisher, stelle);
        alt.Zu = neu.Zu;
        alt.Umgeklappt = MerkeKlappe;
    }

    /// <summary>
    /// Two days are equal when the date, the shown bookings and the full bookings all match in
    /// order; a day that is cut differently counts as new.
    /// </summary>
    private static bool Gleich(Buchungstag alt, Buchungstag neu) =>
        alt.Tag == neu.Tag
        && alt.Buchungen.Select(z => z.Buchung).SequenceEqual(neu.Buchungen.Select(z => z.Buchung))
        && (alt.Ganzer ?? alt.Buchungen).Select(z => z.Buchung)
            .SequenceEqual((neu.Ganzer ?? neu.Buchungen).Select(z => z.Buchung));

    partial void OnGewaehltesKontoChanged(Kontowahl? value)
    {
        if (value is null)
            return;
        OrdneKarten();
        // Credits are fetched again only when the company differs from the last one requested.
        if (value.Firma is { } firma && firma != _krediteFuer)
            _ = HoleKrediteAsync();
        if (EmpfaengerFirma != _empfaengerFuer)
            _ = HoleEmpfaengerAsync();
        AktualisiereAbsender();
        StarteErkennung();
        OnPropertyChanged(nameof(DarfSpeditionskonto));
        OnPropertyChanged(nameof(DarfSteuer));
        OnPropertyChanged(nameof(DarfLeihen));
        OnPropertyChanged(nameof(ZeigeKredit));
        OnPropertyChanged(nameof(LaufenderKredit));
        OnPropertyChanged(nameof(HatLaufendenKredit));
        OnPropertyChanged(nameof(Kredithinweis));
        OnPropertyChanged(nameof(KannLeihen));
        OnPropertyChanged(nameof(ZeigeLebenskosten));
        OnPropertyChanged(nameof(ZeigeSteuer));
        OnPropertyChanged(nameof(ZeigeVersicherung));
        OnPropertyChanged(nameof(ZeigeWerbung));
        OnPropertyChanged(nameof(DarfLohntag));
        if (ZeigeSteuer)
            Steuer.ZeigeAsync(value.Spiel == "ATS", value.Firma);
        if (ZeigeVersicherung)
            Versicherung.ZeigeAsync(value.Spiel == "ATS", value.Firma);
        if (ZeigeWerbung)
            Werbung.ZeigeAsync(value.Spiel == "ATS", value.Firma);
        // The history gets the game only for a company account with bookkeeping rights; otherwise
        // it gets null.
        Verlauf.ZeigeAsync(value.Art == Kontoart.Speditionskonto && DarfSpeditionskonto ? value.Spiel : null, value.Firma);

        OnPropertyChanged(nameof(ZeigeMonate));
        // Months exist only for company accounts, so a chosen month is cleared for any other
        // account. For another company account, the chosen month is fetched again under that
        // account.
        if (!ZeigeMonate)
            GewaehlterMonat = null;
        else if (GewaehlterMonat is not null)
        {
            _monatsbuchungen = null;
            _ = HoleMonatAsync();
        }

        // Same key as the loaded statement, for example a switch between a company's ETS2 and ATS
        // cards. Only a recomputation is needed, because the statement covers both games.
        if (_geladen is { } geladen && Schluessel(geladen) == Schluessel(value))
        {
            Rechne();
            return;
        }
        // A cached statement is shown as it is; this change does not refresh it.
        if (_auszuege.TryGetValue(Schluessel(value), out var auszug))
        {
            Zeige(auszug);
            return;
        }
        _ = LadeAsync();
    }

    /// <summary>
    /// Without a selected account, the active company's bookkeeping right decides.
    /// </summary>
    public bool DarfSpeditionskonto => Darf(GewaehltesKonto?.Firma
        ?? AktiveFirma, Recht.Finanzbuchhaltung);

    // ----- Steuer -----

    public Steuerbereich Steuer { get; }

    public bool DarfSteuer => Darf(Recht.SteuerErlaeutern);

    public bool ZeigeSteuer => DarfSteuer && GewaehltesKonto?.Art == Kontoart.Speditionskonto;

    // ----- Versicherungen -----

    public Versicherungsbereich Versicherung { get; }

    public bool ZeigeVersicherung =>
        Darf(Recht.VersicherungGestalten) && GewaehltesKonto?.Art == Kontoart.Speditionskonto;

    // ----- Werbung -----

    public Werbebereich Werbung { get; }

    public bool ZeigeWerbung =>
        Darf(Recht.WerbungSchalten) && GewaehltesKonto?.Art == Kontoart.Speditionskonto;

    /// <summary>Der übertragene Verlauf des gewählten Kontos.</summary>
    public Verlaufsbereich Verlauf { get; }

    /// <summary>Das Währungszeichen des gewählten Spiels.</summary>
    public string Zeichen => Waehrung.Zeichen(GewaehltesKonto?.Spiel);
}
