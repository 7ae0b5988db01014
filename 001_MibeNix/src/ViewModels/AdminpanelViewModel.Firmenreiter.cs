/*
 * Fills the company tabs of the admin panel: cash book, fleet, members and roles, company rules,
 * and the title of the company dialog. Loaded data comes in through ZeigeKasse and the Uebernimm
 * methods, which rebuild the observable collections and summary properties. Later filter and page
 * changes redraw only the shown subset. The full lists stay in _kassePassend and
 * _alleFirmenfahrzeuge, while the collections hold what is visible. The save commands check the
 * permission and the input, call _api, set Meldung or Fehler, and on success reload the company
 * through LadeFirmaAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Services;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// Builds the income and expense bars, the totals and the filtered bookings from the loaded cash book.
    /// </summary>
    private void ZeigeKasse()
    {
        // With no cash book loaded, nothing is cleared, so the bars and bookings shown before stay
        // on screen.
        if (_kasse is not { } kasse) return;
        // Entries with the same Name merge into one row whose Art comes from the first entry; for
        // example "Fracht" 300 and 200 become one row of 500.
        var einnahmen = kasse.Arten.Where(a => a.Cents > 0).GroupBy(a => a.Name)
            .Select(g => new Kassenartzeile { Art = g.First().Art, Cents = g.Sum(a => a.Cents) })
            .OrderByDescending(a => a.Cents).ToList();
        // Sorting ascending on negative cents puts the largest outflow first, so -900 comes before
        // -100.
        var ausgaben = kasse.Arten.Where(a => a.Cents < 0).GroupBy(a => a.Name)
            .Select(g => new Kassenartzeile { Art = g.First().Art, Cents = g.Sum(a => a.Cents) })
            .OrderBy(a => a.Cents).ToList();         // the biggest debt first, the biggest income first
        // One common scale for every bar in both lists, so income and expense bars compare
        // directly; with rows 500 and -900 the scale is 900. DefaultIfEmpty keeps Max from
        // throwing on an empty cash book, and the floor of 1 keeps the scale positive.
        long balken = Math.Max(einnahmen.Concat(ausgaben).Select(a => Math.Abs(a.Cents)).DefaultIfEmpty(1).Max(), 1);
        KasseEinnahmen.Clear(); foreach (var a in einnahmen) KasseEinnahmen.Add(new Kassenbalken(a, balken, KasseKategorie == a.Name));
        KasseAusgaben.Clear();  foreach (var a in ausgaben)  KasseAusgaben.Add(new Kassenbalken(a, balken, KasseKategorie == a.Name));

        // negativ is never above zero, so positiv + negativ is the net result: 500 and -900 give
        // -400.
        long positiv = einnahmen.Sum(a => a.Cents), negativ = ausgaben.Sum(a => a.Cents);
        KasseStand = Firmenzahlen.Geld(kasse.StandCents, kasse.Ats);
        KasseStandMinus = kasse.StandCents < 0;
        KasseEingenommen = Firmenzahlen.Mio(positiv, kasse.Ats);
        KasseAusgegeben = Firmenzahlen.Mio(negativ, kasse.Ats);
        KasseErgebnis = "Ergebnis " + Firmenzahlen.Mio(positiv + negativ, kasse.Ats);

        // The search text is trimmed once here, not for each card.
        var suche = KasseSuchtext.Trim();
        // Every card is built with the current permission, and the filtered result is kept so page
        // changes need no new filtering.
        _kassePassend = kasse.Buchungen.Select(buchung => new Kassenbuchungskarte(buchung, kasse.Ats, DarfKasseBuchen))
            .Where(karte => karte.Passt(KasseArt, KasseKategorie, suche)).ToList();
        // Ceiling division with a page size of 50: 101 matches give 3 pages, and 0 matches still
        // give 1 page.
        KasseSeitenzahl = Math.Max(1, (_kassePassend.Count + 50 - 1) / 50);
        // Goes back to the first page, because the old page index may lie beyond the new match
        // count.
        KasseSeite = 0;
        KeineBuchungPasst = _kassePassend.Count == 0;
        ZeigeKassenseite();
    }

    /// <summary>
    /// Reads _kassePassend, so ZeigeKasse must have run first; page 2 shows matches 100 to 149.
    /// </summary>
    private void ZeigeKassenseite()
    {
        KasseBuchungen.Clear();
        foreach (var buchung in _kassePassend.Skip(KasseSeite * 50).Take(50))
            KasseBuchungen.Add(buchung);
    }
    public ObservableCollection<Firmenniederlassung> Firmenniederlassungen { get; } = new();
    public ObservableCollection<Firmenfahrzeug> Firmenfahrzeuge { get; } = new();
    /// <summary>
    /// The index is checked against the current count because it may point into an earlier, longer
    /// list; otherwise the text is empty.
    /// </summary>
    public string FuhrparkNiederlassungText => FuhrparkNiederlassung is { } index && index < Firmenniederlassungen.Count
        ? "Nur " + Firmenniederlassungen[index].Stadt + " ×" : "";
    public bool HatFuhrparkNiederlassung => FuhrparkNiederlassung is not null;
    [RelayCommand]
    private void WaehleFuhrparkfilter(string filter) { FuhrparkNiederlassung = null; FuhrparkFilter = filter ?? "alle"; }

    [RelayCommand]
    private void ZeigeNiederlassungImFuhrpark(Firmenniederlassung niederlassung)
    {
        if (niederlassung == null) return;
        // The status filter is reset so that only the branch restriction limits the list after
        // switching to the fleet tab.
        FuhrparkFilter = "alle";
        FuhrparkNiederlassung = niederlassung.Index;
        Firmenreiter = Firmenreiter.Fuhrpark;
    }

    private void UebernimmFuhrpark(IEnumerable<Niederlassungszeile> niederlassungen)
    {
        Firmenniederlassungen.Clear();
        // Each branch's index is its position in the incoming sequence, and FuhrparkNiederlassung
        // refers to this value.
        foreach (var (zeile, index) in niederlassungen.Select((zeile, index) => (zeile, index)))
            Firmenniederlassungen.Add(new Firmenniederlassung(zeile, index));
        // Trucks and trailers of all branches become one flat list; a null list counts as empty.
        _alleFirmenfahrzeuge = Firmenniederlassungen
            .SelectMany(niederlassung => (niederlassung.Zeile.Lkws ?? Array.Empty<Fahrzeugzeile>())
                .Concat(niederlassung.Zeile.Anhaengerliste ?? Array.Empty<Fahrzeugzeile>())
                .Select(fahrzeug => new Firmenfahrzeug(fahrzeug, niederlassung, DarfFuhrparkEingreifen)))
            .ToList();
        // Counts match the Stand text exactly, so a vehicle with any other Stand is in no segment.
        Firmenflotte = new Flottenbalken(
            _alleFirmenfahrzeuge.Count(f => f.Stand == "fahrt"),
            _alleFirmenfahrzeuge.Count(f => f.Stand == "frei"),
            _alleFirmenfahrzeuge.Count(f => f.Stand == "miete"),
            _alleFirmenfahrzeuge.Count(f => f.Stand == "werkstatt"),
            _alleFirmenfahrzeuge.Count(f => f.Stand == "panne"));
        FirmaNiederlassungszahl = Firmenniederlassungen.Count;
        FirmaLkwzahl = _alleFirmenfahrzeuge.Count(f => !f.IstAnhaenger);
        FirmaAnhaengerzahl = _alleFirmenfahrzeuge.Count(f => f.IstAnhaenger);
        // Problems are breakdowns plus workshop stays; for example 2 Panne and 3 Werkstatt give 5.
        FuhrparkProbleme = Firmenflotte.Panne + Firmenflotte.Werkstatt;
        ZeigeFuhrpark();
    }

    /// <summary>
    /// Shows the vehicles that pass the current filter and rebuilds the filter chips so their counts stay right.
    /// </summary>
    private void ZeigeFuhrpark()
    {
        Firmenfahrzeuge.Clear();
        // The visible list honours both the status filter and the branch restriction.
        foreach (var fahrzeug in _alleFirmenfahrzeuge.Where(f => f.Passt(FuhrparkFilter, FuhrparkNiederlassung)))
            Firmenfahrzeuge.Add(fahrzeug);
        KeinFahrzeugPasst = Firmenfahrzeuge.Count == 0;
        // Chip counts pass null as the branch, so they always count the whole fleet. A chip is
        // marked active only while no branch restriction is set and its filter is the current one.
        Fuhrparkfilterchips =
        [
            .. new (string Filter, string Text)[]
            {
                (Filter: "alle", Text: "Alle"), ("lkw", "LKW"), ("anh", "Anhänger"), ("werkstatt", "Werkstatt"),
                ("panne", "Panne"), ("frei", "Ohne Fahrer"), ("miete", "Miete"),
            }.Select(f => new Firmenchip(f.Filter,
                $"{f.Text} {_alleFirmenfahrzeuge.Count(fahrzeug => fahrzeug.Passt(f.Filter, null))}",
                FuhrparkNiederlassung is null && FuhrparkFilter == f.Filter)),
        ];
    }

    public ObservableCollection<Firmenmitglied> Firmenmitglieder { get; } = new();
    public ObservableCollection<Firmenrolle> Firmenrollen { get; } = new();


    /// <summary>
    /// Opens the profile of a member chosen in the member list.
    /// </summary>
    [RelayCommand]
    private async Task OeffneFirmenmitgliedAsync(Firmenmitglied mitglied)
    {
        if (mitglied == null) return;
        // The area switches before the profile loads.
        Bereich = Adminbereich.Profil;
        await HoleSteckbriefAsync(mitglied.UserId);
    }

    private void UebernimmMitglieder(Speditionsseite seite)
    {
        Firmenmitglieder.Clear();
        // Each member gets the current change and remove permissions at the moment the list is
        // built.
        foreach (var mitglied in seite.Mitgliederliste)
            Firmenmitglieder.Add(new Firmenmitglied(mitglied, DarfFirmenrolleAendern, DarfMitgliedEntfernen));
        Firmenrollen.Clear();
        foreach (var rolle in seite.Rollen)
            Firmenrollen.Add(new Firmenrolle(rolle.IstInhaberrolle ? rolle.Name + " (Inhaber)" : rolle.Name,
                Firmenzahlen.Geld((long)(rolle.Gehalt * 100m)),
                seite.Mitgliederliste.Count(m => m.RolleId == rolle.Id)));
        Firmenmitgliedertitel = $"MITGLIEDER, {seite.Mitgliederliste.Length} INSGESAMT";
    }


    [RelayCommand]
    private async Task SpeditionSpeichernAsync()
    {
        var seite = Firmenseite;
        // Without a company page or the right, the command returns silently.
        if (seite == null || !DarfStammdatenAendern) return;
        // Clears the previous message and error so that only this attempt's outcome shows.
        Fehler = ""; Meldung = "";
        // The length is checked on the trimmed name, so "  ab  " fails.
        if (VerwaltungName.Trim().Length < 3) { Fehler = "Der Name braucht mindestens 3 Zeichen."; return; }
        try
        {
            // Only the name is trimmed; the tag and the description are sent as typed.
            await _api.SpeditionVerwaltenAsync(seite.Id,
                new Speditionsverwaltungswunsch(VerwaltungName.Trim(), VerwaltungTag, VerwaltungBeschreibung));
            Meldung = "Gespeichert, " + seite.Inhaber + " bekommt eine Nachricht.";
            // Reloads only after success. An ApiException keeps the typed values and shows its
            // message, and any other exception is not caught here.
            await LadeFirmaAsync(seite.Id);
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    // -- company rules ---------------------------------------------------
    public IReadOnlyList<int> RegelLohntage { get; } = Lohntagregeln.Tage;
    public IReadOnlyList<string> RegelKmZeitraeume { get; } = Kmzeitraum.Alle;
    public IReadOnlyList<string> RegelBussgeldarten { get; } = Fahrtkostenregeln.BussgeldRegeln;
    public IReadOnlyList<string> RegelAustrittsarten { get; } = [.. Darlehensregeln.Arten.Select(art => art.Name)];


    /// <summary>
    /// At most two decimals with a German comma, and trailing zeros dropped: 12.50 becomes "12,5"
    /// and 3 becomes "3".
    /// </summary>
    private static string Zahltext(decimal wert)
        => wert.ToString("0.##", CultureInfo.GetCultureInfo("de-DE"));

    private void UebernimmRegeln(Speditionsseite seite)
    {
        var regeln = seite.Regeln;
        // Without rules on the page, the fields keep their current text.
        if (regeln == null) return;
        RegelSpesen = Zahltext(regeln.SpesenProTag);
        RegelMaxLkw = regeln.MaxLkwProFahrer.ToString(CultureInfo.InvariantCulture);
        RegelTempoEts2 = regeln.HoechstTempoEts2.ToString(CultureInfo.InvariantCulture);
        RegelTempoAts = regeln.HoechstTempoAts.ToString(CultureInfo.InvariantCulture);
        RegelSchaden = regeln.SchadensberichtAb.ToString(CultureInfo.InvariantCulture);
        RegelAbkuehlung = Zahltext(regeln.AbkuehlungProKm);
        RegelMiete = Zahltext(regeln.Mietpreis);
        RegelStorno = Zahltext(regeln.Stornogebuehr);
        RegelLohntag = Lohntagregeln.Pruefe(regeln.Lohntag);
        RegelKmZeitraum = Kmzeitraum.Pruefe(regeln.KmZeitraum);
        RegelBussgeld = Fahrtkostenregeln.PruefeBussgeldregel(regeln.BussgeldRegel);
        RegelAustritt = (int)Darlehensregeln.Pruefe(regeln.Darlehensaustritt);
        RegelMaut = regeln.MautZahltFahrer;
        RegelDarlehen = regeln.LkwDarlehen;
        // Only the flag is round-tripped; RegelnSpeichernAsync sends it back unchanged unless the
        // user toggles it.
        RegelWebhook = seite.HatWebhook;           // the secret itself never leaves the server, only whether one is there
    }

    /// <summary>
    /// The comma becomes a dot before invariant parsing, so "12,5" and "12.5" both read as 12.5,
    /// while "1.234,5" turns into "1.234.5" and fails.
    /// </summary>
    private static bool LiesDezimal(string text, out decimal wert)
        => decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out wert);

    /// <summary>
    /// No thousands separators are accepted, so "1.000" fails.
    /// </summary>
    private static bool LiesGanz(string text, out int wert)
        => int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out wert);

    [RelayCommand]
    private async Task RegelnSpeichernAsync()
    {
        var seite = Firmenseite;
        if (seite == null || !DarfRegelnAendern) return;
        Fehler = ""; Meldung = "";
        // The checks stop at the first field that fails, show one shared message, and nothing is
        // sent.
        if (!LiesDezimal(RegelSpesen, out decimal spesen) || !LiesDezimal(RegelAbkuehlung, out decimal abkuehlung)
            || !LiesDezimal(RegelMiete, out decimal miete) || !LiesDezimal(RegelStorno, out decimal storno)
            || !LiesGanz(RegelMaxLkw, out int maxLkw) || !LiesGanz(RegelTempoEts2, out int ets2)
            || !LiesGanz(RegelTempoAts, out int ats) || !LiesGanz(RegelSchaden, out int schaden))
        { Fehler = "Bitte in jedes Feld eine Zahl eintragen."; return; }
        try
        {
            // The arguments are positional, so their order must match the order of the request's
            // constructor.
            await _api.SpeditionRegelnAsync(seite.Id, new Speditionsregelwunsch(
                spesen, maxLkw, ets2, ats, schaden, abkuehlung, miete, storno,
                RegelMaut, RegelBussgeld, RegelKmZeitraum, RegelLohntag, RegelDarlehen, RegelAustritt,
                RegelWebhook));
            Meldung = "Regeln gespeichert.";
            await LadeFirmaAsync(seite.Id);
        }
        catch (ApiException ex) { Fehler = ex.Message; }
    }

    public ObservableCollection<Firmenverlauf> SpeditionVerlaufListe { get; } = new();

    /// <summary>
    /// Keiner is the closed state; every other value opens the dialog with the title below.
    /// </summary>
    public bool ZeigeFirmendialog => Firmendialog != Firmendialog.Keiner;
    /// <summary>
    /// The null-conditional access means a missing branch or member gives a title without the name
    /// instead of throwing, for example "Firma ändern in ".
    /// </summary>
    public string DialogTitel => Firmendialog switch
    {
        Firmendialog.Sperren => FirmaTitel + " sperren",
        Firmendialog.Teambuchung => "Buchung vom Team",
        Firmendialog.Zurueckbuchen => "Teambuchung zurückbuchen",
        Firmendialog.Firma => "Firma ändern in " + _dialogNiederlassung?.Stadt,
        Firmendialog.Ausbauten => "Ausbauten korrigieren, " + _dialogNiederlassung?.Stadt,
        Firmendialog.Kennzeichen => "Kennzeichen ändern",
        Firmendialog.Werkstatt => "Aus der Werkstatt holen",
        Firmendialog.Loesen => "Zuweisung lösen",
        Firmendialog.Zuweisen => "Fahrer zuweisen",
        Firmendialog.Panne => "Panne beheben",
        Firmendialog.Inhaber => "Inhaber wechseln",
        Firmendialog.Rolle => "Rolle von " + _dialogMitglied?.Name,
        Firmendialog.Entfernen => _dialogMitglied?.Name + " entfernen?",
        Firmendialog.Aufloesen => FirmaTitel + " auflösen",
        Firmendialog.Xp => XpDialogTitel,
        _ => "",
    };
}
