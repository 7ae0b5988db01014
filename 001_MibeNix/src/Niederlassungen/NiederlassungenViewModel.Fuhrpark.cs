/*
 * Loads the vehicle market and the driver lists from each company access, filters them into the
 * brand, vehicle, target and driver lists the page binds to, and runs the workshop, diesel,
 * expansion, sale, buyout and assignment actions. Each action has the same shape. It returns while
 * Laedt is set, checks rights for the company kind, calls that kind's service and hands the answer
 * to Uebernimm. It then adjusts the balance with Zahle, rebuilds lists, and clears Laedt in
 * finally. HoleFuhrparkAsync fills the source arrays and then calls SammleFahrer, SammleMarken and
 * SiebeFahrzeuge in that order, because the vehicle filter reads the brand chosen by the brand
 * step. Laedt is the shared flag that keeps a second action from starting while one is awaiting
 * its service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;
using MibeNix.Spedition;

namespace MibeNix.Niederlassungen;

public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
    /// <summary>
    /// Any non-empty Blatt value counts as an open sheet, and SchliesseBlatt resets it to an empty
    /// string.
    /// </summary>
    public bool BlattOffen => Blatt.Length > 0;
    public bool IstBlattFahrzeug => Blatt == "fahrzeug";
    public bool IstBlattHaendler => Blatt == "haendler";
    public bool IstBlattKauf => Blatt == "kauf";
    /// <summary>
    /// The vehicle sheet is 540 wide. Every other sheet, including the dealer and purchase sheets,
    /// is 900.
    /// </summary>
    public double Blattbreite => IstBlattFahrzeug ? 540 : 900;

    private void SammleMarken()
    {
        // The brand is saved before clearing so that the choice survives the rebuild when that
        // brand is still offered.
        var bisher = GewaehlteMarke;
        Marken.Clear();
        Marken.Add(AlleMarken);
        // The source is the trailer list or the truck list, depending on KaufeAnhaenger. Empty
        // brands are dropped, and "MAN" and "man" collapse into whichever of them comes first.
        foreach (var marke in (KaufeAnhaenger ? _alleAnhaenger : _alleLkw)
            .Select(fahrzeug => fahrzeug.Marke)
            .Where(marke => marke.Length > 0)
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(marke => marke, StringComparer.CurrentCulture))
        {
            Marken.Add(marke);
        }

        // If the old brand is gone, for example after switching from trucks to trailers, the
        // choice falls back to AlleMarken.
        GewaehlteMarke = Marken.Contains(bisher) ? bisher : AlleMarken;
    }

    private void SiebeFahrzeuge()
    {
        var bisher = GewaehltesFahrzeug;
        Fahrzeuge.Clear();
        // AlleMarken lets every vehicle through. Any other brand is matched ignoring case, the
        // same way the brand list was deduplicated.
        foreach (var fahrzeug in (KaufeAnhaenger ? _alleAnhaenger : _alleLkw)
            .Where(fahrzeug => GewaehlteMarke == AlleMarken
                || string.Equals(fahrzeug.Marke, GewaehlteMarke, StringComparison.CurrentCultureIgnoreCase)))
        {
            Fahrzeuge.Add(fahrzeug);
        }

        // A selected vehicle that the new brand filter removes is deselected rather than left
        // pointing outside the list.
        GewaehltesFahrzeug = bisher is not null && Fahrzeuge.Contains(bisher) ? bisher : null;
        // Refilling the collection does not raise these property names, so the bindings that
        // depend on the selection and the list are told here.
        OnPropertyChanged(nameof(KannFahrzeugKaufen));
        OnPropertyChanged(nameof(FuhrparkHinweis));
        OnPropertyChanged(nameof(KannMieten));
        OnPropertyChanged(nameof(Mietbeschriftung));
        OnPropertyChanged(nameof(Miethinweis));
        MeldeAufnahme();
    }

    private void SammleZiele()
    {
        var bisher = GewaehltesZiel?.Id;
        Ziele.Clear();
        // If there is no Kontext, or the company is not mixed, every own branch is a target.
        // Otherwise only branches of the Kontext kind qualify.
        foreach (var karte in Meine.Where(karte => Kontext is not { } art || !Gemischt || karte.Art == art))
        {
            Ziele.Add(karte.Zeile);
        }
        // The previous target is found again by Id. If it is gone, the first entry is used, which
        // is null when Ziele is empty.
        GewaehltesZiel = (bisher is { } alt ? Ziele.FirstOrDefault(z => z.Id == alt)
            : null) ?? Ziele.FirstOrDefault();
    }

    private void SammleFahrer()
    {
        // The kind is taken from Kontext, then from Lkwzugang, then from the first access in the
        // group.
        var art = Kontext ?? Lkwzugang?.Art ?? _verbund.Erster.Art;
        var bisher = KaufFahrer?.Id;
        Fahrer.Clear();
        // The Id 0 entry always leads the list and stands for "not assigned".
        Fahrer.Add(new Fahrerwahl(0, Uebersetzung.Text("Niemandem zugewiesen")));
        // Drivers are looked up under the kind of the resolved access. A kind whose list was never
        // loaded yields only the unassigned entry.
        foreach (var fahrer in _fahrerliste.GetValueOrDefault(Zugang(art).Art) ?? [])
        {
            Fahrer.Add(fahrer);
        }
        // When no earlier driver matches, the first entry is chosen, which is the unassigned one.
        KaufFahrer = Fahrer.FirstOrDefault(fahrer => fahrer.Id == bisher) ?? Fahrer.FirstOrDefault();
    }

    /// <summary>Holt Markt und Fahrer aller Firmenzugaenge.</summary>
    private async Task HoleFuhrparkAsync()
    {
        // Without edit or buy rights nothing is fetched, and the lists keep whatever they held
        // before.
        if (!DarfBearbeiten && !DarfKaufen)
        {
            return;
        }
        // Wer den Kaufknopf sieht, muss die angewaehlte Art auch kaufen duerfen, sonst ist der Knopf nur Deko.
        if (KaufeLkw && !DarfLkwKaufen && DarfAnhaengerKaufen)
        {
            KaufeAnhaenger = true;
        }
        var lkw = new List<Kauffahrzeug>();
        var anhaenger = new List<Kauffahrzeug>();
        foreach (var zugang in _verbund.Zugaenge)
        {
            var rechte = zugang.Rechte;
            // Accesses that cannot see anything are skipped, and so are accesses marked Bus
            // whenever Spiel is not 0.
            if (!rechte.DarfSehen || zugang.Bus && Spiel != 0)
            {
                continue;
            }
            // An access needs at least one of the fleet, trailer or buy rights to contribute
            // market data.
            if (!rechte.DarfFuhrpark && !rechte.Darf(Recht.FahrzeugAnhaenger) && !rechte.DarfKaufen)
            {
                continue;
            }
            // A failing access only sets Fehler and the loop goes on. A later failure overwrites
            // the earlier message.
            try
            {
                var markt = await zugang.Dienst.MarktAsync(Spiel);
                lkw.AddRange(markt.Lkw);
                anhaenger.AddRange(markt.Anhaenger);
                // Driver lists are keyed by kind, so a later access of the same kind replaces the
                // list of an earlier one.
                _fahrerliste[zugang.Art] = await zugang.Dienst.FahrerAsync();
            }
            catch (Exception fehler)
            {
                Fehler = fehler.Message;
            }
        }
        // Bei gemischten Firmen ordnet die Liste nach Marke und Modell.
        _alleLkw = (Gemischt
            ? lkw.OrderBy(fahrzeug => fahrzeug.Marke, StringComparer.CurrentCulture)
                .ThenBy(fahrzeug => fahrzeug.Modell, StringComparer.CurrentCulture)
            : lkw.AsEnumerable()).ToArray();
        _alleAnhaenger = anhaenger.ToArray();
        // Image preloading is started without being awaited, so the lists below are built while
        // images still load.
        _ = Fahrzeugbildsuche.LadeVorAsync([.. _alleLkw, .. _alleAnhaenger]);
        SammleFahrer();
        SammleMarken();
        SiebeFahrzeuge();
    }

    /// <summary>
    /// Buying and renting share HoleFahrzeugAsync, and the flag true selects renting.
    /// </summary>
    [RelayCommand]
    private Task KaufeFahrzeugAsync() => HoleFahrzeugAsync(false);
    [RelayCommand]
    private Task MieteFahrzeugAsync() => HoleFahrzeugAsync(true);

    /// <summary>Der Werkstattauftrag zu einem Fahrzeug. Null, wenn der Mensch das gar nicht darf.</summary>
    public WerkstattauftragViewModel? BaueWerkstattauftrag(Fahrzeugzeile fahrzeug)
    {
        // Rights come from the company kind the vehicle belongs to, so in a mixed company each
        // vehicle is checked against its own access.
        var rechte = Rechte(ArtVon(fahrzeug));
        if (!rechte.DarfReparieren)
        {
            return null;
        }
        // The order needs the vehicle's branch among the own branches. A vehicle whose branch is
        // not in Meine gets no order.
        var ziel = Meine.FirstOrDefault(karte => karte.Id == fahrzeug.NiederlassungId)?.Zeile;
        if (ziel is null)
        {
            return null;
        }
        // Ein zweiter Auftrag geht nicht.
        if (fahrzeug.HatWerkstattauftrag)
        {
            _meldungen.Fehler(Uebersetzung.Text("{0} hat schon einen Werkstattauftrag: {1}.",
                fahrzeug.Anzeigename, fahrzeug.Werkstattstatus));
            return null;
        }
        // DarfReparieren is always true at this point because of the check above.
        return new WerkstattauftragViewModel(fahrzeug, ziel, rechte.DarfReparieren, rechte.DarfPruefen);
    }

    /// <summary>Erteilt den Auftrag aus dem Blatt.</summary>
    public async Task ErteileWerkstattauftragAsync(Fahrzeugzeile fahrzeug, Werkstattauftragswunsch wunsch)
    {
        // Laedt blocks a second call while one is still waiting for the service.
        if (Laedt)
        {
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            var art = ArtVon(fahrzeug);
            Uebernimm(art, await Dienst(art).WerkstattauftragErteilenAsync(wunsch));
            _meldungen.Erfolg(wunsch.Extern
                ? Uebersetzung.Text("{0} ist bei der fremden Werkstatt angemeldet.", fahrzeug.Anzeigename)
                : Uebersetzung.Text("Werkstattauftrag für {0} erteilt. Ein Mechaniker übernimmt ihn unter Spedition, Wartung.",
                    fahrzeug.Anzeigename));
            // Targets are rebuilt because the service answer can change branch data such as
            // workshop state.
            SammleZiele();
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
            // MeldeListe runs in finally, so the list is refreshed on failure too.
            MeldeListe();
        }
    }

    [RelayCommand]
    private async Task HoleAusDerWerkstattAsync(Fahrzeugzeile? fahrzeug)
    {
        if (fahrzeug is not null)
        {
            await WerkstattAsync(fahrzeug, false);
        }
    }

    /// <summary>
    /// hinein true puts the vehicle into the workshop, and false brings it back to the yard.
    /// </summary>
    private async Task WerkstattAsync(Fahrzeugzeile fahrzeug, bool hinein)
    {
        if (Laedt)
        {
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            var art = ArtVon(fahrzeug);
            Uebernimm(art, await Dienst(art).WerkstattAsync(
                new Werkstattwunsch(fahrzeug.Id, fahrzeug.IstAnhaenger, hinein)));
            _meldungen.Erfolg(hinein
                ? Uebersetzung.Text("{0} steht jetzt in der Werkstatt.", fahrzeug.Anzeigename)
                : Uebersetzung.Text("{0} ist wieder auf dem Hof.", fahrzeug.Anzeigename));
            SammleZiele();
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
            MeldeListe();
        }
    }

    [RelayCommand]
    private async Task BestelleDieselAsync(Niederlassungskarte? karte)
    {
        // Missing rights or a running action end the call silently, without a message.
        if (karte is null || !Rechte(karte.Art).DarfAnlegen || Laedt)
        {
            return;
        }
        if (!karte.Zeile.HatTankstelle)
        {
            return;
        }
        var liter = karte.Zeile.BestellbareLiter;
        // Spiel 1 shows dollars, and every other value shows euros.
        var zeichen = karte.Zeile.Spiel == 1 ? "$" : "€";
        // Fewer than 500 orderable liters counts as a full tank, so no order is sent.
        if (liter < 500)
        {
            Fehler = Uebersetzung.Text("Der Tank ist voll.");
            return;
        }
        // The price depends on the liters, on whether Spiel is 1, and on today's UTC date.
        var preis = Tankstellenregeln.Bestellpreis(liter, karte.Zeile.Spiel == 1, DateOnly.FromDateTime(DateTime.UtcNow));
        if (Konto(karte.Art) < preis)
        {
            // The shortfall is price minus balance, for example a price of 1500 against a balance
            // of 1000 shows 500 missing.
            Fehler = Uebersetzung.Text("Dafür reicht das Guthaben nicht, es fehlen {0:N0} {1}.",
                preis - Konto(karte.Art), zeichen);
            _meldungen.Fehler(Fehler);
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            var art = karte.Art;
            Uebernimm(art, await Dienst(art).DieselBestellenAsync(new Dieselbestellung(karte.Id, liter)));
            _meldungen.Erfolg(Uebersetzung.Text("{0:N0} l Diesel für {1} bestellt, {2:N0} {3} weg.",
                liter, Stadtanzeige.Name(karte.Zeile.Stadt), preis, zeichen));
            // The balance is only charged after the service call succeeded, because an exception
            // skips this line.
            Zahle(art, preis);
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
    private async Task BaueAusAsync(Ausbauwunsch? wunsch)
    {
        if (wunsch is null || Laedt)
        {
            return;
        }
        var karte = Meine.FirstOrDefault(k => k.Id == wunsch.NiederlassungId);
        if (karte is null || !Rechte(karte.Art).DarfAnlegen)
        {
            return;
        }
        // The current level per kind is a place count, 1 or 0 for the filling station, and
        // Lagerstufen for any other kind.
        var aktuell = wunsch.Art switch
        {
            Ausbauart.Lkw => karte.Zeile.Lkwplaetze,
            Ausbauart.Anhaenger => karte.Zeile.Anhaengerplaetze,
            Ausbauart.Werkstatt => karte.Zeile.Werkstattplaetze,
            Ausbauart.Tankstelle => karte.Zeile.HatTankstelle ? 1 : 0,
            _ => karte.Zeile.Lagerstufen,
        };
        // KannBauen decides from the current level whether another step is allowed, and the
        // message shows the maximum.
        if (!Ausbauregeln.KannBauen(wunsch.Art, aktuell))
        {
            Fehler = Uebersetzung.Text("Mehr als {0} gehen hier nicht.", Ausbauregeln.Hoechstens(wunsch.Art));
            _meldungen.Fehler(Fehler);
            return;
        }
        // The price is derived from the current level, so each further step can cost a different
        // amount.
        var preis = Ausbauregeln.Preis(wunsch.Art, aktuell);
        if (Konto(karte.Art) < preis)
        {
            Fehler = Ausbauregeln.Fehltext(Konto(karte.Art), preis, karte.Zeile.Spiel);
            _meldungen.Fehler(Fehler);
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            // A failed expansion charges nothing, because Zahle is only reached after
            // AusbauenAsync returns.
            var art = karte.Art;
            Uebernimm(art, await Dienst(art).AusbauenAsync(wunsch));
            _meldungen.Erfolg(Uebersetzung.Text("{0} in {1} gekauft, {2:N0} {3} weg.",
                Ausbauregeln.Name(wunsch.Art), Stadtanzeige.Name(karte.Zeile.Stadt), preis,
                karte.Zeile.Spiel == 1 ? "$" : "€"));
            Zahle(karte.Art, preis);
            SammleZiele();
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
            MeldeListe();
        }
    }

    [RelayCommand]
    private async Task VerkaufeAsync(Fahrzeugzeile? fahrzeug)
    {
        if (fahrzeug is null || Laedt)
        {
            return;
        }
        // Selling needs the general sale right, and then the sale right that matches trucks or
        // trailers.
        var art = ArtVon(fahrzeug);
        var rechte = Rechte(art);
        if (!rechte.DarfVerkaufen)
        {
            return;
        }
        if (!rechte.Darf(fahrzeug.IstAnhaenger ? Recht.FahrzeugVerkaufenAnhaenger : Recht.FahrzeugVerkaufenLkw))
        {
            _meldungen.Fehler(fahrzeug.IstAnhaenger
                ? Uebersetzung.Text("Dir fehlt das Recht, Anhänger zu verkaufen.")
                : Uebersetzung.Text("Dir fehlt das Recht, LKW zu verkaufen."));
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            // Proceeds are read before the call, and a rented vehicle brings 0 because it is only
            // returned.
            var erloes = fahrzeug.IstMiete ? 0 : fahrzeug.Verkaufserloes;
            Uebernimm(art, await Dienst(art).VerkaufeAsync(
                new Fahrzeugverkauf(fahrzeug.Id, fahrzeug.IstAnhaenger)));
            _meldungen.Erfolg(fahrzeug.IstMiete
                ? Uebersetzung.Text("{0} ist zurückgegeben, die Miete endet.", fahrzeug.Anzeigename)
                : Uebersetzung.Text("{0} verkauft, {1:N0} {2} in der Kasse.",
                    fahrzeug.Anzeigename, erloes, fahrzeug.Zeichen));
            // Zahle gets the negated proceeds, the opposite sign of the purchases above, and for a
            // rental the amount is 0.
            Zahle(art, -erloes);
            SammleZiele();
            // After a successful sale the open sheet is closed, since the vehicle it showed is
            // gone.
            SchliesseBlatt();
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
            MeldeListe();
        }
    }

    /// <summary>Kauft ein Mietfahrzeug fuer die Spedition ab.</summary>
    [RelayCommand]
    private async Task LoeseMieteAbAsync(Fahrzeugzeile? fahrzeug)
    {
        if (fahrzeug is null || Laedt)
        {
            return;
        }
        var art = ArtVon(fahrzeug);
        // Buying out a rental only needs the MietfahrzeugAbloesen right.
        if (!Rechte(art).Darf(Recht.MietfahrzeugAbloesen))
        {
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            // The buyout price is taken from the row before the call, because Uebernimm may
            // replace the rows.
            var preis = fahrzeug.Abloesepreis;
            Uebernimm(art, await Dienst(art).LoeseMieteAbAsync(
                new Mietabloese(fahrzeug.Id)));
            _meldungen.Erfolg(Uebersetzung.Text("{0} gehört jetzt der Spedition, {1:N0} {2} bezahlt.",
                fahrzeug.Anzeigename, preis, fahrzeug.Zeichen));
            Zahle(art, preis);
            // FragtAbloese is cleared only on success, so the confirmation stays open after a
            // failed buyout.
            FragtAbloese = false;
            SammleZiele();
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
            MeldeListe();
        }
    }

    [RelayCommand]
    private async Task WeiseZuAsync(Fahrzeugwahl wahl)
    {
        if (Laedt)
        {
            return;
        }
        // Rights and service come from the kind of the branch the vehicle stood at before the
        // change.
        var art = ArtVonNiederlassung(wahl.NiederlassungVorher);
        if (!Rechte(art).Darf(wahl.Anhaenger ? Recht.FahrzeugAnhaenger : Recht.Fahrzeuge))
        {
            _meldungen.Fehler(wahl.Anhaenger
                ? Uebersetzung.Text("Dir fehlt das Recht, Anhänger zuzuweisen.")
                : Uebersetzung.Text("Dir fehlt das Recht, LKW zuzuweisen."));
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            // The assignment is sent first, and its answer is applied before any move is
            // attempted.
            var antwort = await Dienst(art).ZuweisenAsync(
                new Fahrzeugzuweisung(wahl.FahrzeugId, wahl.Anhaenger, wahl.FahrerId, wahl.Kennzeichen, wahl.Eigenname));
            Uebernimm(art, antwort);
            // The move is a second call made only when Umzug is set and a target exists. If it
            // fails, the assignment already applied stays in place.
            if (wahl.Umzug && wahl.Standort is { } standort)
            {
                Uebernimm(art, await Dienst(art).VerschiebeAsync(
                    new Fahrzeugumzug(wahl.FahrzeugId, wahl.Anhaenger, standort.Id)));
            }
            var ort = wahl.Umzug && wahl.Standort is { } zielort
                ? Uebersetzung.Text(" Es steht jetzt in {0}.", Stadtanzeige.Name(zielort.Stadt))
                : "";
            _meldungen.Erfolg((wahl.FahrerId is null
                ? Uebersetzung.Text("Gespeichert, das Fahrzeug hat jetzt keinen Fahrer.")
                : Uebersetzung.Text("Gespeichert, {0} fährt das Fahrzeug.", wahl.Fahrername)) + ort);
            // Bearbeitet is reset only after both calls succeeded, so a failure keeps the edit
            // state.
            Bearbeitet = false;
            SammleZiele();
        }
        catch (Exception fehler)
        {
            Fehler = fehler.Message;
            _meldungen.Fehler(fehler.Message);
        }
        finally
        {
            Laedt = false;
            MeldeListe();
        }
    }

    [RelayCommand]
    private void SchliesseBlatt()
    {
        // Setting Blatt to an empty string makes BlattOffen and every IstBlatt property false, and
        // the remaining lines clear the sheet's open state and question flags.
        Blatt = "";
        OffenesFahrzeug = null;
        Bearbeitet = false;
        FragtVerkauf = false;
        FragtAbloese = false;
        Fehler = "";
    }
}
