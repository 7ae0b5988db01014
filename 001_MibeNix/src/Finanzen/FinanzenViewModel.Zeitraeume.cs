/*
 * Computes what the finance view shows for the selected account: the balance, the income and
 * spending of a period or a chosen month, and the bookings grouped by day. It also drives the
 * transfer form with its live IBAN lookup and preview, the receipt, the credit line and the
 * deduction groups. HoleAsync fetches a statement, Zeige stores it, and Rechne derives every
 * figure from _auszug; changes to the period, month, account, amount or target IBAN feed back into
 * Rechne or AktualisiereVorschau. Several async loads compare the selection after their await with
 * the one they started with and drop a result that no longer matches. Derived properties are
 * refreshed by explicit OnPropertyChanged calls, so a new derived property must be added to the
 * matching notify list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MibeNix.Finanzen;

public sealed partial class FinanzenViewModel
{
    /// <summary>
    /// Each change recomputes all figures through OnZeitraumChanged. The four Ist flags are
    /// notified because they read this value.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeitraumName), nameof(IstHeute),
        nameof(IstWoche), nameof(IstMonat), nameof(IstAlles))]
    private Zeitraum _zeitraum = Zeitraum.Monat;

    // Ein gewählter Monat geht dem Zeitraum vor.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeitraumName), nameof(IstHeute),
        nameof(IstWoche), nameof(IstMonat), nameof(IstAlles))]
    private Monatswahl? _gewaehlterMonat;

    /// <summary>Der Name des gewählten Monats oder sonst des Zeitraums.</summary>
    public string ZeitraumName => GewaehlterMonat?.Name ?? Zeitraeume.Name(Zeitraum);

    /// <summary>
    /// Filled by BaueMonate from the constructor.
    /// </summary>
    public ObservableCollection<Monatswahl> Monate { get; } = [];
    /// <summary>
    /// The chosen month's bookings as fetched from the server. While this is null and a month is
    /// chosen, Rechne shows an empty list.
    /// </summary>
    private Buchung[]? _monatsbuchungen;

    /// <summary>
    /// Months can only be picked on a company account.
    /// </summary>
    public bool ZeigeMonate => GewaehltesKonto?.Art == Kontoart.Speditionskonto;

    /// <summary>Die Buchungen des gewählten Monats, abgefragt unter der Anmeldung
    /// des gewählten Speditionskontos und für dessen Spiel.</summary>
    private async Task HoleMonatAsync()
    {
        // The selection is captured before the await so the result can be checked against the
        // selection that is current when it arrives.
        var wahl = GewaehlterMonat;
        // Nothing is fetched without a chosen month, for a private account, or for an account
        // without a game.
        if (wahl is null || GewaehltesKonto is not { } konto
            || konto.Art != Kontoart.Speditionskonto || konto.Spiel is not { } band)
            return;
        try
        {
            // Queried under the login of the company that owns the account.
            var buchungen = await Api(konto).SpeditionsmonatAsync(wahl.Monat, band);
            // If another month or account was chosen during the request, the result is dropped, so
            // old bookings cannot overwrite the newer selection.
            if (wahl != GewaehlterMonat || konto != GewaehltesKonto)
                return;                          // überholt
            _monatsbuchungen = buchungen;
            // From here on Rechne uses the month's bookings instead of the period filter.
            Rechne();
        }
        catch (ApiException fehler)
        {
            // A failed month load leaves _monatsbuchungen null, so the month shows no bookings
            // next to the error.
            Fehler = Klartext(fehler);
        }
    }

    /// <summary>Die letzten zwölf Monate, der laufende zuerst.</summary>
    private void BaueMonate()
    {
        // Anchored at the start of the current UTC month. Since i runs from 0 to 11, the list
        // holds that month and the eleven before it; for a current month of March it runs back to
        // April of the previous year.
        var anfang = Steuerregeln.Monatsanfang(DateTime.UtcNow);
        for (var i = 0; i < 12; i++)
        {
            var monat = anfang.AddMonths(-i);
            Monate.Add(new Monatswahl(monat, Steuerregeln.Monatsname(monat)));
        }
    }

    /// <summary>
    /// As with the tab flags, setting false is ignored. Setting true clears the chosen month first,
    /// because a month takes precedence and this flag would otherwise stay false.
    /// </summary>
    public bool IstHeute
    {
        get => GewaehlterMonat is null && Zeitraum == Zeitraum.Heute;
        // Clearing the month recomputes once, and changing the period recomputes again if it
        // differs.
        set { if (value) { GewaehlterMonat = null; Zeitraum = Zeitraum.Heute; } }
    }

    public bool IstWoche
    {
        get => GewaehlterMonat is null && Zeitraum == Zeitraum.Woche;
        set { if (value) { GewaehlterMonat = null; Zeitraum = Zeitraum.Woche; } }
    }

    public bool IstMonat
    {
        get => GewaehlterMonat is null && Zeitraum == Zeitraum.Monat;
        set { if (value) { GewaehlterMonat = null; Zeitraum = Zeitraum.Monat; } }
    }

    public bool IstAlles
    {
        get => GewaehlterMonat is null && Zeitraum == Zeitraum.Alles;
        set { if (value) { GewaehlterMonat = null; Zeitraum = Zeitraum.Alles; } }
    }

    /// <summary>
    /// A period change recomputes from the statement already held; nothing is fetched.
    /// </summary>
    partial void OnZeitraumChanged(Zeitraum value) => Rechne();

    /// <summary>Ein gewählter Monat wird nachgeladen und in die Steuerübung übernommen.</summary>
    partial void OnGewaehlterMonatChanged(Monatswahl? value)
    {
        // Old month bookings are dropped at once. A new month therefore shows an empty list until
        // HoleMonatAsync has finished, and a cleared month falls back to the period filter.
        _monatsbuchungen = null;
        Rechne();
        if (value is null)
            return;
        // The tax practice area is handed the chosen month.
        Steuer.UebeMit(value.Monat);
        _ = HoleMonatAsync();
    }

    [ObservableProperty]
    private string _iban = "";

    /// <summary>
    /// Uses the C# field keyword, so SetProperty raises the change only when the value differs.
    /// </summary>
    public decimal Kontostand
    {
        get;
        set => SetProperty(ref field, value);
    }

    public decimal Einnahmen
    {
        get;
        set => SetProperty(ref field, value);
    }

    public decimal Ausgaben
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string Verfuegbartext => Uebersetzung.Text("Verfügbar: {0:N2} {1}", Kontostand, Zeichen);

    /// <summary>Anteil der Einnahmen an allem, was im Zeitraum geflossen ist.</summary>
    public double EinnahmenAnteil => Einnahmen + Ausgaben > 0 ? (double)(Einnahmen / (Einnahmen + Ausgaben)) : 0d;
    /// <summary>
    /// This is the same test EinnahmenAnteil uses to return 0 when nothing moved, which avoids
    /// dividing by zero; 300 in and 100 out give a share of 0.75.
    /// </summary>
    public bool HatBewegung => Einnahmen + Ausgaben > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(KeineBuchungen))] private int _buchungszahl;
    /// <summary>
    /// Laedt also serves as a busy lock: LadeAsync returns while it is set, and the lend and
    /// transfer conditions turn false.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannLeihen), nameof(KannUeberweisen))] private bool _laedt;
    [ObservableProperty] private string _fehler = "";

    /// <summary>
    /// Without a selected account the view behaves as for the private account.
    /// </summary>
    private Kontoart Konto => GewaehltesKonto?.Art ?? Kontoart.Privat;

    public bool KeineBuchungen => Buchungszahl == 0;

    public decimal Saldo => Einnahmen - Ausgaben;

    /// <summary>
    /// The private account may always transfer; a company account needs the transfer right in the
    /// company that owns it.
    /// </summary>
    public bool DarfUeberweisen => Konto == Kontoart.Privat || Darf(Recht.Ueberweisungen);

    /// <summary>Die Kopfzeile des Überweisungsteils mit dem Konto, von dem
    /// überwiesen wird.</summary>
    public string Ueberweisungskopf => GewaehltesKonto is { } wahl
        ? Uebersetzung.Text("Geld überweisen von: {0}", wahl.Name)
        : Uebersetzung.Text("Geld überweisen");

    public ObservableCollection<Empfaenger> Empfaenger { get; } = [];

    /// <summary>
    /// The card whose Wahl equals the selected account, or null if none does.
    /// </summary>
    public Kontokarte? AbsenderKarte => Karten.FirstOrDefault(karte => karte.Wahl == GewaehltesKonto);

    public string AbsenderKonto => GewaehltesKonto?.Name ?? "";
    /// <summary>
    /// Falls back to the account name when the card has no holder text.
    /// </summary>
    public string AbsenderInhaber => AbsenderKarte?.Inhaber is { Length: > 0 } inhaber ? inhaber : AbsenderKonto;
    public string AbsenderKurznummer => Kontokarte.Kurz(Iban);
    /// <summary>
    /// The bus check comes first, so a bus company account is never labelled as a freight account.
    /// </summary>
    public string AbsenderKartenart => AbsenderIstBus ? "Bus" : AbsenderIstPrivat ? "Privat" : "Spedition";
    public bool AbsenderIstBus => GewaehltesKonto?.Firma == Firmenart.Busunternehmen;
    public bool AbsenderIstPrivat => Konto == Kontoart.Privat;
    public bool AbsenderIstSpedition => !AbsenderIstBus && !AbsenderIstPrivat;
    public string Absenderart => AbsenderKarte?.Art ?? "";
    public string Absenderspiel => Waehrung.Normalisiere(GewaehltesKonto?.Spiel);
    public bool ZeigePrivatwarnung => AbsenderIstPrivat;
    public string Privatwarnung => Uebersetzung.Text("Das ist dein Privatkonto, nicht das Speditionskonto");

    public bool ErkennungLaeuft => ErkennungWartet;
    /// <summary>
    /// The order of checks sets precedence. A running lookup hides an older error or result, an
    /// error hides a result, no result yet gives an empty status, and an own account is checked
    /// before a found one.
    /// </summary>
    public string Erkennungsstatus => ErkennungWartet
        ? "laeuft"
        : Erkennungsfehler.Length > 0
            ? "fehler"
            : Pruefung is null
                ? ""
                : Pruefung.IstEigenes
                    ? "eigenes"
                    : Pruefung.Gefunden
                        ? "gefunden"
                        : "unbekannt";
    public bool ErkennungGruen => Erkennungsstatus == "gefunden";
    /// <summary>
    /// Own account, not found and error all show red; only a found account of someone else shows
    /// green.
    /// </summary>
    public bool ErkennungRot => Erkennungsstatus is "unbekannt" or "eigenes" or "fehler";
    /// <summary>
    /// The found text needs a result; if Pruefung is null, that case falls through to the empty
    /// default.
    /// </summary>
    public string Erkennungstext => Erkennungsstatus switch
    {
        "laeuft" => Uebersetzung.Text("Konto wird gesucht"),
        "fehler" => Erkennungsfehler,
        "eigenes" => Uebersetzung.Text("Das ist dein eigenes Konto"),
        "unbekannt" => Uebersetzung.Text("Konto nicht gefunden"),
        "gefunden" when Pruefung is { } pruefung =>
            Uebersetzung.Text("{0} · {1} · {2}", pruefung.Name, Inhaberart(pruefung.Art), Waehrung.Klarname(pruefung.Spiel)),
        _ => "",
    };

    /// <summary>
    /// Any kind other than the two company names is shown as a person.
    /// </summary>
    private static string Inhaberart(string art) => art switch
    {
        "Busunternehmen" => Uebersetzung.Text("Busunternehmen"),
        "Spedition" => Uebersetzung.Text("Spedition"),
        _ => Uebersetzung.Text("Person"),
    };

    /// <summary>
    /// Cancelling stops the pending delay or request of the previous lookup before its source is
    /// disposed.
    /// </summary>
    private void BeendeErkennung()
    {
        _erkennung?.Cancel();
        _erkennung?.Dispose();
        _erkennung = null;
    }

    private void StarteErkennung()
    {
        // Each call resets the lookup state, so an outdated result or error never stays next to a
        // new IBAN.
        BeendeErkennung();
        Pruefung = null;
        Erkennungsfehler = "";
        ErkennungWartet = false;
        // No request is sent for input that does not look like an IBAN, and the status then stays
        // empty.
        if (!Ueberweisungsregeln.IbanSiehtEchtAus(ZielIban))
            return;
        _erkennung = new CancellationTokenSource();
        ErkennungWartet = true;
        // The cleaned IBAN is sent. The token ties this run to the source that the next call will
        // cancel.
        _ = ErkenneAsync(Ueberweisungsregeln.SaeubereIban(ZielIban), _erkennung.Token);
    }

    private async Task ErkenneAsync(string iban, CancellationToken abbruch)
    {
        try
        {
            // The 400 ms wait debounces typing: each edit restarts the lookup, so only a pause of
            // that length reaches the server.
            await Task.Delay(400, abbruch);
            // Checked under the selected account's login, with its kind and game.
            var pruefung = await KontoApi.UeberweisungPruefenAsync(iban, Konto, GewaehltesKonto?.Spiel, abbruch);
            // A response that arrives after cancellation is thrown away, so it cannot overwrite
            // the state of a newer lookup.
            abbruch.ThrowIfCancellationRequested();
            Pruefung = pruefung;
            ErkennungWartet = false;
        }
        catch (OperationCanceledException)
        {
        }
        catch (ApiException fehler)
        {
            // A failure of a cancelled run is ignored for the same reason.
            if (abbruch.IsCancellationRequested)
                return;
            // Rate limiting gets its own message; any other code goes through Klartext.
            Erkennungsfehler = fehler.Code == "zu_viele_abfragen"
                ? Uebersetzung.Text("Zu viele Abfragen, bitte einen Moment warten.")
                : Klartext(fehler);
            ErkennungWartet = false;
        }
    }

    [ObservableProperty]
    private Empfaenger? _gewaehlterEmpfaenger;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Erkennungsstatus), nameof(Erkennungstext),
        nameof(ErkennungGruen), nameof(ErkennungRot))]
    private Ueberweisungspruefung? _pruefung;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Erkennungsstatus), nameof(Erkennungstext),
        nameof(ErkennungRot))]
    private string _erkennungsfehler = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Erkennungsstatus), nameof(Erkennungstext),
        nameof(ErkennungLaeuft))]
    private bool _erkennungWartet;
    /// <summary>
    /// Source of the lookup in flight; null when none is running.
    /// </summary>
    private CancellationTokenSource? _erkennung;

    /// <summary>
    /// Picking a saved recipient only fills the target IBAN, and the lookup then starts through
    /// OnZielIbanChanged. Clearing the choice leaves the typed IBAN as it is.
    /// </summary>
    partial void OnGewaehlterEmpfaengerChanged(Empfaenger? value)
    {
        if (value is not null)
            ZielIban = value.Iban;
    }

    /// <summary>
    /// Every edit of the target IBAN restarts the lookup.
    /// </summary>
    partial void OnZielIbanChanged(string value) => StarteErkennung();

    public ObservableCollection<Abzugsgruppenzeile> Abzugsgruppen { get; } = [];

    /// <summary>Der Beleg der gerade ausgeführten Überweisung.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatBeleg), nameof(BelegNummer),
        nameof(BelegZeit), nameof(BelegVon), nameof(BelegAn), nameof(BelegBetrag),
        nameof(BelegEmpfaengerBetrag), nameof(ZeigeBelegUmrechnung), nameof(BelegZweck),
        nameof(BelegStand))]
    private Ueberweisungsbeleg? _beleg;

    /// <summary>Die Rückmeldung unter dem »Überweisen«-Schalter.</summary>
    [ObservableProperty]
    private string _ueberweisungsmeldung = "";

    /// <summary>Der klappende Verlauf unter dem Schalter »Geld überweisen«.</summary>
    [ObservableProperty]
    private bool _ueberweisungOffen;

    /// <summary>
    /// Closing the receipt also folds the transfer area and closes the open sheet.
    /// </summary>
    [RelayCommand]
    private void SchliesseBeleg()
    {
        Beleg = null;
        Ueberweisungsmeldung = "";
        UeberweisungOffen = false;
        Blatt = "";
    }

    [RelayCommand]
    private void KlappUeberweisung() => UeberweisungOffen = !UeberweisungOffen;

    [RelayCommand]
    private async Task UeberweiseAsync()
    {
        Ueberweisungsmeldung = "";
        Fehler = "";
        // The amount is parsed in the current culture and must also pass BetragGeht before
        // anything is sent.
        if (!decimal.TryParse(Betrag, out var betrag)
            || !Ueberweisungsregeln.BetragGeht(betrag))
        {
            Fehler = Uebersetzung.Text("Bitte einen Betrag zwischen 0,01 € und 1.000.000 € eingeben.");
            return;
        }
        if (!Ueberweisungsregeln.IbanSiehtEchtAus(ZielIban))
        {
            Fehler = Uebersetzung.Text("Die IBAN sieht nicht richtig aus.");
            return;
        }
        // Laedt blocks a second transfer and other loads until the finally block resets it.
        Laedt = true;
        try
        {
            var von = GewaehltesKonto?.Spiel;
            var beleg = await KontoApi.UeberweiseAsync(
                new Ueberweisung(Konto, von, ZielIban, betrag, Zweck));
            // The receipt comes from the server's reply. The form is cleared only after success,
            // so a failed transfer keeps the input.
            Beleg = beleg;
            Ueberweisungsmeldung = Uebersetzung.Text(
                "{0:N2} {1} überwiesen.", betrag, Waehrung.Zeichen(von));
            Betrag = "";
            Zweck = "";
            // Clearing ZielIban goes through OnZielIbanChanged and restarts the lookup.
            ZielIban = "";
            // The statement is fetched again so the balance and bookings include the transfer.
            await HoleAsync();
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>
    /// Known server codes become translated texts; any other code shows the exception message
    /// unchanged.
    /// </summary>
    private static string Klartext(ApiException fehler) => fehler.Code switch
    {
        "zu_wenig_guthaben" => Uebersetzung.Text("Auf dem Konto ist nicht genug Guthaben."),
        "ziel_unbekannt" => Uebersetzung.Text("Zu dieser IBAN gibt es kein Konto."),
        "ziel_ist_quelle" => Uebersetzung.Text("Das ist die IBAN des Kontos, von dem du überweist."),
        "iban_ungueltig" => Uebersetzung.Text("Die IBAN sieht nicht richtig aus."),
        "betrag_ungueltig" => Uebersetzung.Text("Der Betrag ist nicht erlaubt."),
        "forbidden" => Uebersetzung.Text("Dafür fehlt dir die Berechtigung."),
        _ => fehler.Message,
    };

    // ----- Kreditlinie der Speditionskonten -----

    /// <summary>Die Kredite des Unternehmens, zu dem das gewählte Konto gehört.</summary>
    public ObservableCollection<Kreditzeile> Kredite { get; } = [];

    /// <summary>
    /// Lending is gated by the transfer right, not by a separate right.
    /// </summary>
    public bool DarfLeihen => Darf(Recht.Ueberweisungen);

    /// <summary>
    /// The credit line appears only on company accounts, and only with the bookkeeping right.
    /// </summary>
    public bool ZeigeKredit => DarfSpeditionskonto
        && GewaehltesKonto?.Art == Kontoart.Speditionskonto;

    /// <summary>Ob der Kredit des gewählten Kontos im ATS-Band läuft.</summary>
    private bool KreditAts => GewaehltesKonto?.Spiel == "ATS";

    /// <summary>
    /// The running credit for the selected account's game; a running credit of the same company in
    /// the other game is not matched here.
    /// </summary>
    public Kreditzeile? LaufenderKredit => Kredite
        .FirstOrDefault(k => k.Laeuft && k.Ats == KreditAts);

    public bool HatLaufendenKredit => LaufenderKredit is not null;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Kredithinweis), nameof(KannLeihen))]
    private decimal _kreditsumme = 100000m;

    public string Kredithinweis => Kreditregeln.Hinweis(Kreditsumme, KreditAts, HatLaufendenKredit);

    /// <summary>
    /// Kept current through notifications from Kreditsumme, Laedt and UebernimmKredite.
    /// </summary>
    public bool KannLeihen => DarfLeihen && !Laedt && !HatLaufendenKredit
        && Kreditregeln.SummeTaugt(Kreditsumme);

    [RelayCommand]
    private async Task LeiheAsync()
    {
        // Repeats the button's condition, so the command does nothing when invoked while it is
        // disabled.
        if (!KannLeihen)
            return;
        Laedt = true;
        try
        {
            var liste = await KontoApi.KreditAufnehmenAsync(
                new Kreditwunsch(Kreditsumme, KreditAts));
            // The reply is the full credit list, which replaces the current one.
            UebernimmKredite(liste);
            await HoleAsync();
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task TilgeAsync()
    {
        // Only the running credit for the current game can be repaid.
        if (!DarfLeihen || Laedt || LaufenderKredit is not { } laufend)
            return;
        Laedt = true;
        try
        {
            var liste = await KontoApi.KreditTilgenAsync(new Kredittilgung(laufend.Id));
            UebernimmKredite(liste);
            await HoleAsync();
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>
    /// Returns without a company on the account, as for the private account, or without the
    /// bookkeeping right, and leaves the previous list in place.
    /// </summary>
    private async Task HoleKrediteAsync()
    {
        // Die Liste gehört dem Unternehmen des gewählten Kontos und wird unter
        // dessen Anmeldung geholt.
        if (GewaehltesKonto is not { Firma: { } firma } konto
            || !Darf(firma, Recht.Finanzbuchhaltung))
            return;
        // Marked before the request, so OnGewaehltesKontoChanged does not start a second load for
        // the same company.
        _krediteFuer = firma;
        try
        {
            var liste = await Api(konto).KrediteAsync();
            // The result is dropped if the selection moved to another company in the meantime.
            if (GewaehltesKonto?.Firma != firma)
                return;
            UebernimmKredite(liste);
        }
        catch (ApiException)
        {
            // A failure empties the list, but only while the same company is still selected.
            if (GewaehltesKonto?.Firma == firma)
                UebernimmKredite([]);
        }
    }

    /// <summary>
    /// The derived credit properties read Kredite through LINQ and are not notified by collection
    /// changes, so they are raised here.
    /// </summary>
    private void UebernimmKredite(Kreditzeile[] frisch)
    {
        Kredite.Clear();
        foreach (var kredit in frisch)
            Kredite.Add(kredit);
        OnPropertyChanged(nameof(LaufenderKredit));
        OnPropertyChanged(nameof(HatLaufendenKredit));
        OnPropertyChanged(nameof(Kredithinweis));
        OnPropertyChanged(nameof(KannLeihen));
    }

    /// <summary>
    /// The order matters. The other company's rights must be known before BaueKonten decides which
    /// company accounts to list, and the accounts must exist before credits, recipients and
    /// statements are fetched for the selected one.
    /// </summary>
    public async Task InitializeAsync()
    {
        await HoleAndereFirmaAsync();
        BaueKonten();
        await HoleKrediteAsync();
        await HoleEmpfaengerAsync();
        await LadeAsync();
        await HoleAndereKartenAsync();
    }

    /// <summary>Die Firma, deren Empfänger gezeigt werden: die des gewählten
    /// Kontos, sonst die der Anmeldung.</summary>
    private Firmenart EmpfaengerFirma => GewaehltesKonto?.Firma ?? AktiveFirma;

    private async Task HoleEmpfaengerAsync()
    {
        // The company is captured to detect whether the selection moved to another company during
        // the request.
        var firma = EmpfaengerFirma;
        // Marked before the request, so an account change within the same company does not fetch
        // again.
        _empfaengerFuer = firma;
        try
        {
            // Fetched under the selected account's login.
            var liste = await KontoApi.EmpfaengerAsync();
            if (EmpfaengerFirma != firma)
                return;                          // überholt
            _alleEmpfaenger = liste;
            FuellEmpfaenger();
        }
        catch (ApiException)
        {
            if (EmpfaengerFirma != firma)
                return;
            // On failure the offered list is emptied.
            _alleEmpfaenger = [];
            Empfaenger.Clear();
        }
    }

    private void FuellEmpfaenger()
    {
        // The previous choice is remembered by IBAN so it can be restored in the rebuilt list.
        var vorher = GewaehlterEmpfaenger?.Iban;
        // Das eigene Konto wird nicht als Empfänger angeboten.
        var liste = Ueberweisungsregeln.OhneQuelleniban(_alleEmpfaenger, Iban).ToList();
        Empfaenger.Clear();
        foreach (var empfaenger in liste)
            Empfaenger.Add(empfaenger);
        // Compared ignoring case. If the recipient is no longer offered, for example because it is
        // now the source IBAN, the selection becomes null.
        GewaehlterEmpfaenger = vorher is { Length: > 0 }
            ? Empfaenger.FirstOrDefault(e => string.Equals(e.Iban, vorher, StringComparison.OrdinalIgnoreCase))
            : null;
    }

    [RelayCommand]
    private async Task LadeAsync()
    {
        // If a load is already running this call does nothing; HoleAsync itself catches an account
        // change that happens while it waits.
        if (Laedt)
            return;
        Laedt = true;
        Fehler = "";
        try
        {
            await HoleAsync();
        }
        catch (ApiException fehler)
        {
            // Unlike the other commands, this shows the raw exception message.
            Fehler = fehler.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>
    /// Lets ApiException pass to its caller; LadeAsync and the transfer and credit commands catch
    /// it.
    /// </summary>
    private async Task HoleAsync()
    {
        if (GewaehltesKonto is not { } konto)
            return;

        // The statement is stored for the account it was fetched for, even if the selection has
        // changed meanwhile.
        var auszug = await HoleAuszugAsync(konto);
        UebernimmStaende(konto, auszug);
        // Living costs are fetched only for the private account.
        if (Konto == Kontoart.Privat)
            _gemerkteLebenskosten = await HoleLebenskostenAsync();
        // Another account was chosen while this awaited; its own load was dropped, since this one
        // was running, so the statement of the account now chosen is fetched instead.
        if (GewaehltesKonto is { } jetzt && Schluessel(jetzt) != Schluessel(konto))
        {
            // The recursion repeats until a load finishes with the selection unchanged.
            await HoleAsync();
            return;                              // überholt
        }
        Zeige(auszug);
        // Ein gewählter Monat hat eigene Buchungen.
        if (GewaehlterMonat is not null)
            await HoleMonatAsync();
    }

    /// <summary>Zeigt einen schon vorliegenden Kontoauszug, ohne den Server
    /// neu zu fragen.</summary>
    private void Zeige(Kontoauszug auszug)
    {
        _auszug = auszug;
        // _geladen lets OnGewaehltesKontoChanged recompute without a fetch when an account with
        // the same key is chosen again.
        _geladen = GewaehltesKonto;
        // Die Lebenskosten arbeiten im Privatkonto: ein Unternehmen hat sie nicht.
        Lebenskosten = Konto == Kontoart.Privat ? _gemerkteLebenskosten : null;
        // These read _auszug, which is not observable, so they are raised by hand.
        OnPropertyChanged(nameof(Abzug));
        OnPropertyChanged(nameof(ZeigeAbzug));
        UebernimmAbzug();
        Rechne();
    }

    // ----- Lebenskosten und Abzug vom Lohn -----

    private Lebenskostenstand? _gemerkteLebenskosten;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeLebenskosten))]
    private Lebenskostenstand? _lebenskosten;

    public bool ZeigeLebenskosten => Konto == Kontoart.Privat && Lebenskosten is not null;

    /// <summary>
    /// Always uses the own login, never the selected account's; any failure counts as no living
    /// costs.
    /// </summary>
    private async Task<Lebenskostenstand?> HoleLebenskostenAsync()
    {
        try
        {
            return await _api.LebenskostenAsync();
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// A deduction exists only on the private account.
    /// </summary>
    public Lohnabzug? Abzug => Konto == Kontoart.Privat ? _auszug.Abzug : null;

    /// <summary>
    /// Shown only while an open amount above zero cents remains.
    /// </summary>
    public bool ZeigeAbzug => Abzug is { OffenCents: > 0 };

    /// <summary>
    /// The button offers to expand while any group is collapsed, and to collapse once all are open,
    /// which includes an empty list.
    /// </summary>
    public string Abzugsklapptext => Abzugsgruppen.Any(zeile => !zeile.Offen)
        ? Uebersetzung.Text("Alle aufklappen")
        : Uebersetzung.Text("Alle zuklappen");

    /// <summary>Die Gruppen des Abzugs neu anlegen; aufgeklappte bleiben offen.</summary>
    private void UebernimmAbzug()
    {
        // Open state is keyed by the group's Grund, compared ordinally, so a group with the same
        // reason stays open across the rebuild.
        var offen = Abzugsgruppen
            .Where(zeile => zeile.Offen)
            .Select(zeile => zeile.Gruppe.Grund)
            .ToHashSet(StringComparer.Ordinal);
        // Handlers are removed from the old rows before they are discarded, so those rows no
        // longer raise Abzugsklapptext.
        foreach (var zeile in Abzugsgruppen)
            zeile.PropertyChanged -= AufAbzugsklappe;
        Abzugsgruppen.Clear();
        foreach (var gruppe in Abzug?.Gruppen ?? Array.Empty<Abzugsgruppe>())
        {
            var zeile = new Abzugsgruppenzeile(gruppe, offen.Contains(gruppe.Grund));
            zeile.PropertyChanged += AufAbzugsklappe;
            Abzugsgruppen.Add(zeile);
        }
        OnPropertyChanged(nameof(Abzugsklapptext));
    }

    private void AufAbzugsklappe(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change of Offen affects the button text.
        if (e.PropertyName == nameof(Abzugsgruppenzeile.Offen))
            OnPropertyChanged(nameof(Abzugsklapptext));
    }

    [RelayCommand]
    private void KlappAlleAbzuege()
    {
        // Uses the same rule as the button text: expand all if any group is collapsed, otherwise
        // collapse all.
        var aufklappen = Abzugsgruppen.Any(zeile => !zeile.Offen);
        foreach (var zeile in Abzugsgruppen)
            zeile.Offen = aufklappen;
    }

    /// <summary>Den aktuellen Kontostand und die letzten Buchungen neu rechnen.</summary>
    private void Rechne()
    {
        var spiel = GewaehltesKonto?.Spiel;
        // Je Spiel hat das Konto eine eigene IBAN.
        var iban = spiel is null ? _auszug.Iban : _auszug.IbanFuer(spiel);
        // A different IBAN means the account or game changed; it is used at the end to refresh
        // recipients and the lookup.
        var kontowechsel = !string.Equals(Iban, iban, StringComparison.Ordinal);
        Iban = iban;

        // With no game every booking counts; otherwise only bookings whose Game matches the
        // account's game, ignoring case.
        var buchungen = _auszug.Buchungen
            .Where(buchung => spiel is null || string.Equals(buchung.Game, spiel, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Server totals for the game take precedence. Without them, the balance is the whole
        // statement's for the private account, or the sum of the game's bookings otherwise.
        var summe = _auszug.SummeFuer(spiel);
        Kontostand = summe?.Stand ?? (spiel is null ? _auszug.Kontostand : buchungen.Sum(buchung => buchung.Betrag));

        // A chosen month uses only its fetched bookings, which stay empty until they arrive;
        // otherwise the period filter runs over the statement's bookings.
        var zeitraum = GewaehlterMonat is not null ? _monatsbuchungen?.ToList() ?? []
            : Zeitraeume.Filtere(buchungen, Zeitraum, DateTime.UtcNow).ToList();

        // Server totals per period are used only when no month is chosen; a month is always summed
        // from its own bookings.
        Einnahmen = GewaehlterMonat is null && summe is not null
            ? summe.EinnahmenFuer(Zeitraum) : Zeitraeume.Einnahmen(zeitraum);
        Ausgaben = GewaehlterMonat is null && summe is not null
            ? summe.AusgabenFuer(Zeitraum) : Zeitraeume.Ausgaben(zeitraum);
        Buchungszahl = zeitraum.Count;
        Tage.Clear();
        // Days run newest first, and within each day bookings run newest first by CreatedAt.
        foreach (var gruppe in zeitraum.GroupBy(b => b.Tag).OrderByDescending(g => g.Key))
            Tage.Add(new Buchungstag
            {
                Tag = gruppe.Key,
                Buchungen = [.. gruppe.OrderByDescending(b => b.CreatedAt).Select(b => new Buchungszeile(b))],
            });
        // Neu gerechnet beginnt die Liste wieder mit einer Seite.
        _sichtbar = Seitengroesse;
        BaueSichtbare();

        // Mit der IBAN wechseln die angebotenen Empfänger und die Erkennung.
        if (kontowechsel)
        {
            // Recipients are filtered against the new IBAN, and the lookup restarts because the
            // own-account check depends on it.
            FuellEmpfaenger();
            StarteErkennung();
        }
        OnPropertyChanged(nameof(Saldo));
        OnPropertyChanged(nameof(EinnahmenAnteil));
        OnPropertyChanged(nameof(HatBewegung));
        OnPropertyChanged(nameof(Verfuegbartext));
        OnPropertyChanged(nameof(AbsenderKurznummer));
        AktualisiereVorschau();
    }

    [ObservableProperty]
    private string _betrag = "";

    [ObservableProperty]
    private string _zweck = "";

    [ObservableProperty]
    private string _zielIban = "";

    /// <summary>
    /// The balance in cents, rounded half away from zero: 12.345 becomes 1235.
    /// </summary>
    private long StandCents => (long)Math.Round(Kontostand * 100m, MidpointRounding.AwayFromZero);

    private bool Gegenkonto => Pruefung is { Gefunden: true, IstEigenes: false };

    /// <summary>
    /// Shown for a valid amount to a found account of someone else, when WirdUmgerechnet reports a
    /// conversion between the two games.
    /// </summary>
    public bool ZeigeUmrechnung => Gegenkonto
        && BetragLesen(out _)
        && Ueberweisungsregeln.WirdUmgerechnet(Absenderspiel, Pruefung?.Spiel);

    public string Umrechnungszeile => ZeigeUmrechnung && BetragLesen(out var cents)
        ? Ueberweisungsregeln.EmpfaengerBekommtText(cents, Absenderspiel, Pruefung?.Spiel)
        : "";

    public string Kurstext => ZeigeUmrechnung
        ? Ueberweisungsregeln.Umrechnungstext(Absenderspiel, Pruefung?.Spiel)
        : "";

    public bool ZeigeZusammenfassung => Gegenkonto && BetragLesen(out _);
    public string ZusammenfassungVon => AbsenderInhaber;
    public string ZusammenfassungAn => Pruefung?.Name ?? "";
    public string ZusammenfassungBetrag => BetragLesen(out var cents)
        ? Ueberweisungsregeln.Betragtext(cents, Absenderspiel)
        : "";
    public string ZusammenfassungZweck => Ueberweisungsregeln.SaeubereZweck(Zweck);
    public string ZusammenfassungStand => BetragLesen(out var cents)
        ? Ueberweisungsregeln.Betragtext(Ueberweisungsregeln.KontostandDanach(StandCents, cents), Absenderspiel)
        : "";

    /// <summary>
    /// Compared in cents: a balance of 50.00 and an amount of 50.01 give 5000 &lt; 5001, so the
    /// hint shows.
    /// </summary>
    public bool ZuWenigGuthaben => BetragLesen(out var cents) && StandCents < cents;
    public string Guthabenhinweis => ZuWenigGuthaben
        ? Uebersetzung.Text("Auf dem Konto ist nicht genug Guthaben.")
        : "";

    /// <summary>
    /// Uses the same parse and range rule as UeberweiseAsync and yields 0 when it fails. 19.995
    /// becomes 1999.5, which rounds to 2000 cents.
    /// </summary>
    private bool BetragLesen(out long cents)
    {
        cents = 0;
        if (!decimal.TryParse(Betrag, out var geld) || !Ueberweisungsregeln.BetragGeht(geld))
            return false;

        cents = (long)Math.Round(geld * 100m, MidpointRounding.AwayFromZero);
        return true;
    }

    public bool KannUeberweisen => ZeigeZusammenfassung && !ZuWenigGuthaben && DarfUeberweisen && !Laedt;

    partial void OnBetragChanged(string value) => AktualisiereVorschau();

    partial void OnZweckChanged(string value) => AktualisiereVorschau();

    partial void OnPruefungChanged(Ueberweisungspruefung? value) => AktualisiereVorschau();

    /// <summary>
    /// Called when the selected account changes. It ends with the preview, because the sender's
    /// game feeds the conversion and the totals.
    /// </summary>
    private void AktualisiereAbsender()
    {
        OnPropertyChanged(nameof(AbsenderKarte));
        OnPropertyChanged(nameof(AbsenderKonto));
        OnPropertyChanged(nameof(AbsenderInhaber));
        OnPropertyChanged(nameof(AbsenderKurznummer));
        OnPropertyChanged(nameof(AbsenderKartenart));
        OnPropertyChanged(nameof(AbsenderIstBus));
        OnPropertyChanged(nameof(AbsenderIstPrivat));
        OnPropertyChanged(nameof(AbsenderIstSpedition));
        OnPropertyChanged(nameof(Absenderart));
        OnPropertyChanged(nameof(Absenderspiel));
        OnPropertyChanged(nameof(ZeigePrivatwarnung));
        AktualisiereVorschau();
    }

    /// <summary>
    /// None of these are observable fields, so every change of amount, purpose, lookup result,
    /// balance or sender must raise them all here.
    /// </summary>
    private void AktualisiereVorschau()
    {
        OnPropertyChanged(nameof(ZeigeUmrechnung));
        OnPropertyChanged(nameof(Umrechnungszeile));
        OnPropertyChanged(nameof(Kurstext));
        OnPropertyChanged(nameof(ZeigeZusammenfassung));
        OnPropertyChanged(nameof(ZusammenfassungVon));
        OnPropertyChanged(nameof(ZusammenfassungAn));
        OnPropertyChanged(nameof(ZusammenfassungBetrag));
        OnPropertyChanged(nameof(ZusammenfassungZweck));
        OnPropertyChanged(nameof(ZusammenfassungStand));
        OnPropertyChanged(nameof(ZuWenigGuthaben));
        OnPropertyChanged(nameof(Guthabenhinweis));
        OnPropertyChanged(nameof(KannUeberweisen));
    }

    public bool HatBeleg => Beleg is not null;
    public string BelegNummer => Beleg?.Nummer ?? "";
    public string BelegZeit => Beleg?.Zeittext ?? "";
    /// <summary>
    /// The name, followed by the shortened IBAN in parentheses.
    /// </summary>
    public string BelegVon => Beleg is null ? "" : Beleg.VonName + " (" + Kontokarte.Kurz(Beleg.VonIban) + ")";
    public string BelegAn => Beleg is null ? "" : Beleg.AnName + " (" + Kontokarte.Kurz(Beleg.AnIban) + ")";
    public string BelegBetrag => Beleg?.Betragtext ?? "";
    public string BelegEmpfaengerBetrag => Beleg?.Zieltext ?? "";
    public bool ZeigeBelegUmrechnung => Beleg?.WirdUmgerechnet == true;
    public string BelegZweck => Beleg?.Zweck ?? "";
    public string BelegStand => Beleg?.Standtext ?? "";
}
