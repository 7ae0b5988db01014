/*
 * Gathers the workshop orders of every company access in the Firmenverbund into one list, split
 * into waiting, in-work and ready groups, and shows the workshop slots of each branch. It also
 * runs the commands for taking over, cancelling, bringing back to the yard and buying slots.
 * InitializeAsync fills three dictionaries keyed by Firmenart with balances, branches and orders.
 * UebernimmNiederlassungen and Uebernimm then rebuild the observable collections from those
 * dictionaries. Each server-bound command writes the server's answer back into the matching
 * dictionary and rebuilds, so the dictionaries stay the source for every list. A timer runs only
 * while some order is in work, Laedt locks the commands during requests, and Verlasse detaches
 * everything.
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
/// Die Werkstatt: alle Werkstattaufträge der Firmen im Verbund in einer
/// Liste, nach Status gruppiert (wartet, in Arbeit, abholbereit). Mechaniker
/// übernehmen wartende Aufträge, ein offener Auftrag lässt sich abbrechen,
/// und ein fertiges Fahrzeug kommt mit „Auf den Hof“ zurück. Dazu lassen sich
/// Werkstattplätze in einer Niederlassung dazukaufen.
/// </summary>
public sealed partial class WartungViewModel : ObservableObject, ISeitenabschied
{
    /// <summary>
    /// Supplies the accesses, their services and rights. The Geaendert subscription made in the
    /// constructor holds this instance until Verlasse removes it.
    /// </summary>
    private readonly Firmenverbund _verbund;
    private readonly INiederlassungsmeldung _meldungen;
    private readonly ITakt _uhr;
    /// <summary>
    /// Lets StarteUhr skip a restart when StelleUhr runs again while the timer is already going.
    /// StoppeUhr resets it.
    /// </summary>
    private bool _uhrLaeuft;

    /// <summary>Das Guthaben je Firma, von dem abgebucht wird.</summary>
    private readonly Dictionary<Firmenart, decimal> _konten = [];

    /// <summary>Die eigenen Niederlassungen je Firma.</summary>
    private readonly Dictionary<Firmenart, Niederlassungszeile[]> _meine = [];

    /// <summary>Die Werkstattaufträge je Firma.</summary>
    private readonly Dictionary<Firmenart, Werkstattauftrag[]> _auftraegeJeFirma = [];

    /// <summary>
    /// Holds every displayed row. Wartende, Laufende and Erledigte hold the same row objects, each
    /// row in exactly one of them: Offen, else InArbeit, else Erledigte.
    /// </summary>
    public ObservableCollection<Werkstattauftragszeile> Auftraege { get; } = [];

    public ObservableCollection<Werkstattauftragszeile> Wartende { get; } = [];

    public ObservableCollection<Werkstattauftragszeile> Laufende { get; } = [];

    public ObservableCollection<Werkstattauftragszeile> Erledigte { get; } = [];

    public ObservableCollection<Werkstattplatzzeile> Plaetze { get; } = [];

    /// <summary>
    /// Snapshot of the merged orders of all accesses, taken in Uebernimm before the Spiel filter
    /// and the hiding of older finished orders.
    /// </summary>
    private Werkstattauftrag[] _alle = [];

    /// <summary>Die eigenen Niederlassungen aller Firmen des Verbunds in
    /// Zugangsreihenfolge.</summary>
    public ObservableCollection<Niederlassungszeile> WerkstattNiederlassungen { get; } = [];

    /// <summary>
    /// Switches between the workshop part and the storage part. IstWerkstatt and IstLager are
    /// computed from it, so they are notified with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstWerkstatt)), NotifyPropertyChangedFor(nameof(IstLager))]
    public partial bool LagerOffen { get; set; }

    /// <summary>
    /// A change only re-notifies the group visibilities through OnFilterChanged; the collections
    /// are not rebuilt.
    /// </summary>
    [ObservableProperty]
    public partial int Filter { get; set; }

    /// <summary>
    /// The branch slots are bought for. Changing it also reloads Guthaben in
    /// OnWerkstattZielChanged, because the shown balance belongs to this branch's access.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Werkstattplatztext))]
    [NotifyPropertyChangedFor(nameof(WerkstattAusbaubar))]
    [NotifyPropertyChangedFor(nameof(Werkstattausbautext))]
    [NotifyPropertyChangedFor(nameof(KeineWerkstattNiederlassung))]
    [NotifyPropertyChangedFor(nameof(DarfWerkstattAusbauen))]
    public partial Niederlassungszeile? WerkstattZiel { get; set; }

    /// <summary>
    /// Shows only the balance of the access owning WerkstattZiel, not a sum over the group.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Werkstattausbautext))]
    public partial decimal Guthaben { get; set; }

    /// <summary>
    /// True while a request is pending; every Kann* property and BaueWerkstattplatzAsync check it
    /// so no second request starts.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannUebernehmen))]
    [NotifyPropertyChangedFor(nameof(KannAbbrechen))]
    [NotifyPropertyChangedFor(nameof(KannAufDenHof))]
    public partial bool Laedt { get; set; }

    /// <summary>
    /// Chosen again by Id after each rebuild, because the rebuild replaces all row objects.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAuftrag))]
    [NotifyPropertyChangedFor(nameof(KannUebernehmen))]
    [NotifyPropertyChangedFor(nameof(KannAbbrechen))]
    [NotifyPropertyChangedFor(nameof(Uebernehmenhinweis))]
    [NotifyPropertyChangedFor(nameof(KannAufDenHof))]
    [NotifyPropertyChangedFor(nameof(ZeigeAufDenHof))]
    [NotifyPropertyChangedFor(nameof(ZeigeUebernehmen))]
    [NotifyPropertyChangedFor(nameof(ZeigeAbbrechen))]
    [NotifyPropertyChangedFor(nameof(DarfUebernehmen))]
    [NotifyPropertyChangedFor(nameof(DarfAbbrechen))]
    public partial Werkstattauftragszeile? Gewaehlt { get; set; }

    /// <summary>
    /// Reset on every selection change and at the start of BrichAbAsync, so a pending confirmation
    /// never carries over to another order.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KeineFrage))]
    public partial bool FrageAbbrechen { get; set; }

    /// <summary>
    /// Compared with 0 and 1 throughout: orders are filtered on it, a value of 1 shows "$", and a
    /// change reloads everything.
    /// </summary>
    [ObservableProperty]
    public partial int Spiel { get; set; }

    [ObservableProperty]
    public partial string Fehler { get; set; } = "";

    /// <summary>
    /// Wraps a single service and its rights into a one-member group via Firmenverbund.Einzeln.
    /// </summary>
    public WartungViewModel(
        INiederlassungsdienst dienst,
        INiederlassungsrechte rechte,
        INiederlassungsmeldung meldungen,
        LagerViewModel lager,
        ApiClient api,
        ITakt uhr)
        : this(Firmenverbund.Einzeln(dienst, rechte, api), meldungen, lager, uhr)
    { }

    public WartungViewModel(Firmenverbund verbund, INiederlassungsmeldung meldungen, LagerViewModel lager, ITakt uhr)
    {
        _uhr = uhr;
        _verbund = verbund;
        _meldungen = meldungen;
        Lager = lager;
        // Permission changes only re-raise notifications; nothing is reloaded here.
        _verbund.Geaendert += AufRechte;
    }

    /// <summary>
    /// Hält die Uhr an, meldet sich von den Rechten ab und verlässt auch den
    /// Lagerteil.
    /// </summary>
    public void Verlasse()
    {
        // Stops the timer first so no tick can start a reload after the page is left.
        StoppeUhr();
        _verbund.Geaendert -= AufRechte;
        Lager.Verlasse();
    }

    /// <summary>
    /// Mirrors Gemischt; it is also what makes Uebernimm re-sort orders and StammVon restrict
    /// vehicles by company.
    /// </summary>
    public bool ZeigeFirmenschild => _verbund.Gemischt;

    /// <summary>
    /// All returns true on an empty sequence, so an empty group counts as bus-only and the game
    /// choice is hidden.
    /// </summary>
    private bool ImBusunternehmen => _verbund.Zugaenge.All(zugang => zugang.Bus);

    private Firmenzugang Zugang(Firmenart art) => _verbund.Fuer(art);

    /// <summary>Der Zugang der gewählten Niederlassung, sonst der erste im
    /// Verbund.</summary>
    private Firmenzugang Zielzugang =>
        WerkstattZiel is { } n
            ? Zugang(n.Herkunft)
            : _verbund.Erster;

    /// <summary>Der Zugang des gewählten Auftrags, sonst der erste im
    /// Verbund.</summary>
    private Firmenzugang Auftragszugang =>
        Gewaehlt is { } z
            ? Zugang(z.Art)
            : _verbund.Erster;

    /// <summary>Bucht vom Konto einer Firma ab; gehört das Konto zur gewählten
    /// Niederlassung, zeigt das Guthaben den neuen Stand.</summary>
    private void Zahle(Firmenart art, decimal betrag)
    {
        // GetValueOrDefault yields 0 for an account never loaded, so paying 5000 there leaves
        // -5000.
        _konten[art] = _konten.GetValueOrDefault(art) - betrag;
        // Guthaben follows only if the paying access is the one of the currently chosen branch;
        // otherwise only the dictionary changes.
        if (Zugang(art).Art == Zielzugang.Art)
        {
            Guthaben = _konten[art];
        }
    }

    private void AufRechte()
    {
        // These properties are computed from rights and have no backing field, so they must be
        // re-raised by hand when rights change.
        OnPropertyChanged(nameof(DarfUebernehmen));
        OnPropertyChanged(nameof(DarfAbbrechen));
        OnPropertyChanged(nameof(ZeigeUebernehmen));
        OnPropertyChanged(nameof(ZeigeAbbrechen));
        OnPropertyChanged(nameof(DarfWerkstattAusbauen));
        OnPropertyChanged(nameof(WerkstattAusbaubar));
        OnPropertyChanged(nameof(ZeigeSpielwahl));
        OnPropertyChanged(nameof(ZeigeAufDenHof));
        OnPropertyChanged(nameof(KannAufDenHof));
        MeldeAuswahl();
    }

    public LagerViewModel Lager { get; }

    // IstWerkstatt/IstLager und IstEts2/IstAts spiegeln LagerOffen und Spiel
    // für die RadioButton-Paare.
    public bool IstWerkstatt
    {
        // The setters act only on true, so the radio button being cleared, which sets false,
        // leaves LagerOffen alone.
        get => !LagerOffen;
        set { if (value) { LagerOffen = false; } }
    }

    public bool IstLager
    {
        get => LagerOffen;
        set { if (value) { LagerOffen = true; } }
    }

    public bool IstEts2
    {
        get => Spiel == 0;
        set { if (value) { Spiel = 0; } }
    }

    public bool IstAts
    {
        get => Spiel == 1;
        // Refuses the switch to 1 while the game choice is hidden, keeping bus-only groups on 0.
        set { if (value && ZeigeSpielwahl) { Spiel = 1; } }
    }

    /// <summary>Besteht der Verbund nur aus Busunternehmen, entfällt die
    /// Spielwahl.</summary>
    public bool ZeigeSpielwahl => !ImBusunternehmen;

    // Statusfilter der Auftragsliste: 0 alle, 1 wartet, 2 in Arbeit, 3 fertig.
    public bool FilterAlle
    {
        get => Filter == 0;
        set { if (value) { Filter = 0; } }
    }

    public bool FilterWartet
    {
        get => Filter == 1;
        set { if (value) { Filter = 1; } }
    }

    public bool FilterInArbeit
    {
        get => Filter == 2;
        set { if (value) { Filter = 2; } }
    }

    public bool FilterFertig
    {
        get => Filter == 3;
        set { if (value) { Filter = 3; } }
    }

    /// <summary>
    /// A group shows only when it has rows and the filter is 0 or its own number.
    /// </summary>
    public bool ZeigeWartende => Wartende.Count > 0 && Filter is 0 or 1;

    public bool ZeigeLaufende => Laufende.Count > 0 && Filter is 0 or 2;

    public bool ZeigeErledigte => Erledigte.Count > 0 && Filter is 0 or 3;

    /// <summary>
    /// For example, with Filter 3, two waiting orders and none ready, no group is visible, so this
    /// turns true and an empty-filter hint can appear.
    /// </summary>
    public bool FilterLeer => Auftraege.Count > 0 && !ZeigeWartende && !ZeigeLaufende && !ZeigeErledigte;

    public string Wartendetitel => Uebersetzung.Text("Wartet · {0}", Wartende.Count);

    public string Laufendetitel => Uebersetzung.Text("In Arbeit · {0}", Laufende.Count);

    public string Erledigtetitel => Uebersetzung.Text("Abholbereit · {0}", Erledigte.Count);

    public int Wartezahl => Wartende.Count;

    public bool HatWartende => Wartende.Count > 0;

    /// <summary>
    /// The group properties are computed, so this must follow every rebuild and every filter
    /// change.
    /// </summary>
    private void MeldeGruppen()
    {
        OnPropertyChanged(nameof(FilterAlle));
        OnPropertyChanged(nameof(FilterWartet));
        OnPropertyChanged(nameof(FilterInArbeit));
        OnPropertyChanged(nameof(FilterFertig));
        OnPropertyChanged(nameof(ZeigeWartende));
        OnPropertyChanged(nameof(ZeigeLaufende));
        OnPropertyChanged(nameof(ZeigeErledigte));
        OnPropertyChanged(nameof(FilterLeer));
        OnPropertyChanged(nameof(Wartendetitel));
        OnPropertyChanged(nameof(Laufendetitel));
        OnPropertyChanged(nameof(Erledigtetitel));
        OnPropertyChanged(nameof(Wartezahl));
        OnPropertyChanged(nameof(HatWartende));
    }

    /// <summary>
    /// True when at least one access in the group has workshop viewing rights.
    /// </summary>
    public bool DarfSehen => _verbund.Irgendeine(DarfWerkstattSehen);

    /// <summary>
    /// Requires the general view right plus at least one of fleet, dispatch or mechanic rights.
    /// </summary>
    private static bool DarfWerkstattSehen(INiederlassungsrechte rechte) =>
        (rechte.DarfFuhrparkSehen || rechte.DarfDisposition || rechte.DarfMechaniker) && rechte.DarfSehen;

    /// <summary>
    /// With a selection, the rights of that order's own access decide; without one, any access with
    /// mechanic rights is enough.
    /// </summary>
    public bool DarfUebernehmen =>
        Gewaehlt is not null
            ? Auftragszugang.Rechte.DarfMechaniker
            : _verbund.Irgendeine(rechte => rechte.DarfMechaniker);

    public bool DarfAbbrechen =>
        Gewaehlt is not null
            ? Auftragszugang.Rechte.DarfReparieren
            : _verbund.Irgendeine(rechte => rechte.DarfReparieren);

    /// <summary>
    /// Falls back to the first access of the group when no branch is chosen.
    /// </summary>
    public bool DarfWerkstattAusbauen => Zielzugang.Rechte.DarfAnlegen;

    public bool KeineWerkstattNiederlassung => WerkstattZiel is null;

    public string Werkstattplatztext =>
        WerkstattZiel is { } n
            ? Uebersetzung.Text("{0} / {1} Plätze belegt", n.WerkstattBelegt, n.Werkstattplaetze)
            : "";

    public bool WerkstattAusbaubar => DarfWerkstattAusbauen && WerkstattZiel is { } n && n.WerkstattAusbaubar;

    /// <summary>
    /// The price is read from the current slot count, so it rises as slots are bought.
    /// </summary>
    public string Werkstattausbautext =>
        WerkstattZiel is { } n
            ? Uebersetzung.Text("Werkstattplatz dazukaufen für {0:N0} {1}", Ausbauregeln.Preis(Ausbauart.Werkstatt, n.Werkstattplaetze), Waehrung)
            : "";

    public bool KeineFrage => !FrageAbbrechen;

    public bool ZeigeUebernehmenhinweis => Uebernehmenhinweis.Length > 0;

    public bool ZeigeAuftrag => Gewaehlt is not null;

    public bool KeineAuftraege => Auftraege.Count == 0;

    public string Zaehlertext
    {
        get
        {
            // Counts only rows that survive the rebuild, that is rows of the current game, with
            // older finished orders dropped.
            var wartend = Auftraege.Count(a => a.Offen);
            var inArbeit = Auftraege.Count(a => a.InArbeit);
            var abholbereit = Auftraege.Count(a => a.Abholbereit);
            // The ready part is left out of the text when it is zero.
            return abholbereit > 0
                ? Uebersetzung.Text("{0} warten · {1} in Arbeit · {2} abholbereit", wartend, inArbeit, abholbereit)
                : Uebersetzung.Text("{0} warten · {1} in Arbeit", wartend, inArbeit);
        }
    }

    /// <summary>
    /// External orders cannot be taken over, but KannAbbrechen has no Extern check, so they can
    /// still be cancelled.
    /// </summary>
    public bool KannUebernehmen => Gewaehlt is { Offen: true, Extern: false } && DarfUebernehmen && !Laedt;

    public bool KannAbbrechen => Gewaehlt is { Offen: true } && DarfAbbrechen && !Laedt;

    public bool ZeigeUebernehmen => Gewaehlt is { Offen: true, Extern: false } && DarfUebernehmen;

    public bool ZeigeAbbrechen => Gewaehlt is { Offen: true } && DarfAbbrechen;

    /// <summary>
    /// The vehicle is still in the workshop but no longer has an order, which is the state left
    /// after the work ends.
    /// </summary>
    public bool ZeigeAufDenHof =>
        Gewaehlt?.Stamm is { InWerkstatt: true, HatWerkstattauftrag: false }
        && Auftragszugang.Rechte.DarfSehen;

    public bool KannAufDenHof => ZeigeAufDenHof && !Laedt;

    /// <summary>
    /// The cases are tried in order: Offen wins first, and the external in-work case must come
    /// before the general in-work case.
    /// </summary>
    public string Uebernehmenhinweis => Gewaehlt switch
    {
        null => "",
        { Offen: true } => DarfUebernehmen
            ? Uebersetzung.Text("Mit dem Übernehmen belegt das Fahrzeug einen Werkstattplatz, und die Zeit läuft.")
            : Uebersetzung.Text("Der Auftrag wartet auf einen Mechaniker."),
        { InArbeit: true, Extern: true } => Uebersetzung.Text("Die fremde Werkstatt arbeitet, du musst nichts tun."),
        { InArbeit: true } => Uebersetzung.Text("Die Werkstatt arbeitet. Danach holst du das Fahrzeug hier mit „Auf den Hof“ zurück."),
        { Abholbereit: true } => Uebersetzung.Text("Das Fahrzeug steht noch in der Werkstatt. Erst nach „Auf den Hof“ ist es wieder auf seinem Stellplatz und kann fahren."),
        _ => "",
    };

    private string Waehrung => Spiel == 1 ? "$" : "€";

    /// <summary>
    /// Lädt für jede Firma, deren Werkstatt sichtbar ist, Guthaben,
    /// Niederlassungen und Werkstattaufträge des gewählten Spiels; ein
    /// Busunternehmen nur bei ETS 2. Danach lädt auch der Lagerteil.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Without viewing rights only Auftraege is cleared; StelleUhr then stops the timer because
        // no row is in work.
        if (!DarfSehen)
        {
            Auftraege.Clear();
            StelleUhr();
            return;
        }

        Laedt = true;
        Fehler = "";
        try
        {
            // Cleared first, so an access skipped this time leaves no stale data behind.
            _konten.Clear();
            _meine.Clear();
            _auftraegeJeFirma.Clear();
            foreach (var zugang in _verbund.Zugaenge)
            {
                // && binds tighter than ||, so an access is skipped when it lacks viewing rights,
                // or when it is a bus company and Spiel is not 0.
                if (!DarfWerkstattSehen(zugang.Rechte) || Spiel != 0 && zugang.Bus)
                {
                    continue;
                }

                // Accesses load one after another; the first exception ends the loop, sets Fehler
                // and leaves the lists unbuilt.
                var blatt = await zugang.Dienst.BlattAsync(Spiel, default);
                _konten[zugang.Art] = blatt.Guthaben;
                _meine[zugang.Art] = blatt.Meine;
                _auftraegeJeFirma[zugang.Art] = await zugang.Dienst.WerkstattauftraegeAsync(default);
            }
            // Branches must come first, because Uebernimm finds each order's vehicle through
            // StammVon in WerkstattNiederlassungen.
            UebernimmNiederlassungen();
            Uebernimm();
            Guthaben = _konten.GetValueOrDefault(Zielzugang.Art);
            // The storage part loads only after the workshop data succeeded.
            await Lager.InitializeAsync();
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
        }
        finally
        {
            // Cleared in finally so the commands unlock even after an error.
            Laedt = false;
        }
    }

    /// <summary>Übernimmt die Niederlassungen einer Firma aus einer Antwort des
    /// Servers.</summary>
    private void UebernimmNiederlassungen(Firmenart art, Niederlassungszeile[] meine)
    {
        // Keyed through Zugang(art).Art, the same key InitializeAsync and the rebuilds use.
        _meine[Zugang(art).Art] = meine;
        UebernimmNiederlassungen();
    }

    /// <summary>Baut Niederlassungen und Plätze aus allen Firmen des Verbunds
    /// neu auf. Die gewählte Niederlassung bleibt, solange es sie noch gibt,
    /// sonst wird die erste gewählt.</summary>
    private void UebernimmNiederlassungen()
    {
        // Kept by Id, because the rebuild creates the list anew.
        var alte = WerkstattZiel?.Id;
        // Branches are concatenated in the order of the accesses; an access without loaded data
        // adds nothing.
        var alleFinden = _verbund.Zugaenge.SelectMany(zugang =>
            _meine.GetValueOrDefault(zugang.Art) ?? []).ToArray();

        WerkstattNiederlassungen.Clear();
        foreach (var n in alleFinden)
        {
            WerkstattNiederlassungen.Add(n);
        }

        Plaetze.Clear();
        foreach (var n in alleFinden)
        {
            Plaetze.Add(new Werkstattplatzzeile(n.Stadt, n.WerkstattBelegt, n.Werkstattplaetze, n.Herkunft));
        }
        // Falls back to the first branch when the old one vanished, or to null when none are left.
        // Either way OnWerkstattZielChanged refreshes Guthaben.
        WerkstattZiel = alte is { } id
            ? WerkstattNiederlassungen.FirstOrDefault(n => n.Id == id) ?? WerkstattNiederlassungen.FirstOrDefault()
            : WerkstattNiederlassungen.FirstOrDefault();
    }

    /// <summary>Übernimmt die Werkstattaufträge einer Firma aus einer Antwort
    /// des Servers.</summary>
    private void Uebernimm(Firmenart art, Werkstattauftrag[] auftraege)
    {
        _auftraegeJeFirma[Zugang(art).Art] = auftraege;
        Uebernimm();
    }

    /// <summary>
    /// Baut die Auftragsliste und ihre Gruppen für das gewählte Spiel neu auf.
    /// Von den abgeschlossenen Aufträgen eines Fahrzeugs zählt nur der jüngste,
    /// und nur solange das Fahrzeug noch ohne Auftrag in der Werkstatt steht.
    /// </summary>
    private void Uebernimm()
    {
        // Orders of all accesses in access order; with one access the server's order stays as is.
        var alle = _verbund.Zugaenge.SelectMany(zugang =>
            _auftraegeJeFirma.GetValueOrDefault(zugang.Art) ?? []).ToArray();
        if (_verbund.Gemischt)
        {
            // In a mixed group, orders are sorted by Zustand and, within each state, newest
            // ErteiltAm first.
            alle = alle.OrderBy(a => a.Zustand).ThenByDescending(a => a.ErteiltAm).ToArray();
        }
        _alle = alle;

        var alteId = Gewaehlt?.Id;
        Auftraege.Clear();
        Wartende.Clear();
        Laufende.Clear();
        Erledigte.Clear();

        // Among orders that are not running, keeps one Id per vehicle: the one with the latest
        // AbgeschlossenAm. For example, with two closed orders of truck 7, only the later one
        // stays. IstAnhaenger is part of the key, so a truck and a trailer with the same Id are
        // kept apart. The grouping runs before the game filter.
        var juengste = alle
            .Where(a => !a.Laeuft)
            .GroupBy(a => (a.FahrzeugId, a.IstAnhaenger))
            .Select(gruppe => gruppe.OrderByDescending(a => a.AbgeschlossenAm).First().Id)
            .ToHashSet();

        // Only orders of the current game become rows.
        foreach (var auftrag in alle.Where(a => a.Spiel == Spiel))
        {
            var stamm = StammVon(auftrag);
            if (!auftrag.Laeuft)
            {
                // Finished orders need to be the newest for their vehicle and need a known
                // vehicle.
                if (!juengste.Contains(auftrag.Id) || stamm is null)
                {
                    continue;
                }
                // A finished order stays visible only while its vehicle is still in the workshop
                // and has no new order.
                if (stamm.InWerkstattSeit is null || stamm.HatWerkstattauftrag)
                {
                    continue;
                }
            }

            // Each row carries its vehicle so ZeigeAufDenHof and HoleAufDenHofAsync can read
            // workshop state and Id.
            var zeile = new Werkstattauftragszeile(auftrag) { Stamm = stamm };
            Auftraege.Add(zeile);
            if (zeile.Offen)
            {
                Wartende.Add(zeile);
            }
            else if (zeile.InArbeit)
            {
                Laufende.Add(zeile);
            }
            else
            {
                Erledigte.Add(zeile);
            }
        }
        MeldeGruppen();

        // Restores the selection on the new row object; the change handler then moves the Aktiv
        // marker to it.
        Gewaehlt = alteId is { } id
            ? Auftraege.FirstOrDefault(z => z.Id == id) ?? Auftraege.FirstOrDefault()
            : Auftraege.FirstOrDefault();
        OnPropertyChanged(nameof(KeineAuftraege));
        OnPropertyChanged(nameof(Zaehlertext));
        // Starts or stops the timer according to whether any rebuilt row is in work.
        StelleUhr();
    }

    /// <summary>Das Fahrzeug eines Auftrags aus den Niederlassungen; im
    /// gemischten Verbund nur aus denen seiner Firma.</summary>
    private Fahrzeugzeile? StammVon(Werkstattauftrag auftrag) =>
        WerkstattNiederlassungen
            .Where(n => !_verbund.Gemischt || n.Herkunft == auftrag.Herkunft)
            .SelectMany(n => (auftrag.IstAnhaenger ? n.Anhaengerliste : n.Lkws) ?? [])
            .FirstOrDefault(f => f.Id == auftrag.FahrzeugId);

    /// <summary>
    /// Re-raises the selection-dependent button states and hint.
    /// </summary>
    private void MeldeAuswahl()
    {
        OnPropertyChanged(nameof(KannUebernehmen));
        OnPropertyChanged(nameof(KannAbbrechen));
        OnPropertyChanged(nameof(Uebernehmenhinweis));
        OnPropertyChanged(nameof(ZeigeUebernehmenhinweis));
    }

    /// <summary>Aktualisiert die Restzeiten; ist ein laufender Auftrag fertig,
    /// wird neu geladen.</summary>
    private void Ticke()
    {
        foreach (var zeile in Auftraege)
        {
            zeile.Tick();
        }
        // A reload starts as soon as any in-work order has reached zero remaining time. It is not
        // awaited, so its errors land in Fehler through InitializeAsync's catch.
        if (Auftraege.Any(a => a.InArbeit && a.Auftrag.Restzeit <= TimeSpan.Zero))
        {
            _ = InitializeAsync();
        }
    }

    private void StelleUhr()
    {
        // The timer is only needed while some row counts down.
        if (Auftraege.Any(a => a.InArbeit))
        {
            StarteUhr();
            return;
        }
        StoppeUhr();
    }

    private void StarteUhr()
    {
        if (_uhrLaeuft)
        {
            return;
        }
        _uhrLaeuft = true;
        // Ticks every 30 seconds, so a finished order is noticed at most about that late.
        _uhr.Starte(TimeSpan.FromSeconds(30), Ticke);
    }

    private void StoppeUhr()
    {
        // Always calls Stoppe, even if the timer was not started.
        _uhrLaeuft = false;
        _uhr.Stoppe();
    }

    [RelayCommand]
    private async Task BaueWerkstattplatzAsync()
    {
        var ziel = WerkstattZiel;
        // Repeats the button checks, because the command can run while the state has changed.
        if (ziel is null || !DarfWerkstattAusbauen || Laedt)
        {
            return;
        }

        var plaetze = ziel.Werkstattplaetze;
        // Stops at the highest slot count and names the limit in the error.
        if (!Ausbauregeln.KannBauen(Ausbauart.Werkstatt, plaetze))
        {
            Fehler = Uebersetzung.Text("Mehr als {0} gehen hier nicht.", Ausbauregeln.Hoechstens(Ausbauart.Werkstatt));
            return;
        }

        var preis = Ausbauregeln.Preis(Ausbauart.Werkstatt, plaetze);
        // Guthaben is the balance of the chosen branch's access, the same account Zahle deducts
        // from later.
        if (Guthaben < preis)
        {
            Fehler = Ausbauregeln.Fehltext(Guthaben, preis, ziel.Spiel);
            return;
        }

        Laedt = true;
        Fehler = "";
        try
        {
            // Taken before the await, because the rebuild that follows may change WerkstattZiel
            // and so Zielzugang.
            var zugang = Zielzugang;
            var art = zugang.Art;
            var meine = await zugang.Dienst.AusbauenAsync(new Ausbauwunsch(ziel.Id, Ausbauart.Werkstatt), default);
            // Branches are rebuilt before paying, so Zahle compares against the target branch
            // after the rebuild.
            UebernimmNiederlassungen(art, meine);
            // The balance is only reduced locally by the shown price; it is not read back from the
            // server.
            Zahle(zugang.Art, preis);
            _meldungen.Erfolg(Uebersetzung.Text(
                "Werkstattplatz in {0} gekauft, {1:N0} {2} weg.",
                Stadtanzeige.Name(ziel.Stadt), preis, ziel.Spiel == 1 ? "$" : "€"));
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private void Waehle(Werkstattauftragszeile zeile)
    {
        // Selecting a row also resets any pending cancel question through OnGewaehltChanged.
        Gewaehlt = zeile;
    }

    [RelayCommand]
    private void FrageAbbruch()
    {
        // The confirmation opens only when cancelling is currently allowed, so it cannot open
        // during a request.
        if (KannAbbrechen)
        {
            FrageAbbrechen = true;
        }
    }

    [RelayCommand]
    private void Lassen()
    {
        FrageAbbrechen = false;
    }

    [RelayCommand]
    private async Task UebernimmAuftragAsync()
    {
        // Captured, because the rebuild replaces Gewaehlt with a new row; the message below still
        // uses this old row.
        var zeile = Gewaehlt;
        if (zeile is null || !KannUebernehmen)
        {
            return;
        }

        Laedt = true;
        Fehler = "";
        try
        {
            var art = zeile.Art;
            var auftraege = await Zugang(zeile.Art).Dienst.WerkstattauftragUebernehmenAsync(zeile.Id, default);
            // Mit der Übernahme belegt das Fahrzeug einen Platz: die Niederlassungen kommen neu, damit die
            // Plätze und der Stamm des Auftrags es zeigen, bevor die Auftragsliste neu gebaut wird.
            UebernimmNiederlassungen(art, (await Zugang(art).Dienst.BlattAsync(Spiel, default)).Meine);
            // Runs after the branches are reloaded, so the new rows find the vehicle in its
            // updated state.
            Uebernimm(art, auftraege);
            _meldungen.Erfolg(Uebersetzung.Text("{0} ist in der Werkstatt {1}, {2}.", zeile.Fahrzeug, zeile.Niederlassung, zeile.Stundentext));
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task HoleAufDenHofAsync()
    {
        var zeile = Gewaehlt;
        // A vehicle is needed because its Id and trailer flag go into the request.
        if (zeile?.Stamm is not { } stamm || !KannAufDenHof)
        {
            return;
        }

        Laedt = true;
        Fehler = "";
        try
        {
            var art = zeile.Art;
            // The server answers with the branches only; the orders are not fetched again.
            var meine = await Zugang(zeile.Art).Dienst.WerkstattAsync(new Werkstattwunsch(stamm.Id, stamm.IstAnhaenger, false), default);
            UebernimmNiederlassungen(art, meine);
            // Rebuilds from the orders already held; the finished order now drops out, because its
            // vehicle is no longer in the workshop.
            Uebernimm();
            _meldungen.Erfolg(Uebersetzung.Text("{0} ist wieder auf dem Hof.", zeile.Fahrzeug));
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task BrichAbAsync()
    {
        var zeile = Gewaehlt;
        if (zeile is null || !KannAbbrechen)
        {
            return;
        }

        // The confirmation closes before the request, so the dialog does not stay open while it
        // runs.
        FrageAbbrechen = false;
        Laedt = true;
        Fehler = "";
        try
        {
            var art = zeile.Art;
            var auftraege = await Zugang(zeile.Art).Dienst.WerkstattauftragAbbrechenAsync(zeile.Id, default);
            // Orders are taken over first, so the list is up to date even if reloading the balance
            // fails.
            Uebernimm(art, auftraege);
            // Cancelling returns money and parts, so the account and the storage part are loaded again.
            var blatt = await Zugang(art).Dienst.BlattAsync(Spiel, default);
            // Updates the account of the order's access, but Guthaben shows the chosen branch's
            // account, which may be a different company.
            _konten[Zugang(art).Art] = blatt.Guthaben;
            Guthaben = _konten.GetValueOrDefault(Zielzugang.Art);
            await Lager.InitializeAsync();
            _meldungen.Erfolg(Uebersetzung.Text("Werkstattauftrag für {0} abgebrochen, Geld und Teile sind zurück.", zeile.Fahrzeug));
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
        }
    }

    partial void OnFilterChanged(int value)
    {
        // Only visibility and counts change with the filter, so notifications are enough.
        MeldeGruppen();
    }

    partial void OnWerkstattZielChanged(Niederlassungszeile? value)
    {
        // A branch of another company shows that company's balance, or 0 if it was never loaded.
        Guthaben = _konten.GetValueOrDefault(Zielzugang.Art);
    }

    partial void OnGewaehltChanged(Werkstattauftragszeile? value)
    {
        FrageAbbrechen = false;
        foreach (var zeile in Auftraege)
        {
            // Marks only the selected row by reference; null clears every marker.
            zeile.Aktiv = ReferenceEquals(zeile, value);
        }
        // Uebernehmenhinweis is already notified by the attribute, but the dependent
        // ZeigeUebernehmenhinweis is not, so it is raised here.
        OnPropertyChanged(nameof(ZeigeUebernehmenhinweis));
    }

    partial void OnSpielChanged(int value)
    {
        OnPropertyChanged(nameof(IstEts2));
        OnPropertyChanged(nameof(IstAts));
        // The storage part follows the same game.
        Lager.Spiel = value;
        // The reload is not awaited; Laedt locks the commands until it ends.
        _ = InitializeAsync();
    }
}
