/*
 * Drives a spare-parts warehouse page for one or more companies grouped in a Firmenverbund.
 * InitializeAsync loads a sheet for each permitted company in the current Spiel, collecting
 * branches, balances and pickup cities, then loads orders and the stock of the selected branch.
 * Selecting a branch (Ziel) takes that company's balance from _konten, rebuilds the possible
 * source branches and reloads stock. Selecting a part or quantity clamps the quantity to the shelf
 * limit. The commands check the matching Kann… flag, send the request through the target company's
 * ApiClient and replace that company's order rows with the server's answer; a one-second clock
 * ticks running orders only while any order is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;
using MibeNix.Niederlassungen;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>
/// Das Ersatzteillager der Niederlassungen: Niederlassung wählen, Lager zeigen, Teil sowie Stückzahl wählen
/// und liefern lassen, selbst holen oder aus einer anderen Niederlassung umlagern.
/// </summary>
public sealed partial class LagerViewModel : ObservableObject, Contracts.ISeitenabschied
{
    /// <summary>
    /// Every server call and permission check goes through one entry of this group, chosen by
    /// Zielzugang or, when cancelling, by an order row's Art.
    /// </summary>
    private readonly Firmenverbund _verbund;
    private readonly INiederlassungsmeldung _meldungen;
    private readonly ITakt _uhr;
    /// <summary>
    /// Tracks whether _uhr has been started, so StarteUhr does not start it a second time;
    /// StoppeUhr resets it.
    /// </summary>
    private bool _uhrLaeuft;

    /// <summary>
    /// True while a request runs; Grundlagen and Umlagerbar both require it to be false, so no
    /// second command can start meanwhile.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannLiefern), nameof(KannHolen))]
    private bool _laedt;

    /// <summary>
    /// Changing it reprices the parts and drops the branches (OnSpielChanged); loading skips bus
    /// accesses unless it is 0, and the value 1 switches the currency to dollars.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Waehrung), nameof(Guthabentext), nameof(Hinweis), nameof(Lieferpreis), nameof(Holpreis))]
    private int _spiel;

    /// <summary>
    /// The balance shown is always a copy of the _konten entry for the company that owns Ziel, or
    /// of the first access when no branch is selected.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Guthabentext), nameof(Hinweis), nameof(KannLiefern), nameof(KannHolen))]
    private decimal _guthaben;

    /// <summary>
    /// Setting a new branch runs OnZielChanged, which takes the balance, rebuilds Quellen and
    /// starts a stock reload without awaiting it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeLager), nameof(KeineNiederlassung), nameof(Kartentext),
        nameof(KannLiefern), nameof(KannHolen), nameof(DarfBestellen), nameof(KannSelbstFahren), nameof(KannUmlagernFahren))]
    private Niederlassungszeile? _ziel;

    /// <summary>
    /// 0 means deliver, 1 pick up, 2 transfer, as read and written by IstLiefern, IstHolen and
    /// IstUmlagern.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstLiefern), nameof(IstHolen), nameof(IstUmlagern), nameof(Hinweis), nameof(ZeigeHinweis))]
    private int _weg;

    /// <summary>
    /// The branch to transfer from; SammleQuellen picks it whenever Quellen is rebuilt.
    /// </summary>
    [ObservableProperty] private Niederlassungszeile? _quelle;

    /// <summary>Beim Verlassen der Seite läuft die Uhr nicht weiter.</summary>
    public void Verlasse() => StoppeUhr();

    /// <summary>
    /// Die Guthaben der Firmen des Verbunds, je Firmenart.
    /// </summary>
    private readonly Dictionary<Firmenart, decimal> _konten = new();

    /// <summary>
    /// Ein Verbund aus einer einzigen Firma.
    /// </summary>
    public LagerViewModel(ApiClient api, INiederlassungsdienst dienst, INiederlassungsrechte rechte,
        INiederlassungsmeldung meldungen, ITakt uhr)
        : this(Firmenverbund.Einzeln(dienst, rechte, api), meldungen, uhr) { }

    /// <summary>
    /// Alle Niederlassungen deiner Firmen.
    /// </summary>
    public ObservableCollection<Niederlassungszeile> Niederlassungen { get; } = new();
    /// <summary>
    /// One entry per catalog part, created once in the constructor; only Bestand and Preistext
    /// change on these objects later.
    /// </summary>
    public ObservableCollection<Teilewahl> Teile { get; } = new();
    /// <summary>
    /// Holds the rows of every loaded company; Uebernimm replaces them company by company.
    /// </summary>
    public ObservableCollection<Bestellzeile> Bestellungen { get; } = new();

    /// <summary>
    /// The last error message; each request clears it before it starts.
    /// </summary>
    [ObservableProperty] private string _fehler = "";

    /// <summary>Wie viele Stück je Bestellung.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Hinweis), nameof(Lieferpreis), nameof(Holpreis),
        nameof(Gewichtstext), nameof(Ladungshinweis), nameof(RegalVoll), nameof(KannLiefern), nameof(KannHolen))]
    private int _menge = 1;

    /// <summary>
    /// Rebuilt by SammleQuellen on every Ziel change and reload.
    /// </summary>
    public ObservableCollection<Niederlassungszeile> Quellen { get; } = new();

    /// <summary>Alle Abholstädte, ungefiltert; die Auswahl filtert sie nach Land.</summary>
    private Kaufstadt[] _alleStaedte = [];
    /// <summary>
    /// Distinct countries of the pickup cities, sorted; Abholstaedte shows the cities of
    /// GewaehltesLand, Abholfirmen the firms of Abholstadt.
    /// </summary>
    public ObservableCollection<string> Laender { get; } = new();
    public ObservableCollection<Kaufstadt> Abholstaedte { get; } = new();
    public ObservableCollection<Kauffirma> Abholfirmen { get; } = new();

    /// <summary>
    /// No data is loaded here: the constructor only fills Teile, sets euro prices (Spiel starts at
    /// 0) and preselects the first part, which clamps Menge; InitializeAsync must be called for
    /// branches and orders.
    /// </summary>
    public LagerViewModel(Firmenverbund verbund, INiederlassungsmeldung meldungen, ITakt uhr)
    {
        _uhr = uhr;
        _verbund = verbund;
        _meldungen = meldungen;
        foreach (var teil in Ersatzteilkatalog.Alle) Teile.Add(new Teilewahl(teil));
        SetzePreise();
        GewaehltesTeil = Teile.FirstOrDefault();
    }

    /// <summary>Jede Sekunde: die laufenden Bestellungen weiterzählen.</summary>
    private void Ticke()
    {
        // One timestamp for all rows, so they count down against the same moment.
        var jetzt = DateTime.UtcNow;
        foreach (var zeile in Bestellungen) zeile.Tick(jetzt);
        // Stops the clock once no row is running after this tick.
        StelleUhr();
    }

    /// <summary>
    /// The company label only matters when the group holds companies of different kinds.
    /// </summary>
    public bool ZeigeFirmenschild => _verbund.Gemischt;

    /// <summary>
    /// Der Zugang der Firma, der die gewählte Niederlassung gehört; ohne Auswahl der erste.
    /// </summary>
    private Firmenzugang Zielzugang => Ziel is null ? _verbund.Erster : _verbund.Fuer(Ziel.Herkunft);

    /// <summary>
    /// Sehen darf, wer bei irgendeiner Firma den Fuhrpark sehen oder disponieren darf.
    /// </summary>
    public bool DarfSehen => _verbund.Irgendeine(recht => recht.DarfFuhrparkSehen || recht.DarfDisposition);

    /// <summary>
    /// Mit gewählter Niederlassung zählt das Recht ihrer Firma, sonst reicht es bei einer der Firmen.
    /// </summary>
    public bool DarfBestellen => Ziel is null
        ? _verbund.Irgendeine(recht => recht.DarfErsatzteile)
        : Zielzugang.Rechte.DarfErsatzteile;

    /// <summary>
    /// A positive amount debits and a negative one refunds, as in BrichAbAsync. Example: account
    /// 5000, cost 1200 gives 3800. The shown Guthaben is only replaced when the booked company is
    /// the one owning Ziel, so a booking for another company leaves the display alone.
    /// </summary>
    private void Zahle(Firmenart art, decimal betrag)
    {
        // A company without a loaded account counts as 0, so a first debit there goes negative.
        _konten[art] = _konten.GetValueOrDefault(art) - betrag;
        if (_verbund.Fuer(art).Art == Zielzugang.Art) Guthaben = _konten[art];
    }

    /// <summary>
    /// Spiel 1 rechnet in Dollar, sonst in Euro.
    /// </summary>
    public bool Ats => Spiel == 1;
    public string Waehrung => Ats ? "$" : "€";
    public string Guthabentext => Uebersetzung.Text("{0:N0} {1} in der Kasse", Guthaben, Waehrung);
    public bool ZeigeLager => Ziel is not null;
    public bool KeineNiederlassung => Ziel is null;
    public string Kartentext => Ziel is null
        ? ""
        : Uebersetzung.Text("{0} von {1} Regalen belegt", Belegt, Ziel.Lagerstufen);

    /// <summary>
    /// Counts the parts with stock above zero, and Kartentext compares that count with the branch's
    /// Lagerstufen.
    /// </summary>
    private int Belegt => Teile.Count(t => t.Bestand > 0);

    /// <summary>
    /// Lagerregeln returns kilograms; dividing by 1000 gives tonnes, e.g. 2500 kg shows as 2.5 t.
    /// </summary>
    public string Gewichtstext => GewaehltesTeil is null
        ? ""
        : Uebersetzung.Text("{0:N1} t Ladung", Lagerregeln.GewichtKg(GewaehltesTeil.Teil, Menge) / 1000f);
    public string Ladungshinweis => GewaehltesTeil is null
        ? ""
        : Uebersetzung.Text("{0:N1} t Ladung", Lagerregeln.GewichtKg(GewaehltesTeil.Teil, Menge) / 1000f);
    /// <summary>
    /// Falls back to 1 without a part, so there is always a valid upper bound for the quantity.
    /// </summary>
    public int Hoechstmenge => GewaehltesTeil is null ? 1 : Lagerregeln.JeKarte(GewaehltesTeil.Teil);
    public string Hinweis
    {
        get
        {
            // Checks run in order: a missing right, then a missing part, then a full shelf, and
            // only then the Lagerregeln hint. Weg 2 falls through to Liefern here, but
            // ZeigeHinweis hides the hint in that case.
            if (!DarfBestellen) return Uebersetzung.Text("Dir fehlt das Recht „Ersatzteile bestellen\". Frag deine Geschäftsführung.");
            if (GewaehltesTeil is not { } teil) return Uebersetzung.Text("Wähle links ein Teil aus.");
            return RegalVoll
                ? Platzhinweis(teil)
                : Lagerregeln.Hinweis(
                    teil.Teil,
                    Menge,
                    Weg == 1 ? Bestellweg.Holen : Bestellweg.Liefern,
                    Guthaben,
                    Ats);
        }
    }

    /// <summary>
    /// The free space uses the per-part limit minus current stock, not the requested quantity.
    /// Example: limit 10, stock 7 gives "3 more fit"; at 0 or below the full-shelf text is shown.
    /// </summary>
    private static string Platzhinweis(Teilewahl teil)
    {
        var passen = Lagerregeln.JeKarte(teil.Teil) - teil.Bestand;
        return passen > 0
            ? Uebersetzung.Text("Ins Regal passen noch {0} Stück.", passen)
            : Uebersetzung.Text("Das Regal für {0} ist voll. Verbau erst welche.", teil.Name);
    }
    /// <summary>
    /// The price is formatted with no decimals, in the currency of the current Spiel.
    /// </summary>
    public string Lieferpreis => GewaehltesTeil is null
        ? Uebersetzung.Text("Liefern lassen")
        : Uebersetzung.Text("Liefern lassen · {0:N0} {1}", Lagerregeln.Kosten(GewaehltesTeil.Teil, Menge, Bestellweg.Liefern), Waehrung);
    public string Holpreis => GewaehltesTeil is null
        ? Uebersetzung.Text("Selbst holen")
        : Uebersetzung.Text("Selbst holen · {0:N0} {1}", Lagerregeln.Kosten(GewaehltesTeil.Teil, Menge, Bestellweg.Holen), Waehrung);

    /// <summary>Passt die Menge nicht mehr ins Regal?</summary>
    public bool RegalVoll
    {
        get
        {
            // Example: stock 7, quantity 4, limit 10 gives 11 > 10, so true, and Hinweis then
            // reports that 3 more fit. Without a part it is false.
            var teil = GewaehltesTeil;
            return teil is not null
                && teil.Bestand + Menge > Lagerregeln.JeKarte(teil.Teil);
        }
    }

    /// <summary>
    /// Der gemeinsame Teil beider Bestellwege: Recht, Niederlassung, Teil, Platz und Menge passen.
    /// </summary>
    private bool Grundlagen =>
        DarfBestellen && !Laedt && Ziel is not null && GewaehltesTeil is not null
        && !RegalVoll
        && Lagerregeln.MengeTaugt(GewaehltesTeil.Teil, Menge);

    /// <summary>Liefern geht, wenn das Guthaben die Kosten deckt.</summary>
    public bool KannLiefern => Grundlagen
        && GewaehltesTeil is { } liefern
        && Guthaben >= Lagerregeln.Kosten(liefern.Teil, Menge, Bestellweg.Liefern);

    /// <summary>Zum Abholen braucht es zudem eine Abholstadt.</summary>
    public bool KannHolen => Grundlagen
        && GewaehltesTeil is { } holen
        && Abholstadt is not null
        && Guthaben >= Lagerregeln.Kosten(holen.Teil, Menge, Bestellweg.Holen);

    /// <summary>
    /// These three are computed from the collection and have no automatic notification, so
    /// MeldeBestellzahl must run after every change to Bestellungen.
    /// </summary>
    public bool KeineBestellungen => Bestellungen.Count == 0;
    public int Bestellzahl => Bestellungen.Count;
    public bool HatBestellungen => Bestellungen.Count > 0;

    /// <summary>Der Hinweis gilt nur für Liefern und Holen, nicht fürs Umlagern.</summary>
    public bool ZeigeHinweis => Weg != 2;
    /// <summary>
    /// The setters only act on true, so a radio button being unchecked does not move Weg.
    /// </summary>
    public bool IstLiefern { get => Weg == 0; set { if (value) Weg = 0; } }

    /// <summary>Über einen Bus-Zugang lässt sich nicht selbst fahren.</summary>
    public bool KannSelbstFahren => !Zielzugang.Bus;
    public bool IstHolen { get => Weg == 1; set { if (value) Weg = 1; } }
    public bool IstUmlagern { get => Weg == 2; set { if (value) Weg = 2; } }

    private void MeldeBestellzahl()
    {
        OnPropertyChanged(nameof(KeineBestellungen));
        OnPropertyChanged(nameof(Bestellzahl));
        OnPropertyChanged(nameof(HatBestellungen));
    }

    /// <summary>Das gewählte Teil.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Hinweis), nameof(Lieferpreis), nameof(Holpreis),
        nameof(Gewichtstext), nameof(Ladungshinweis), nameof(Hoechstmenge), nameof(RegalVoll),
        nameof(KannLiefern), nameof(KannHolen))]
    private Teilewahl? _gewaehltesTeil;

    public bool HatQuellen => Quellen.Count > 0;
    /// <summary>
    /// Looks up the selected part in the source's Lager; gives 0 without a source, without a part,
    /// or when the part is not stocked there.
    /// </summary>
    public int Quellbestand => (Quelle is not null
        && GewaehltesTeil is not null)
            ? Quelle.Lager.FirstOrDefault(k => k.Teil == GewaehltesTeil.Teil)?.Bestand ?? 0
            : 0;
    public string Umlagerhinweis
    {
        get
        {
            // Checks run in order: missing selection, empty source, too little in the source, full
            // target shelf, and only then the transfer summary.
            if (Quelle is null
                || GewaehltesTeil is not { } teil
                || Ziel is not { } ziel) return Uebersetzung.Text("Wähle aus, aus welcher Niederlassung die Teile kommen.");
            if (Quellbestand == 0)
                return Uebersetzung.Text("In {0} liegt davon nichts im Lager.", Quelle.Anzeige);
            if (Menge > Quellbestand)
                return Uebersetzung.Text("In {0} liegen nur {1} Stück.", Quelle.Anzeige, Quellbestand);
            if (RegalVoll)
                return Platzhinweis(teil);
            // The self-driving remark appears only when the target access is not a bus access;
            // Dauertext depends on part and quantity.
            var pachtung = KannSelbstFahren
                ? Uebersetzung.Text("Per KI dauert es {0}, selbst fahren geht sofort los.", Lagerregeln.Dauertext(teil.Teil, Menge))
                : Uebersetzung.Text("Per KI dauert es {0}.", Lagerregeln.Dauertext(teil.Teil, Menge));
            return Uebersetzung.Text("{0} × {1} von {2} nach {3}. ",
                Menge, teil.Name, Quelle.Anzeige, ziel.Anzeige) + pachtung;
        }
    }
    /// <summary>
    /// Priced with Umlagerkosten for the Liefern way, which is also what KannUmlagernLiefern
    /// compares against the balance.
    /// </summary>
    public string Umlagerpreis => GewaehltesTeil is null
        ? Uebersetzung.Text("Per KI liefern lassen")
        : Uebersetzung.Text("Per KI liefern lassen · {0:N0} {1}", Lagerregeln.Umlagerkosten(GewaehltesTeil.Teil, Menge, Bestellweg.Liefern), Waehrung);

    /// <summary>Umlagern ist möglich: Recht, Ziel, Quelle, Teil, Platz und Bestand der Quelle passen.</summary>
    private bool Umlagerbar => DarfBestellen
        && !Laedt
        && Ziel is not null
        && Quelle is not null
        && GewaehltesTeil is not null
        && !RegalVoll
        && Lagerregeln.MengeTaugt(GewaehltesTeil.Teil, Menge)
        && Menge <= Quellbestand;

    /// <summary>
    /// Adds to Umlagerbar the requirement that the balance covers the transfer cost.
    /// </summary>
    public bool KannUmlagernLiefern => Umlagerbar
        && GewaehltesTeil is { } liefern
        && Guthaben >= Lagerregeln.Umlagerkosten(liefern.Teil, Menge, Bestellweg.Liefern);

    /// <summary>Selbst fahren geht nur, wo der Zugang es erlaubt.</summary>
    public bool KannUmlagernFahren => Umlagerbar && KannSelbstFahren;

    /// <summary>Die Lager, aus denen sich umlagern lässt: alle außer dem Ziel, im gemischten Verbund nur die derselben Herkunft.</summary>
    private void SammleQuellen()
    {
        // The previous source ID is kept, so the selection survives the rebuild when that branch
        // is still a candidate.
        var vorher = Quelle?.Id;
        Quellen.Clear();
        // Without a Ziel every branch is a candidate; in a mixed group only branches of the same
        // Herkunft as Ziel qualify.
        foreach (var nahe in Niederlassungen.Where(n =>
            n.Id != Ziel?.Id && (!_verbund.Gemischt || Ziel is null || n.Herkunft == Ziel.Herkunft)))
            Quellen.Add(nahe);
        var zuvor = Quellen.FirstOrDefault(n => n.Id == vorher);
        // Fallback order: the previous source, then the first branch whose stock is not empty,
        // then any branch, and null when Quellen is empty.
        Quelle = zuvor
            ?? Quellen.FirstOrDefault(n => !n.LagerLeer)
            ?? Quellen.FirstOrDefault();
        OnPropertyChanged(nameof(HatQuellen));
        MeldeUmlagern();
    }

    /// <summary>
    /// The transfer properties carry no generator attributes, so this must be called after every
    /// change to Laedt, Guthaben, Quelle, part, quantity or stock.
    /// </summary>
    private void MeldeUmlagern()
    {
        OnPropertyChanged(nameof(Quellbestand));
        OnPropertyChanged(nameof(Umlagerhinweis));
        OnPropertyChanged(nameof(Umlagerpreis));
        OnPropertyChanged(nameof(KannUmlagernLiefern));
        OnPropertyChanged(nameof(KannUmlagernFahren));
    }

    partial void OnLaedtChanged(bool value)
    {
        MeldeUmlagern();
    }

    /// <summary>€ oder $: die Preise neu setzen.</summary>
    partial void OnSpielChanged(int value)
    {
        // Price texts switch between dollars and euros with Ats.
        SetzePreise();

        // Die Niederlassungen gehören zum vorigen Spiel.
        Niederlassungen.Clear();
        // Setting Ziel to null runs OnZielChanged, which clears all stock because no branch is
        // left.
        Ziel = null;
    }

    partial void OnGuthabenChanged(decimal value)
    {
        MeldeUmlagern();
    }

    partial void OnZielChanged(Niederlassungszeile? value)
    {
        // A branch of a company whose sheet was not loaded gets a balance of 0.
        Guthaben = _konten.GetValueOrDefault(Zielzugang.Art);
        SammleQuellen();
        // Runs without being awaited; its ApiException ends up in Fehler, and InitializeAsync
        // later awaits a second stock load anyway.
        _ = HoleBestandAsync();
    }

    partial void OnGewaehltesTeilChanged(Teilewahl? value)
    {
        // A new part can have a lower shelf limit than the current quantity.
        BegrenzeMenge();
        MeldeUmlagern();
    }

    partial void OnMengeChanged(int value)
    {
        // When the value is clamped, the nested change sees an in-range value and does nothing
        // further.
        BegrenzeMenge();
        MeldeUmlagern();
    }

    partial void OnQuelleChanged(Niederlassungszeile? value)
    {
        MeldeUmlagern();
    }

    /// <summary>Die Stadt, in der die Teile abgeholt werden.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannHolen), nameof(Abholtext))]
    private Kaufstadt? _abholstadt;

    /// <summary>
    /// Bei welcher Firma abgeholt wird. Nur für den Selbstabholen-Weg.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannHolen), nameof(Abholtext))]
    private Kauffirma? _abholfirma;

    /// <summary>
    /// Shown while the pickup firms of the selected city are loading.
    /// </summary>
    [ObservableProperty] private bool _laedtFirmen;

    /// <summary>Zählt die Aufrufe; eine Antwort, die schon durch einen neueren überholt wurde, landet nicht.</summary>
    private int _firmenlauf;

    /// <summary>
    /// The pickup firm is named only when one is selected; Ziel may be null, so the delivery city
    /// is passed as possibly null.
    /// </summary>
    public string Abholtext => Abholstadt is not null
        ? (Abholfirma is null
            ? Uebersetzung.Text("Abholen in {0}, abliefern in {1}.",
                Stadtanzeige.Name(Abholstadt.Stadt), Stadtanzeige.Name(Ziel?.Stadt))
            : Uebersetzung.Text("Abholen bei {0} in {1}, abliefern in {2}.",
                Abholfirma.Name, Stadtanzeige.Name(Abholstadt.Stadt), Stadtanzeige.Name(Ziel?.Stadt)))
        : Uebersetzung.Text("Wähle noch aus, wo du die Teile abholst.");

    /// <summary>
    /// Example: limit 10 turns 15 into 10, and 0 turns into 1. Without a part the quantity is left
    /// as it is.
    /// </summary>
    private void BegrenzeMenge()
    {
        if (GewaehltesTeil is null) return;
        var hoechst = Hoechstmenge;
        if (Menge > hoechst) Menge = hoechst;
        else if (Menge < 1) Menge = 1;
    }

    private async Task HoleFirmenAsync(Kaufstadt? stadt)
    {
        // Example: city A's call gets run 1 and city B's call gets run 2; when A's answer arrives
        // _firmenlauf is already 2, so A's firms are dropped.
        var lauf = ++_firmenlauf;
        // Clearing before the await means no firms of the previous city remain, even when the new
        // city is null or the request fails.
        Abholfirmen.Clear();
        Abholfirma = null;
        if (stadt is null) return;
        LaedtFirmen = true;
        try
        {
            // Firms are asked from the service of the company that owns Ziel, for the city's own
            // Spiel.
            var firmen = await Zielzugang.Dienst.FirmenAsync(stadt.Spiel, stadt.Stadt);
            if (lauf != _firmenlauf) return;
            foreach (var firma in firmen) Abholfirmen.Add(firma);
            Abholfirma = Abholfirmen.FirstOrDefault();
        }
        catch (ApiException) { }
        finally
        {
            // Only the newest run clears the flag, so an older call finishing late cannot hide the
            // loading state of a newer one.
            if (lauf == _firmenlauf) LaedtFirmen = false;
        }
    }

    /// <summary>Neue Abholstädte: die Länder neu füllen, das gewählte Land möglichst behalten.</summary>
    private void UebernimmStaedte(Kaufstadt[] staedte)
    {
        _alleStaedte = staedte;
        var merke = GewaehltesLand;
        Laender.Clear();
        foreach (var land in staedte.Select(s => s.Land).Distinct().OrderBy(l => l)) Laender.Add(land);
        // The previous country is kept when the new cities still contain it; otherwise the first
        // country, or null when there are none.
        GewaehltesLand = merke is not null && Laender.Contains(merke) ? merke : Laender.FirstOrDefault();
        // Das Ereignis kommt nur, wenn der Wert sich ändert; nach einem Spielwechsel steht das Land aber oft wie zuvor.
        OnGewaehltesLandChanged(GewaehltesLand);
    }

    /// <summary>Das Land, nach dem die Abholstädte gefiltert werden.</summary>
    [ObservableProperty] private string? _gewaehltesLand;

    partial void OnGewaehltesLandChanged(string? value)
    {
        Abholstaedte.Clear();
        // A null country shows every city.
        foreach (var kaufstadt in _alleStaedte.Where(s => value is null || s.Land == value)) Abholstaedte.Add(kaufstadt);
        // Selecting the first city starts the firm load through OnAbholstadtChanged.
        Abholstadt = Abholstaedte.FirstOrDefault();
    }

    /// <summary>
    /// The firm load runs without being awaited; HoleFirmenAsync swallows its own ApiException.
    /// </summary>
    partial void OnAbholstadtChanged(Kaufstadt? value) =>
        _ = HoleFirmenAsync(value);
    public async Task InitializeAsync()
    {
        // Ohne Recht zum Sehen werden keine Niederlassungen geladen.
        if (!DarfSehen)
        {
            // Without the right to view, the page is emptied instead of loaded.
            Niederlassungen.Clear();
            Ziel = null;
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            // The ID of the selected branch is remembered, because the rows are replaced by the
            // ones that arrive from the sheets.
            var vorher = Ziel?.Id;
            var staedte = Array.Empty<Kaufstadt>();
            var zeilen = new List<Niederlassungszeile>();
            // Accounts are rebuilt from scratch, so a company that is skipped now has no balance
            // left over.
            _konten.Clear();
            foreach (var zugang in _verbund.Zugaenge)
            {
                // The same filter as in HoleBestellungenAsync: only companies whose fleet may be
                // viewed or dispatched.
                if (!(zugang.Rechte.DarfFuhrparkSehen || zugang.Rechte.DarfDisposition)) continue;
                if (zugang.Bus && Spiel != 0) continue;
                // Sheets are fetched one after another; any exception aborts the whole load and
                // its message goes to Fehler.
                var blatt = await zugang.Dienst.BlattAsync(Spiel);
                _konten[zugang.Art] = blatt.Guthaben;
                zeilen.AddRange(blatt.Meine);
                // The pickup cities come from the first sheet that has any.
                if (staedte.Length == 0) staedte = blatt.Kaufbar;
            }
            Niederlassungen.Clear();
            foreach (var zeile in zeilen) Niederlassungen.Add(zeile);
            // Die bisher gewählte Niederlassung möglichst behalten.
            var kannErhalten = vorher is { } id ? Niederlassungen.FirstOrDefault(n => n.Id == id) : null;
            // Setting Ziel runs OnZielChanged when the value differs, which also starts a stock
            // load.
            Ziel = kannErhalten ?? Niederlassungen.FirstOrDefault();
            // Set again explicitly because OnZielChanged only runs when Ziel actually changes, yet
            // _konten has just been refilled; the same reason applies to SammleQuellen.
            Guthaben = _konten.GetValueOrDefault(Zielzugang.Art);
            SammleQuellen();
            UebernimmStaedte(staedte);
            // Orders load before stock, and both complete before Laedt is cleared.
            await HoleBestellungenAsync();
            await HoleBestandAsync();
        }
        catch (Exception scheitert) { Fehler = scheitert.Message; }
        finally { Laedt = false; }
    }

    private void SetzePreise()
    {
        // Each part's price text follows the current currency.
        foreach (var teil in Teile) teil.Preistext = teil.Art.Preistext(Ats);
    }

    /// <summary>Leert erst alle Karten, sonst bliebe der Bestand einer Niederlassung am Teil hängen, die den Satz nun nicht mehr schickt.</summary>
    private async Task HoleBestandAsync()
    {
        // Every count is reset first; only parts returned by the server get a new value.
        foreach (var teil in Teile) teil.Bestand = 0;
        if (Ziel is not { } ziel)
        {
            OnPropertyChanged(nameof(Kartentext));
            return;
        }
        try
        {
            // Stock is read through the ApiClient of the company that owns Ziel; an access without
            // one throws InvalidOperationException, which this catch does not take.
            foreach (var karte in await (Zielzugang.Api
                ?? throw new InvalidOperationException()).LagerbestandAsync(ziel.Id))
            {
                // Entries for parts that are not in the catalog are ignored.
                var teil = Teile.FirstOrDefault(t => t.Teil == karte.Teil);
                if (teil is not null) teil.Bestand = karte.Bestand;
            }
        }
        catch (ApiException scheitert) { Fehler = scheitert.Message; }
        // Bestand changes on the part objects are not seen by the generated properties, so every
        // dependent value is announced here by hand.
        OnPropertyChanged(nameof(Kartentext));
        OnPropertyChanged(nameof(RegalVoll));
        OnPropertyChanged(nameof(Hinweis));
        OnPropertyChanged(nameof(KannLiefern));
        OnPropertyChanged(nameof(KannHolen));
        MeldeUmlagern();
    }

    /// <summary>Holt die Bestellungen jeder Firma, deren Fuhrpark gesehen werden darf.</summary>
    private async Task HoleBestellungenAsync()
    {
        // The list is emptied and announced first, so the page shows no orders while the companies
        // are being asked.
        Bestellungen.Clear();
        MeldeBestellzahl();
        foreach (var zugang in _verbund.Zugaenge)
        {
            if (!(zugang.Rechte.DarfFuhrparkSehen || zugang.Rechte.DarfDisposition)) continue;
            // Bus accesses are skipped unless Spiel is 0, exactly as when loading the sheets.
            if (zugang.Bus && Spiel != 0) continue;
            try { Uebernimm(zugang, await Api(zugang).TeilebestellungenAsync()); }
            // Ein Fehler bei einer Firma reißt nicht das ganze Lager mit.
            catch (ApiException) { Uebernimm(zugang, []); }
        }
    }

    /// <summary>
    /// Throws when the access has no client; callers in commands only catch ApiException.
    /// </summary>
    private static ApiClient Api(Firmenzugang zugang) =>
        zugang.Api ?? throw new InvalidOperationException();

    /// <summary>Ersetzt die Bestellzeilen der Firma durch die frischen, im gemischten Verbund die neuesten zuerst.</summary>
    private void Uebernimm(Firmenzugang zugang, Teilebestellung[] frisch)
    {
        var art = zugang.Art;
        // In a single-company group every row is removed; in a mixed group only the rows of this
        // company's Art.
        foreach (var zeile in Bestellungen.Where(zeile => !_verbund.Gemischt || zeile.Art == art).ToList())
            Bestellungen.Remove(zeile);
        foreach (var vertrag in frisch)
            Bestellungen.Add(new Bestellzeile(vertrag) { Abbrechbar = zugang.Rechte.DarfErsatzteile, Art = art });
        if (_verbund.Gemischt)
        {
            // Rows are moved into place instead of replacing the collection, so bindings keep the
            // same instance. Example: rows ordered A, B, C by Bestellt give C, B, A when sorted
            // newest first.
            var reihenfolge = Bestellungen.OrderByDescending(z => z.Vertrag.Bestellt).ToList();
            for (var i = 0; i < reihenfolge.Count; i++)
                Bestellungen.Move(Bestellungen.IndexOf(reihenfolge[i]), i);
        }
        MeldeBestellzahl();
        // A new running order starts the clock; with none left running it stops.
        StelleUhr();
    }

    private void StelleUhr()
    {
        if (Bestellungen.Any(zeile => zeile.Laeuft)) StarteUhr();
        else StoppeUhr();
    }

    private void StarteUhr()
    {
        // The flag prevents registering the tick callback twice.
        if (_uhrLaeuft) return;
        _uhrLaeuft = true;
        _uhr.Starte(TimeSpan.FromSeconds(1), Ticke);
    }

    /// <summary>
    /// Hält die Uhr an, sobald nichts mehr läuft oder die Seite verlassen wird.
    /// </summary>
    private void StoppeUhr()
    {
        // Called for leaving the page as well as when no orders are running.
        _uhrLaeuft = false;
        _uhr.Stoppe();
    }

    /// <summary>
    /// Both commands share BestelleAsync and differ only in the way.
    /// </summary>
    [RelayCommand]
    private Task LiefernAsync() => BestelleAsync(Bestellweg.Liefern);

    [RelayCommand]
    private Task HolenAsync() => BestelleAsync(Bestellweg.Holen);

    private async Task BestelleAsync(Bestellweg weg)
    {
        // The checks are repeated here because a command can still be invoked after the state has
        // changed.
        if (weg == Bestellweg.Liefern ? !KannLiefern : !KannHolen) return;
        if (Ziel is not { } ziel || GewaehltesTeil is not { } teil) return;
        // Die Menge merken, sie kann sich während der Anfrage ändern.
        var bestellt = Menge;
        // Setting Laedt blocks further orders until the finally clears it.
        Laedt = true;
        Fehler = "";
        try
        {
            // The pickup city and firm are sent only for the Holen way; for delivery they are
            // null.
            var vonStadt = weg == Bestellweg.Holen ? Abholstadt?.Stadt : null;
            var vonFirma = weg == Bestellweg.Holen ? Abholfirma?.Name : null;
            // The access is captured before the await, so the answer and the debit belong to the
            // same company even if Ziel changes meanwhile.
            var zugang = Zielzugang;
            var frisch = await Api(zugang).TeileBestellenAsync(
                new Bestellwunsch(ziel.Id, teil.Teil, bestellt, weg, vonStadt, vonFirma));
            Uebernimm(zugang, frisch);
            // Debited locally with the remembered quantity, not with a possibly changed Menge.
            Zahle(zugang.Art, Lagerregeln.Kosten(teil.Teil, bestellt, weg));
            // For Holen the message names the pickup city; KannHolen has already required that
            // Abholstadt is set.
            _meldungen.Erfolg(weg == Bestellweg.Liefern
                ? Uebersetzung.Text("{0} × {1} sind unterwegs nach {2}.", bestellt, teil.Name, Stadtanzeige.Name(ziel.Stadt))
                : Uebersetzung.Text("{0} × {1} liegen in {2} bereit. Der Fahrauftrag steht in der Dispo.", bestellt, teil.Name, Stadtanzeige.Name(vonStadt!)));
        }
        catch (ApiException scheitert) { Fehler = scheitert.Message; _meldungen.Fehler(scheitert.Message); }
        finally { Laedt = false; }
    }

    /// <summary>
    /// Liefern here means transfer by AI delivery, Holen means the user drives it.
    /// </summary>
    [RelayCommand]
    private Task UmlagernLiefernAsync() => UmlagereAsync(Bestellweg.Liefern);

    [RelayCommand]
    private Task UmlagernFahrenAsync() => UmlagereAsync(Bestellweg.Holen);

    /// <summary>Holen heißt hier: selbst fahren.</summary>
    private async Task UmlagereAsync(Bestellweg weg)
    {
        // Flags are checked again, as in BestelleAsync.
        if (weg == Bestellweg.Liefern ? !KannUmlagernLiefern : !KannUmlagernFahren) return;
        if (Ziel is not { } ziel || Quelle is not { } quelle || GewaehltesTeil is not { } teil) return;
        // The quantity is remembered, since Menge may change during the request.
        var umgelagert = Menge;
        Laedt = true;
        Fehler = "";
        try
        {
            var zugang = Zielzugang;
            // Sent through the client of the company that owns Ziel, with source and target branch
            // IDs.
            var frisch = await Api(zugang).TeileUmlagernAsync(
                new Umlagerwunsch(quelle.Id, ziel.Id, teil.Teil, umgelagert, weg));
            Uebernimm(zugang, frisch);
            _meldungen.Erfolg(weg == Bestellweg.Liefern
                ? Uebersetzung.Text("{0} × {1} sind unterwegs von {2} nach {3}.",
                    umgelagert, teil.Name, Stadtanzeige.Name(quelle.Stadt), Stadtanzeige.Name(ziel.Stadt))
                : Uebersetzung.Text("{0} × {1} liegen in {2} bereit. Der Fahrauftrag nach {3} steht in der Dispo.",
                    umgelagert, teil.Name, Stadtanzeige.Name(quelle.Stadt), Stadtanzeige.Name(ziel.Stadt)));
            // Both stocks have changed, so everything is reloaded; InitializeAsync sets and clears
            // Laedt on its own and reports its errors in Fehler.
            Laedt = false;
            await InitializeAsync();
        }
        catch (ApiException scheitert) { Fehler = scheitert.Message; _meldungen.Fehler(scheitert.Message); }
        finally { Laedt = false; }
    }

    [RelayCommand]
    private async Task BrichAbAsync(Bestellzeile bestellung)
    {
        // Ignored without a row, without the right to order, or while another request runs.
        if (bestellung is null || !DarfBestellen || Laedt) return;
        Laedt = true;
        Fehler = "";
        try
        {
            // The company comes from the row's Art, not from the selected branch, so orders of any
            // company in the group can be cancelled.
            var zugang = _verbund.Fuer(bestellung.Art);
            Uebernimm(zugang, await Api(zugang).BestellungAbbrechenAsync(bestellung.Id));
            // A negative amount refunds the row's cost to that company's account.
            Zahle(zugang.Art, -bestellung.Kosten);
            // A cancelled transfer changes the stock of two branches, so the whole page is
            // reloaded instead of only the orders.
            if (bestellung.Vertrag.Umlagerung)
            {
                // Die Lager haben sich geändert, also alles neu laden.
                _meldungen.Erfolg(Uebersetzung.Text("Umlagerung abgebrochen, die Teile liegen wieder an ihrem alten Platz."));
                Laedt = false;
                await InitializeAsync();
            }
            else _meldungen.Erfolg(Uebersetzung.Text("Bestellung abgebrochen, das Geld ist zurück."));
        }
        catch (ApiException scheitert) { Fehler = scheitert.Message; _meldungen.Fehler(scheitert.Message); }
        finally { Laedt = false; }
    }
}
