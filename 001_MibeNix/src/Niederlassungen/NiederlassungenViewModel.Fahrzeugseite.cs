/*
 * Drives the vehicle page, the dealer entry and the four-step wizard for buying a new branch, and
 * loads the branch data for every visible access. Commands switch the visible sheet by setting
 * `Blatt` to "haendler", "fahrzeug" or "kauf", clearing `Fehler` and any open questions first.
 * Most computed properties read shared state: `OffenesFahrzeug`, `GewaehlteStadt`,
 * `GewaehlteFirma`, `Kaufschritt` and the rights of the access that owns a vehicle. `Laedt` keeps
 * async operations from overlapping and is reset in `finally` blocks, which also call
 * `MeldeListe`. Loading fills the per-access caches `_kaufstaedte` and `_konten`, then rebuilds
 * the derived lists and fetches the fleet.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Spedition;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Die Niederlassungsverwaltung: eigene Standorte, ihre Fahrzeuge und der Kaufzauber für neue.
/// </summary>
public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
    /// <summary>
    /// Öffnet den Händler für einen freien Platz, eine Niederlassung oder die gewählte Niederlassung.
    /// </summary>
    [RelayCommand]
    private void OeffneHaendler(object? wofuer)
    {
        // The general purchase permission is checked first, and nothing changes when it is
        // missing.
        if (!DarfKaufen) { return; }
        // A free slot supplies both its card and the trailer flag, and a branch card means trucks.
        // Any other argument, including null, falls back to `Gewaehlte` with trucks.
        var (karte, anhaenger) = wofuer switch
        {
            Freierplatz frei    => (frei.Karte, frei.Anhaenger),
            Niederlassungskarte k => (k, false),
            _                   => (Gewaehlte, false),
        };
        // With a card, the access matching the card's `Art` is used. Without one, the truck access
        // is used, or the first access of `_verbund` if there is none.
        var firma = karte is not null ? Zugang(karte.Art) : Lkwzugang ?? _verbund.Erster;
        // Opening from a branch card also needs the buy right of that card's own access, not just
        // the general one.
        if (wofuer is Niederlassungskarte && !firma.Rechte.DarfKaufen) { return; }
        // A free trailer slot needs `AnhaengerKaufen` on a non-bus access, so bus accesses never
        // open the trailer dealer. A truck slot needs `KannLkwHolen` for that access's rights.
        if (wofuer is Freierplatz && (anhaenger ? !firma.Rechte.Darf(Recht.AnhaengerKaufen) || firma.Bus : !KannLkwHolen(firma.Rechte))) { return; }
        // When trucks may not be bought, the dealer opens on trailers instead of refusing.
        if (!anhaenger && !DarfLkwKaufen) { anhaenger = true; }
        _haendlerart = firma.Art;
        // Plate and error text from an earlier visit are cleared so they do not carry over into
        // this purchase.
        Kennzeichen = "";
        Fehler = "";
        Blatt = "haendler";
        KaufeAnhaenger = anhaenger;
        AktualisiereKontext();
        // The destination is preselected only when the card's branch appears in `Ziele`. Otherwise
        // the previous selection stays.
        if (karte is not null)
        {
            GewaehltesZiel = Ziele.FirstOrDefault(ziel => ziel.Id == karte.Id) ?? GewaehltesZiel;
        }
    }

    /// <summary>Der Kaufpreistext der Fahrzeugseite.</summary>
    public string Abloesebeschriftung => OffenesFahrzeug is { } o
        ? Uebersetzung.Text("Kaufen für {0:N0} {1}", o.Abloesepreis, o.Zeichen)
        : "";

    public bool HatOffenes => OffenesFahrzeug is not null;

    /// <summary>Der Hof des offenen Fahrzeugs.</summary>
    public string OffenerOrt
    {
        get
        {
            // With no open vehicle the page shows an empty location line.
            if (OffenesFahrzeug is not { } o) { return ""; }
            // Priority order: workshop first, then the trailer yard. After that, the bus yard
            // applies if the owning access is a bus access, and the truck yard otherwise.
            var ort = o.InWerkstatt ? Uebersetzung.Text("in der Werkstatt")
                    : o.IstAnhaenger ? Uebersetzung.Text("auf dem Anhänger-Hof")
                    : Zugang(ArtVon(o)).Bus ? Uebersetzung.Text("auf dem Bus-Hof")
                    : Uebersetzung.Text("auf dem LKW-Hof");
            // Empty parts are dropped before joining. A vehicle without its own name whose branch
            // is missing from `Meine` yields only location and kilometres, with no stray
            // separators.
            var teile = new List<string>();
            if (o.HatEigennamen) { teile.Add(o.Kennung); }
            teile.Add(OffeneKarte?.Stadt ?? "");
            teile.Add(ort);
            teile.Add(Uebersetzung.Text("{0:N0} km", o.GefahreneKm));
            return string.Join(" · ", teile.Where(teil => teil.Length > 0));
        }
    }

    /// <summary>Die Niederlassung, auf deren Hof das offene Fahrzeug steht.</summary>
    private Niederlassungskarte? OffeneKarte =>
        OffenesFahrzeug is not { } o ? null : Meine.FirstOrDefault(k => k.Id == o.NiederlassungId);

    /// <summary>Eigentum oder Miete; die Miete steht in den Einheiten ihres Eigners.</summary>
    public string Eigentumstext => OffenesFahrzeug is { IstMiete: true } o
        ? Uebersetzung.Text("Miete, {0:N0} {1} je Woche", Mietregeln.Wochenmiete(o.Kaufpreis), o.Zeichen)
        : Uebersetzung.Text("gekauft");

    /// <summary>
    /// Trailers need `AnhaengerVerwalten`. Trucks are editable with the fleet right, with
    /// `LkwVerschieben`, or with `Fahren` when the vehicle's driver is the current user.
    /// </summary>
    public bool DarfOffenesBearbeiten => OffenesFahrzeug is { } o
        && Rechte(ArtVon(o)) is { } r
        && (o.IstAnhaenger
            ? r.Darf(Recht.AnhaengerVerwalten)
            : r.DarfFuhrpark || r.Darf(Recht.LkwVerschieben) || (r.Darf(Recht.Fahren) && o.FahrerId == r.BenutzerId));

    /// <summary>
    /// Narrower than editing: for trucks only `DarfFuhrpark` counts. `SpeichereFahrzeugAsync` uses
    /// this to choose between a full assignment and a move only.
    /// </summary>
    public bool DarfOffenesZuweisen => OffenesFahrzeug is { } o
        && Rechte(ArtVon(o)) is { } r
        && (o.IstAnhaenger ? r.Darf(Recht.AnhaengerVerwalten) : r.DarfFuhrpark);

    /// <summary>
    /// Needs both the vehicle's `Verkaufbar` flag and the sell right matching its kind.
    /// </summary>
    public bool DarfOffenesVerkaufen => OffenesFahrzeug is { Verkaufbar: true } o
        && Rechte(ArtVon(o)) is { } r
        && (o.IstAnhaenger ? r.Darf(Recht.AnhaengerVerkaufen) : r.Darf(Recht.LkwVerkaufen));

    public bool DarfOffenesAbloesen => OffenesFahrzeug is { Abloesbar: true } o
        && Rechte(ArtVon(o)).Darf(Recht.FahrzeugAbloesen);

    /// <summary>
    /// The workshop button is hidden while a workshop order exists or the user lacks the repair
    /// right.
    /// </summary>
    public bool ZeigeOffenWerkstatt => OffenesFahrzeug is { } o
        && !o.HatWerkstattauftrag
        && Rechte(ArtVon(o)) is { } r && r.DarfReparieren;

    /// <summary>Solange eine Reparatur läuft.</summary>
    public bool ZeigeAufDenHof => OffenesFahrzeug is { } o
        && o.InWerkstatt
        && !o.HatWerkstattauftrag;

    /// <summary>Die Ablösefrage zum offenen Fahrzeug.</summary>
    public string Abloesefrage => OffenesFahrzeug is { } o
        ? Uebersetzung.Text("{0} für {1:N0} {2} kaufen? Danach gehört er der Spedition und die Wochenmiete fällt weg.", o.Anzeigename, o.Abloesepreis, o.Zeichen)
        : "";

    /// <summary>Öffnet die Fahrzeugseite.</summary>
    [RelayCommand]
    private void OeffneFahrzeug(Fahrzeugzeile? fahrzeug)
    {
        // A null vehicle, or one whose access does not grant `DarfFuhrparkSehen`, is ignored and
        // the current sheet stays.
        if (fahrzeug is null || Rechte(ArtVon(fahrzeug)) is not { DarfFuhrparkSehen: true }) { return; }

        // Edit mode and both questions are reset, so state left over from a previously opened
        // vehicle is not shown.
        OffenesFahrzeug = fahrzeug;
        Bearbeitet = false;
        FragtVerkauf = false;
        FragtAbloese = false;
        Fehler = "";
        Blatt = "fahrzeug";
    }

    /// <summary>Die Verkaufsfrage am offenen Fahrzeug.</summary>
    [RelayCommand] private void FrageVerkauf() { FragtAbloese = false; FragtVerkauf = true; }

    /// <summary>Die Ablösefrage am offenen Fahrzeug.</summary>
    [RelayCommand] private void FrageAbloese() { FragtVerkauf = false; FragtAbloese = true; }

    /// <summary>Weder verkaufen noch ablösen.</summary>
    [RelayCommand] private void LasseFrage()
    {
        FragtVerkauf = false;
        FragtAbloese = false;
        // Also closes any open dissolve question on every branch card, so a single command
        // dismisses all pending questions.
        foreach (var karte in Meine) { karte.FragtAufloesen = false; }
    }

    /// <summary>Das Länderkürzel des gewählten Standorts, sonst das des offenen Fahrzeugs.</summary>
    public string BearbeiteLand => (BearbeiteStandort is { } a
        ? Laenderkennung.Kuerzel(a.Land, a.Spiel == Spielart.Ats)
        : OffenesFahrzeug?.Laenderkuerzel) ?? "";

    /// <summary>Öffnet oder schließt die Bearbeitung des offenen Fahrzeugs.</summary>
    [RelayCommand] private void Bearbeite()
    {
        // Without an open vehicle or the edit right, the command does nothing, including closing.
        if (OffenesFahrzeug is not { } o || !DarfOffenesBearbeiten) { return; }
        if (Bearbeitet) { Bearbeitet = false; return; }   // Erneut tippen klappt die Bearbeitung zu, ohne sie zu sichern

        // Der gesetzte Fahrer sitzt voran, ungesetzt der Niemand-Platz
        BearbeiteFahrer = Fahrer.FirstOrDefault(f => o.Zugewiesen ? f.Gehoert(o.Fahrer) : f.Niemand) ?? Fahrer.FirstOrDefault();
        BearbeiteEigenname = o.Eigenname ?? "";
        BearbeiteKennzeichen = o.Kennzeichen ?? "";
        // Der eigene Standort steht als Vorgabe verfügbar
        BearbeiteStandort = Ziele.FirstOrDefault(ziel => ziel.Id == o.NiederlassungId);
        Umzughinweis = "";
        FragtVerkauf = false;
        FragtAbloese = false;
        // Edit mode is switched on only after every field has been filled from the vehicle.
        Bearbeitet = true;
    }

    /// <summary>Speichert die Bearbeitung: Zuweisung, wer darf, sonst nur den Standortwechsel.</summary>
    [RelayCommand] private Task SpeichereFahrzeugAsync()
    {
        // Saving without an open vehicle completes immediately.
        if (OffenesFahrzeug is not { } o) { return Task.CompletedTask; }
        // Users allowed to assign save driver, plate, name and location together. Everyone else
        // can only move the vehicle.
        return DarfOffenesZuweisen
            ? WeiseZuAsync(Fahrzeugwahl.Aus(o, BearbeiteFahrer, BearbeiteKennzeichen, BearbeiteEigenname, BearbeiteStandort))
            : VerschiebeFahrzeugAsync(o);
    }

    /// <summary>
    /// Nur der Standortwechsel: der Fahrer bleibt, das Kennzeichen bleibt.
    /// </summary>
    private async Task VerschiebeFahrzeugAsync(Fahrzeugzeile fahrzeug)
    {
        // While another load runs, the call returns without closing edit mode.
        if (Laedt || !DarfOffenesBearbeiten) { return; }

        var ziel = BearbeiteStandort;
        // With no destination, or the same branch as now, edit mode closes without sending a
        // request.
        if (ziel is null || ziel.Id == fahrzeug.NiederlassungId) { Bearbeitet = false; return; }
        var art = ArtVon(fahrzeug);
        // `Laedt` is set before the first await, so a second call returns at the guard above.
        Laedt = true;
        Fehler = "";
        try
        {
            var standort = Dienst(art);
            var feld = await standort.VerschiebeAsync(new Fahrzeugumzug(fahrzeug.Id, fahrzeug.IstAnhaenger, ziel.Id));
            // The result returned by the move is applied to the branches of the vehicle's access.
            Uebernimm(art, feld);
            _meldungen.Erfolg(Uebersetzung.Text("Gespeichert, das Fahrzeug steht jetzt in {0}.", Stadtanzeige.Name(ziel.Stadt)));
            Bearbeitet = false;
            // Destinations are collected again only after a successful move. On failure the
            // message goes to both `Fehler` and the notifications.
            SammleZiele();
        }
        catch (Exception ex) { Fehler = ex.Message; _meldungen.Fehler(ex.Message); }
        finally { Laedt = false; MeldeListe(); }
    }

    /// <summary>
    /// Holt das offene Fahrzeug frisch aus den Niederlassungen; fehlt es dort, schließt die Fahrzeugseite.
    /// </summary>
    private void FrischeOffenes()
    {
        if (OffenesFahrzeug is not { } alt) { return; }
        // Matches on both `Id` and the trailer flag, so a truck and a trailer sharing an `Id` are
        // kept apart.
        var frisch = Meine.SelectMany(k => k.Zeile.AlleFahrzeuge)
            .FirstOrDefault(fahrzeug => fahrzeug.Id == alt.Id && fahrzeug.IstAnhaenger == alt.IstAnhaenger);
        // When the vehicle has vanished, the sheet closes only if the vehicle sheet is showing.
        // `OffenesFahrzeug` itself is left unchanged.
        if (frisch is null) { if (IstBlattFahrzeug) { SchliesseBlatt(); } return; }
        OffenesFahrzeug = frisch;
    }

    /// <summary>
    /// The setters act only on true, so a radio button being unchecked never changes `Spiel`.
    /// `IstAts` also refuses while `ImBusunternehmen`.
    /// </summary>
    public bool IstEts2 { get => Spiel == Spielart.Ets2; set { if (value) { Spiel = Spielart.Ets2; } } }
    public bool IstAts { get => Spiel == Spielart.Ats; set { if (value && !ImBusunternehmen) { Spiel = Spielart.Ats; } } }

    public string Waehrung => Spiel == Spielart.Ats ? "$" : "€";

    /// <summary>
    /// A single balance is shown unless the accesses are mixed and no context is chosen. In that
    /// case every access's balance is listed.
    /// </summary>
    public string Guthabentext => !Gemischt || Kontext is not null
        ? Kontotext(Zugang(Kontoart))
        : string.Join(Uebersetzung.Text(" · "), _verbund.Zugaenge.Select(Kontotext));

    /// <summary>Kontostand eines Zugangs, auf seinem eigenen Konto.</summary>
    private string Kontotext(Firmenzugang zugang) => zugang.Bus
        ? Uebersetzung.Text("{0:N0} {1} auf dem Buskonto", Konto(zugang.Art), Waehrung)
        : Uebersetzung.Text("{0:N0} {1} auf dem Speditionskonto", Konto(zugang.Art), Waehrung);

    /// <summary>Die gewählte Stadt hat keine Firmen, und es wird nicht mehr geladen.</summary>
    public bool KeineFirmen => GewaehlteStadt is not null && Firmen.Count == 0 && !LaedtFirmen;

    private async Task HoleFirmenAsync(Kaufstadt? stadt)
    {
        // The list and selection are cleared before anything else, so a null city leaves both
        // empty and only sends notifications.
        Firmen.Clear();
        GewaehlteFirma = null;
        if (stadt is null) { MeldeFirmen(); return; }

        // Setting `LaedtFirmen` keeps `KeineFirmen` false and blocks `Weiter` at step 3 while the
        // request runs.
        LaedtFirmen = true;
        try
        {
            var firmen = await Kaufzugang.Dienst.FirmenAsync(stadt.Spiel, stadt.Stadt);
            foreach (Kauffirma firma in firmen) { Firmen.Add(firma); }
            // Preselects the first firm without a branch in that city. If every firm is taken it
            // picks the first firm, and with an empty list the selection stays null.
            GewaehlteFirma = Firmen.FirstOrDefault(firma
                => !Niederlassungsregeln.SchonDa(Standortkarten.Select(k => k.Zeile), stadt, firma.Name))
                ?? Firmen.FirstOrDefault();
        }
        catch (Exception ex) { Fehler = ex.Message; }
        finally { LaedtFirmen = false; MeldeFirmen(); }
    }

    /// <summary>
    /// Raises changes for the properties that depend on the firm list and refreshes whether
    /// `Weiter` can run.
    /// </summary>
    private void MeldeFirmen()
    {
        OnPropertyChanged(nameof(KeineFirmen));
        OnPropertyChanged(nameof(KannKaufen));
        OnPropertyChanged(nameof(KaufHinweis));
        MeldeKaufschritt();
    }

    public bool KannKaufen
    {
        get
        {
            // Each check returns false early. An empty firm list counts as buyable, and a free
            // first branch skips the affordability check.
            if (!Kaufzugang.Rechte.DarfAnlegen) { return false; }
            if (GewaehlteStadt is not { } s || SchonDa(s)) { return false; }
            if (!ErsteIstGeschenkt && !Niederlassungsregeln.Bezahlbar(Guthaben, s)) { return false; }
            return (GewaehlteFirma is not null || Firmen.Count == 0) && !Laedt;
        }
    }

    /// <summary>Was am Ende noch fehlt; leer bedeutet: es geht.</summary>
    public string KaufHinweis
    {
        get
        {
            // Hints follow the wizard order: city, then firm, then the free-first-branch note, and
            // finally the rules' own hint, which is empty when buying is possible.
            if (GewaehlteStadt is not { } s) { return Uebersetzung.Text("Wähle eine Stadt aus."); }
            if (Firmen.Count > 0 && GewaehlteFirma is null) { return Uebersetzung.Text("Wähle noch die Firma aus."); }
            if (ErsteIstGeschenkt) { return Uebersetzung.Text("Deine erste Niederlassung in diesem Spiel ist geschenkt. Ohne sie geht hier gar nichts."); }
            return Niederlassungsregeln.Kaufhinweis(Guthaben, s, SchonDa(s));
        }
    }

    /// <summary>Die erste Niederlassung kommt ohne Rechnung.</summary>
    public bool ErsteIstGeschenkt => !Standortkarten.Any();

    /// <summary>
    /// The free first branch overrides any price. Without a chosen city the label carries no
    /// amount.
    /// </summary>
    public string Kaufbeschriftung => ErsteIstGeschenkt ? Uebersetzung.Text("Kostenlos übernehmen")
        : GewaehlteStadt is { } s ? Uebersetzung.Text("Kaufen  {0:N0} {1}", s.Preis, Waehrung) : Uebersetzung.Text("Kaufen");

    public string StadtInfo => GewaehlteStadt is not { } s ? ""
        : $"{s.Ort}  ·  {s.Stufentext}{(s.BrauchtDlc ? Uebersetzung.Text("  ·  braucht {0}", s.Dlc) : "")}{(s.IstProMods ? "  ·  ProMods" : "")}";

    public bool HatStadtInfo => GewaehlteStadt is not null;

    /// <summary>
    /// Empty when nothing is chosen, unless the first branch is free.
    /// </summary>
    public string KaufPreistext => ErsteIstGeschenkt ? Uebersetzung.Text("geschenkt")
        : GewaehlteStadt is not null ? $"{GewaehlteStadt.Preis:N0} {Waehrung}" : "";

    /// <summary>Was vom Kontostand übrigbleibt.</summary>
    public string KaufKontodanach => GewaehlteStadt is not null
        ? $"{Guthaben - (ErsteIstGeschenkt ? 0m : GewaehlteStadt.Preis):N0} {Waehrung}"
        : "";

    /// <summary>
    /// A null firm means the city has no firm on site, which is still allowed for buying.
    /// </summary>
    public string KaufFirmentext => GewaehlteFirma?.Name ?? Uebersetzung.Text("keine Firma vor Ort");

    /// <summary>Kürzel des gewählten Landes.</summary>
    public string KaufKuerzel => GewaehlteStadt is { } s
        ? Laenderkennung.Kuerzel(s.Land, s.Spiel == Spielart.Ats) : "";

    public string KaufMuster => MibeNix.Contracts.Karte.Kennzeichenmuster.Beispiel(KaufKuerzel);

    public bool HatKaufDlc => GewaehlteStadt is { } s && (s.BrauchtDlc || s.IstProMods);

    /// <summary>Der Hinweis auf das nötige DLC.</summary>
    public string KaufDlctext => GewaehlteStadt is { } s
        ? (s.IstProMods ? Uebersetzung.Text("Nur mit ProMods anfahrbar.") : s.BrauchtDlc ? Uebersetzung.Text("Eure Fahrer brauchen {0}.", s.Dlc) : "")
        : "";

    /// <summary>Die Preisspanne bis zur größten Stadt.</summary>
    public string Preishinweis => _alleStaedte.Length == 0
        ? Uebersetzung.Text("{0} sind inklusive.", Startplaetzetext)
        : Uebersetzung.Text("{0:N0} bis {1:N0} {2} je nach Stadtgröße  ·  3 Stellplätze inklusive",
            _alleStaedte.Min(stadt => stadt.Preis), _alleStaedte.Max(stadt => stadt.Preis), Waehrung);

    /// <summary>
    /// The check includes the chosen firm's name, which may be null when the city has no firms.
    /// </summary>
    private bool SchonDa(Kaufstadt stadt) =>
        Niederlassungsregeln.SchonDa(Standortkarten.Select(k => k.Zeile), stadt, GewaehlteFirma?.Name);

    // --- Der Schritt bestimmt das Blatt ---

    public bool IstSchritt1 => Kaufschritt == 1;
    public bool IstSchritt2 => Kaufschritt == 2;
    public bool IstSchritt3 => Kaufschritt == 3;
    public bool IstSchritt4 => Kaufschritt == 4;

    /// <summary>
    /// A step counts as finished once the wizard has moved past it.
    /// </summary>
    public bool Schritt1Fertig => Kaufschritt > 1;
    public bool Schritt2Fertig => Kaufschritt > 2;
    public bool Schritt3Fertig => Kaufschritt > 3;

    public bool KannZurueck => Kaufschritt > 1;

    /// <summary>
    /// At step 3, step 1 and step 2 report "fertig", step 3 reports "an" and step 4 reports an
    /// empty string.
    /// </summary>
    private string Stand(int schritt) => Kaufschritt == schritt ? "an" : (Kaufschritt > schritt ? "fertig" : "");

    public string Schritt1Stand => Stand(1);
    public string Schritt2Stand => Stand(2);
    public string Schritt3Stand => Stand(3);
    public string Schritt4Stand => Stand(4);

    /// <summary>Im vierten Schritt gibt es kein Weiter mehr.</summary>
    public bool ZeigeWeiter => Kaufschritt < 4;

    /// <summary>
    /// Step 1 needs a country, step 2 a city, and step 3 a finished firm load with a firm chosen or
    /// none available. Step 4 never continues.
    /// </summary>
    private bool KannWeiter => Kaufschritt switch
    {
        1 => GewaehltesLand is not null,
        2 => GewaehlteStadt is not null,
        3 => !LaedtFirmen && (GewaehlteFirma is not null || Firmen.Count == 0),
        _ => false,
    };

    private void MeldeKaufschritt()
    {
        // `KannWeiter` is computed, so the command must be told explicitly whenever its inputs
        // change.
        WeiterCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Advancing stops at step 4, and going back at `Zurueck` stops at step 1.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannWeiter))]
    private void Weiter() => Kaufschritt = Math.Min(4, Kaufschritt + 1);

    [RelayCommand]
    private void Zurueck() => Kaufschritt = Math.Max(1, Kaufschritt - 1);

    /// <summary>Springt zu einem schon erledigten Schritt zurück.</summary>
    [RelayCommand]
    private void GeheZuSchritt(string? schritt)
    {
        // Only jumps backwards. At step 3, "1" and "2" are accepted, while "3", "4" and
        // non-numbers are ignored.
        if (int.TryParse(schritt, out var ziel) && ziel >= 1 && ziel < Kaufschritt) { Kaufschritt = ziel; }
    }

    /// <summary>Öffnet den Kaufzauber beim ersten Schritt.</summary>
    [RelayCommand]
    private void OeffneKauf()
    {
        // Every opening restarts the wizard at step 1 with a cleared error.
        if (!DarfAnlegen) { return; }
        Kaufschritt = 1;
        Fehler = "";
        Blatt = "kauf";
    }

    public bool KeineNiederlassungen => !Laedt && Meine.Count == 0;

    public string Zaehlertext => Uebersetzung.Text("{0} von {1} Niederlassungen", Standortkarten.Count(), Niederlassungsregeln.HoechstzahlJeSpedition);

    public Task InitializeAsync() => LadeAsync();

    /// <summary>Lädt die Niederlassungen aller sichtbaren Zugänge.</summary>
    [RelayCommand]
    private async Task LadeAsync()
    {
        // A load already in progress makes further calls return at once.
        if (!DarfSehen || Laedt) { return; }
        Laedt = true;
        Fehler = "";
        try
        {
            foreach (var zugang in _verbund.Zugaenge)
            {
                if (!zugang.Rechte.DarfSehen) { continue; }
                // Bus accesses outside ETS2 get an empty branch list without a request. Their
                // purchase and balance caches are left unchanged.
                if (zugang.Bus && Spiel != Spielart.Ets2)
                {
                    Uebernimm(zugang.Art, Array.Empty<Niederlassungszeile>());
                    continue;
                }
                var blatt = await zugang.Dienst.BlattAsync(Spiel);
                Uebernimm(zugang.Art, blatt.Meine);
                // Preloading vehicle images runs in the background and is not awaited, so it never
                // delays or fails the load.
                _ = Fahrzeugbildsuche.LadeVorAsync([.. blatt.Meine.SelectMany(zeile => zeile.AlleFahrzeuge)]);
                _kaufstaedte[zugang.Art] = blatt.Kaufbar;
                _konten[zugang.Art] = blatt.Guthaben;
            }
            // Derived data is rebuilt only after every access has loaded: balances, countries,
            // filters, destinations, and then the fleet. An exception stops the remaining accesses
            // but keeps those already applied.
            MeldeGuthaben();
            SammleLaender();
            Siebe();
            SammleZiele();
            await HoleFuhrparkAsync();
        }
        catch (Exception ex) { Fehler = ex.Message; }
        finally { Laedt = false; MeldeListe(); }
    }
}
