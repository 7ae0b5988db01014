/*
 * Manages the carrier-company part of the admin panel. It loads every company once into
 * `_alleSpeditionen` and builds the visible cards and filter and sort chips from that local list.
 * Opening a company sets `Firmenseite`, which every detail property reads. While a company is
 * open, `_fahrtdienst` is told on entering and leaving it. The cash tab is reloaded through
 * `LadeKasseAsync`, which stores the response in `_kasse` and hands display to `ZeigeKasse`.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Services;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// A null key falls back to "mitglieder". Any other unknown string is stored as given and then
    /// ordered like "mitglieder" by the default branch of the switch in `ZeigeSpeditionen`.
    /// </summary>
    [RelayCommand]
    private void WaehleSpeditionssortierung(string sortierung)
        => Speditionssortierung = sortierung ?? "mitglieder";

    [RelayCommand]
    private async Task LadeSpeditionenAsync()
    {
        try
        {
            // Requests the whole list with an empty search and "name" order. Searching, filtering
            // and ranking then happen locally in `ZeigeSpeditionen`, without further requests.
            var liste = await _api.SpeditionsverwaltungAsync("", "name");
            // `_alleSpeditionen` stays unfiltered, because the filter-chip counts in
            // `ZeigeSpeditionen` are computed from it.
            _alleSpeditionen = [.. liste.Select(zeile => new Speditionskarte(zeile))];
            ZeigeSpeditionen();
        }
        catch (ApiException ex)
        {
            // On failure the previously loaded list and cards stay as they were.
            Fehler = ex.Message;
        }
    }

    private void ZeigeSpeditionen()
    {
        // Name, tag and owner are joined with spaces and searched case-insensitively. For example,
        // "abc" matches a company tagged "ABC", and a search containing a space can match across
        // two fields.
        var suche = SpeditionenSuchtext.Trim();
        var treffer = _alleSpeditionen
            .Where(karte => karte.Passt(Speditionsfilter))
            .Where(karte => suche.Length == 0
                         || $"{karte.Name} {karte.Zeile.Tag} {karte.Zeile.Besitzer}".Contains(suche, StringComparison.OrdinalIgnoreCase));

        // "lkw" ranks by trucks plus trailers, so 3+5=8 comes before 6+1=7. `OrderByDescending` is
        // stable, so ties keep the name order returned by the API.
        var geordnet = Speditionssortierung switch
        {
            "kasse"   => treffer.OrderByDescending(karte => karte.Zeile.KasseEts2Cents),
            "lkw"     => treffer.OrderByDescending(karte => karte.Zeile.Lkw + karte.Zeile.Anhaenger),
            "fahrten" => treffer.OrderByDescending(karte => karte.Zeile.FahrtenWoche),
            _         => treffer.OrderByDescending(karte => karte.Zeile.MemberCount),
        };

        // The bound collection is cleared and refilled in place, so the view keeps the same
        // instance.
        Speditionskarten.Clear();
        foreach (var karte in geordnet)
            Speditionskarten.Add(karte);
        // Set after refilling, so it reflects the filtered and searched result.
        KeineSpeditionPasst = Speditionskarten.Count == 0;

        var filter = new List<Firmenchip>();
        // Chip counts come from the full list, so they do not change with the search text or the
        // active filter. Only the chip whose key equals `Speditionsfilter` is marked as selected.
        filter.AddRange(new (string Schluessel, string Text)[]
        {
            ("alle", "Alle"), ("problem", "Mit Problem"), ("steuer", "Steuer überfällig"),
            ("minus", "Kasse im Minus"), ("gesperrt", "Gesperrt"),
        }.Select(f => new Firmenchip(f.Schluessel,
            $"{f.Text} {_alleSpeditionen.Count(karte => karte.Passt(f.Schluessel))}", Speditionsfilter == f.Schluessel)));
        // A new list is assigned each time, so the property is replaced instead of mutated.
        Speditionsfilterchips = filter;

        var sortierung = new List<Firmenchip>();
        sortierung.AddRange(new (string Schluessel, string Text)[]
        {
            ("mitglieder", "Mitglieder"), ("kasse", "Finanzen"),
            ("lkw", "LKW"), ("fahrten", "Fahrten"),
        }.Select(s => new Firmenchip(s.Schluessel, s.Text, Speditionssortierung == s.Schluessel)));
        Speditionssortierchips = sortierung;
    }

    /// <summary>
    /// A null `Firmenseite` means the list view is shown; any open company switches to the detail
    /// view.
    /// </summary>
    public bool ZeigeSpeditionsliste => Firmenseite is null;
    public bool ZeigeSpeditionsdetail => Firmenseite is not null;

    public string FirmaKuerzel => Firmenseite is { } zeile ? Speditionsbild.Kuerzel(zeile.Tag, zeile.Name) : "";
    public string FirmaTitel => Firmenseite?.Name ?? "";
    public string FirmaTag => Firmenseite?.Tag is { Length: > 0 } tag ? $"[{tag}]" : "";
    /// <summary>
    /// The founding time is treated as UTC and shown as a local date.
    /// </summary>
    public string FirmaUnterzeile => Firmenseite is { } zeile
        ? $"{(zeile.IstBus ? "Busunternehmen" : "Spedition")} · Inhaber {zeile.Inhaber} · gegründet {DateTime.SpecifyKind(zeile.Gegruendet, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy} · Nummer {zeile.Id}"
        : "";
    public string FirmaBeschreibung => Firmenseite?.Beschreibung ?? "";
    public bool FirmaGesperrt => Firmenseite?.Locked ?? false;
    public bool FirmaOffen => Firmenseite is { Locked: false };
    public string FirmaGesperrtSeit => Firmenseite?.LockedAt is { } seit
        ? $"gesperrt seit {DateTime.SpecifyKind(seit, DateTimeKind.Utc).ToLocalTime():dd.MM.}"
        : "gesperrt";
    public string FirmaSperrsatz => Firmenseite is { } zeile
        ? $"von {zeile.GesperrtVon ?? "?"}: {zeile.LockedReason ?? "ohne Grund"}. Niemand kann für diese Spedition fahren."
        : "";
    public int FirmaMitglieder => Firmenseite?.Mitglieder ?? 0;
    public string FirmaKasseEts2 => Firmenzahlen.Mio(Firmenseite?.KasseEts2Cents ?? 0);
    /// <summary>
    /// With no open company the lifted comparison `null &lt; 0` is false.
    /// </summary>
    public bool FirmaKasseMinus => Firmenseite?.KasseEts2Cents < 0;
    public string FirmaKasseAts => Firmenzahlen.Geld(Firmenseite?.KasseAtsCents ?? 0, true);
    /// <summary>
    /// The last entry is the current week. A null page gives 0, and so does an empty array through
    /// `LastOrDefault`.
    /// </summary>
    public int FirmaFahrten7 => Firmenseite?.FahrtenWochen.LastOrDefault() ?? 0;
    /// <summary>
    /// Income and expenses over 30 days are added as they come. A negative sum sets
    /// `FirmaErgebnisMinus`.
    /// </summary>
    private long FirmaErgebnisCents => (Firmenseite?.Einnahmen30Cents ?? 0) + (Firmenseite?.Ausgaben30Cents ?? 0);
    public string FirmaErgebnis => Firmenzahlen.Mio(FirmaErgebnisCents);
    public bool FirmaErgebnisMinus => FirmaErgebnisCents < 0;
    public string FirmaEingenommen => Firmenzahlen.Mio(Firmenseite?.Einnahmen30Cents ?? 0);
    public string FirmaAusgegeben => Firmenzahlen.Mio(Firmenseite?.Ausgaben30Cents ?? 0);
    public string FirmaSparkline
    {
        get
        {
            // Fewer than two weeks falls back to `[0, 0]`, so the divisor `werte.Length - 1` is
            // never zero.
            var werte = Firmenseite?.FahrtenWochen is { Length: > 1 } feld ? feld : [0, 0];
            var hoechster = werte.Max();
            var tiefster = werte.Min();
            return "M " + string.Join(" L ", werte.Select((wert, i) =>
            {
                // x runs from 0 to 300. y maps the maximum to 4 and the minimum to 56, and a flat
                // series sits at 30. For example, [2, 6, 4] gives "M 0.0,56.0 L 150.0,4.0 L
                // 300.0,30.0".
                var x = i * 300.0 / (werte.Length - 1);
                var y = 56 - (hoechster == tiefster ? 0.5 : (wert - tiefster) / (double)(hoechster - tiefster)) * 52;
                // Invariant culture keeps the decimal point as '.'; a culture that uses a comma
                // here would break the coordinate pairs.
                return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{x:0.0},{y:0.0}");
            }));
        }
    }
    /// <summary>
    /// Shown only when exactly eight weeks exist: index 7 is this week and index 0 is eight weeks
    /// back.
    /// </summary>
    public string FirmaFahrtenzeile => Firmenseite?.FahrtenWochen is { Length: 8 } fw
        ? $"Diese Woche {fw[7]}, vor 8 Wochen {fw[0]}."
        : "";
    public bool FirmaSteuerAbgegeben => Firmenseite is { Steuermonat: not null } zeile && zeile.SteuerAbgegeben;
    public bool FirmaSteuerFehlt => Firmenseite?.SteuerFehlt ?? false;
    public string FirmaSteuerzeile
    {
        get
        {
            if (Firmenseite is not { } zeile)
                return "";
            // Without a tax month no return is due yet, so the abgegeben and Steuer lines are
            // never reached.
            if (zeile.Steuermonat is not { } monat)
                return "Noch keine Erklärung fällig.";
            var name = monat.ToString("MMMM", System.Globalization.CultureInfo.GetCultureInfo("de-DE"));
            if (!zeile.SteuerAbgegeben) return $"{name} fehlt";
            if (zeile.LetzteSteuerCents is not { } steuer) return $"{name} abgegeben";
            return $"{name}, {Firmenzahlen.Mio(steuer)} Steuer";
        }
    }
    /// <summary>
    /// Shows "keine" when `DarlehenOffen` is zero or lower, or when no company is open.
    /// </summary>
    public string FirmaDarlehenzeile => Firmenseite is { DarlehenOffen: > 0 } zeile
        ? $"{zeile.DarlehenOffen} offen, Rest {Firmenzahlen.Geld(zeile.DarlehenRestCents, false)}"
        : "keine";
    public bool FirmaHatWebhook => Firmenseite?.HatWebhook ?? false;

    public bool IstUeberblickreiter => Firmenreiter == Firmenreiter.Ueberblick;
    public bool IstKassenreiter => Firmenreiter == Firmenreiter.Kasse;
    public bool IstNiederlassungsreiter => Firmenreiter == Firmenreiter.Niederlassungen;
    public bool IstFuhrparkreiter => Firmenreiter == Firmenreiter.Fuhrpark;
    public bool IstMitgliederreiter => Firmenreiter == Firmenreiter.Mitglieder;
    public bool IstEinstellungsreiter => Firmenreiter == Firmenreiter.Einstellungen;
    public bool IstVerlaufreiter => Firmenreiter == Firmenreiter.Verlauf;
    public bool IstXpreiter => Firmenreiter == Firmenreiter.Xp;

    [RelayCommand]
    private void WaehleFirmenreiter(Firmenreiter reiter)
    {
        // The branch filter is reset only when the Fuhrpark tab is entered from another tab;
        // reselecting Fuhrpark keeps the current selection.
        if (reiter == Firmenreiter.Fuhrpark && Firmenreiter != Firmenreiter.Fuhrpark)
            FuhrparkNiederlassung = null;
        Firmenreiter = reiter;
        // XP data is reloaded on every selection of that tab, without waiting for it.
        if (reiter == Firmenreiter.Xp)
            _ = LadeXpAsync();
    }

    public ObservableCollection<Firmenhinweis> Firmenhinweise { get; } = [];

    public bool FuhrparkHatProbleme => FuhrparkProbleme > 0;

    [RelayCommand]
    private Task OeffneSpeditionskarteAsync(Speditionskarte karte)
        => karte is null ? Task.CompletedTask : OeffneSpeditionAsync(karte.Zeile);

    [RelayCommand]
    private async Task OeffneSpeditionAsync(Speditionsadminzeile zeile)
    {
        if (zeile is null) return;
        Fehler = "";
        Meldung = "";
        try
        {
            // Switching to another company first calls the leave method for the old id. Reopening
            // the same id skips that call.
            if (Firmenseite is { } offen && offen.Id != zeile.Id)
                await _fahrtdienst.TritteSpeditionsadminAusAsync(offen.Id);
            // Tab, fleet and cash filters are reset before loading, so the new company does not
            // inherit the previous one's view.
            Firmenreiter = Firmenreiter.Ueberblick;
            FuhrparkFilter = "alle";
            FuhrparkNiederlassung = null;
            KasseKategorie = null;
            KasseSuchtext = "";
            await LadeFirmaAsync(zeile.Id);
            // Runs only after the page has loaded. If loading throws `ApiException`, the enter
            // call is skipped, although a previous company may already have been left.
            await _fahrtdienst.TritteSpeditionsadminBeiAsync(zeile.Id);
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    [RelayCommand]
    private async Task SchliesseSpeditionAsync()
    {
        if (Firmenseite is { } offen)
            await _fahrtdienst.TritteSpeditionsadminAusAsync(offen.Id);
        Firmenseite = null;
        Firmendialog = Firmendialog.Keiner;
        // The list is reloaded so that changes made in the detail view appear on the cards.
        await LadeSpeditionenAsync();
    }

    private async Task LadeFirmaAsync(int id)
    {
        // The three requests run one after another. `Firmenseite` is assigned only after all three
        // succeed, so a failure leaves the earlier page state untouched.
        var seite = await _api.SpeditionsseiteAsync(id);
        var niederlassungen = await _api.SpeditionFuhrparkAsync(id);
        var verlauf = await _api.SpeditionVerlaufAsync(id);

        Firmenseite = seite;
        VerwaltungName = seite.Name;
        VerwaltungTag = seite.Tag ?? "";
        VerwaltungBeschreibung = seite.Beschreibung ?? "";
        // The editable fields, rules, members and fleet are all taken from the same fresh
        // response.
        UebernimmRegeln(seite);
        UebernimmMitglieder(seite);
        UebernimmFuhrpark(niederlassungen);

        // Each history time is converted from UTC to local and formatted as "dd.MM. HH:mm".
        SpeditionVerlaufListe.Clear();
        foreach (var zeile in verlauf)
            SpeditionVerlaufListe.Add(new Firmenverlauf(
                DateTime.SpecifyKind(zeile.Zeitpunkt, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM. HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                zeile.Text, zeile.Von));
        VerlaufLeer = SpeditionVerlaufListe.Count == 0;
        // Must come after `Firmenseite` is set, because `LadeKasseAsync` returns at once while it
        // is null.
        await LadeKasseAsync();
        // Runs last, after the fleet and cash data have been taken over.
        BaueHinweise();
    }

    /// <summary>
    /// Each call rebuilds the notices from scratch. The green "Alles in Ordnung" entry appears only
    /// when none of the checks below added one.
    /// </summary>
    private void BaueHinweise()
    {
        Firmenhinweise.Clear();
        if (Firmenseite is not { } seite)
            return;
        if (seite.Locked)
            Firmenhinweise.Add(new Firmenhinweis("rot", "Gesperrt", seite.LockedReason ?? "ohne Grund"));
        if (seite.SteuerFehlt && seite.Steuermonat is { } monat)
            Firmenhinweise.Add(new Firmenhinweis("gelb", "Steuer überfällig",
                $"Die Erklärung für {monat.ToString("MMMM", System.Globalization.CultureInfo.GetCultureInfo("de-DE"))} fehlt. Ab dem 7. kommt eine Strafe."));
        if (Firmenflotte.Panne > 0)
            Firmenhinweise.Add(new Firmenhinweis("rot", "Panne",
                Firmenflotte.Panne == 1 ? "1 Fahrzeug liegt. Unter Fuhrpark beheben." : $"{Firmenflotte.Panne} Fahrzeuge liegen. Unter Fuhrpark beheben."));
        // Only the member with the most fines in 30 days is checked; 20 or more produces a notice.
        var bussgeldreicher = seite.Mitgliederliste.OrderByDescending(mitglied => mitglied.Bussgelder30).FirstOrDefault();
        if (bussgeldreicher is not null && bussgeldreicher.Bussgelder30 >= 20)
            Firmenhinweise.Add(new Firmenhinweis("gelb", "Viele Bußgelder",
                $"{bussgeldreicher.Name} hat {bussgeldreicher.Bussgelder30} Bußgelder in 30 Tagen."));
        if (seite.KasseEts2Cents < 0)
            Firmenhinweise.Add(new Firmenhinweis("rot", "Kasse im Minus",
                Firmenzahlen.Mio(seite.KasseEts2Cents) + ". Unter Kasse nachsehen, woher das kommt."));
        if (Firmenhinweise.Count == 0)
            Firmenhinweise.Add(new Firmenhinweis("gruen", "Alles in Ordnung", "Nichts Auffälliges in dieser Spedition."));
    }

    /// <summary>
    /// Reloads the cash data only while a company is open and its cash tab is showing.
    /// </summary>
    private void AufSpeditionskasse() => AufOberflaeche(() =>
    {
        if (Firmenseite is null || !IstKassenreiter)
            return;
        _ = LadeKasseAsync();
    });

    public bool IstKasse7 => KasseZeitraum == 7;
    public bool IstKasse30 => KasseZeitraum == 30;
    public bool IstKasse90 => KasseZeitraum == 90;
    public string KasseEingenommenTitel => $"EINGENOMMEN, {KasseZeitraum} TAGE";
    public string KasseAusgegebenTitel => $"AUSGEGEBEN, {KasseZeitraum} TAGE";
    public bool IstKasseEts2 => !KasseAts;
    public bool IstKasseAlle => KasseArt == "alle";
    public bool IstKasseEin => KasseArt == "ein";
    public bool IstKasseAus => KasseArt == "aus";
    public bool HatKasseKategorie => KasseKategorie is not null;
    public string KasseBuchungstitel => KasseKategorie is { } kategorie ? $"BUCHUNGEN · {kategorie}" : "BUCHUNGEN";
    public ObservableCollection<Kassenbalken> KasseEinnahmen { get; } = [];
    public ObservableCollection<Kassenbalken> KasseAusgaben { get; } = [];
    public ObservableCollection<Kassenbuchungskarte> KasseBuchungen { get; } = [];
    /// <summary>
    /// `KasseSeite` is zero-based, so page 0 is shown as "Seite 1".
    /// </summary>
    public string KasseSeitentext => $"Seite {KasseSeite + 1} von {KasseSeitenzahl}";
    public bool KasseHatVorher => KasseSeite > 0;
    public bool KasseHatWeiter => KasseSeite + 1 < KasseSeitenzahl;
    public bool KasseMehrereSeiten => KasseSeitenzahl > 1;

    [RelayCommand]
    private Task WaehleKassenzeitraumAsync(string tage)
    {
        // Any value other than 7 or 90 becomes 30; for example "14" or null gives 30.
        KasseZeitraum = int.TryParse(tage, out var t) && (t == 7 || t == 90) ? t : 30;
        return LadeKasseAsync();
    }

    [RelayCommand]
    private Task WaehleKassenspielAsync(string spiel)
    {
        // Only the exact string "ATS" selects ATS; every other value means ETS2.
        KasseAts = spiel == "ATS";
        return LadeKasseAsync();
    }

    [RelayCommand]
    private void WaehleKassenart(string art) => KasseArt = art is "ein" or "aus" ? art : "alle";

    /// <summary>
    /// Clicking the already selected bar again clears the category filter; a null bar clears it
    /// too.
    /// </summary>
    [RelayCommand]
    private void WaehleKassenkategorie(Kassenbalken balken)
        => KasseKategorie = balken is null || KasseKategorie == balken.Schluessel ? null : balken.Schluessel;

    [RelayCommand]
    private void KassenseiteVor()
    {
        // The guard keeps `KasseSeite` within `0..KasseSeitenzahl-1`, and `KassenseiteZurueck`
        // mirrors it at the lower end.
        if (!KasseHatWeiter) return;
        KasseSeite++;
        ZeigeKassenseite();
    }

    [RelayCommand]
    private void KassenseiteZurueck()
    {
        if (!KasseHatVorher) return;
        KasseSeite--;
        ZeigeKassenseite();
    }

    private async Task LadeKasseAsync()
    {
        if (Firmenseite is not { } seite) return;
        try
        {
            // Requests the company's cash for the chosen period and game. On failure `_kasse`
            // keeps its previous value and only `Fehler` is set.
            var raw = await _api.SpeditionskasseAsync(seite.Id, KasseZeitraum, KasseAts);
            _kasse = raw;
            ZeigeKasse();
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }
}
