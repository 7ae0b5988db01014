/*
 * Backs a statistics page with four areas: the user's own figures, the user's company and its
 * drivers, all companies, and all players. It also offers a choice of game, season and, for users
 * with two companies, which company to show. A change to the area, game, season or company first
 * clears every shown value with Leere and then starts LadeAsync. LadeAsync fetches the data for
 * the current area and passes the answer to one of the Zeige methods. Those methods store the raw
 * rows, and Ordne sorts and numbers them. BaueListe then builds the ranking, podium and personal
 * card, and Filtere applies the search. Answers from superseded loads are dropped by comparing a
 * run counter, and counter changes from Fahrtdienst trigger a reload on the captured UI context
 * until Verlasse unsubscribes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Statistik;
using MibeNix.Services;
using MibeNix.Statistik;
using System.Collections.ObjectModel;
using System.Globalization;

namespace MibeNix.Statistik;

/// <summary>Statistik fuer mich, die eigene Spedition, alle Speditionen und alle Spieler.</summary>
public sealed partial class StatistikViewModel : ObservableObject, ISeitenabschied
{
    /// <summary>
    /// Summary tiles rebuilt from scratch by BaueKacheln for the current area, each with an
    /// optional change against the previous season.
    /// </summary>
    public ObservableCollection<Kennkachel> Kacheln { get; } = [];
    /// <summary>
    /// One bar per entry in _wochen, filled only by ZeigeWochensaeulen, which clears the collection
    /// before adding.
    /// </summary>
    public ObservableCollection<Wochensaeule> Wochensaeulen { get; } = [];
    /// <summary>
    /// Up to three podium steps in display order (second, first, third), refilled by BaueListe.
    /// </summary>
    public ObservableCollection<Treppchenstufe> Treppchen { get; } = [];
    /// <summary>
    /// One button per name in Bestenliste.Namen, with the one matching Sortierung marked; rebuilt
    /// whenever the sorting changes.
    /// </summary>
    public ObservableCollection<Sortierknopf> Sortierknoepfe { get; } = [];

    /// <summary>
    /// Weekly figures from the last answer, set by ZeigeIch and ZeigeSpedition and emptied by
    /// Leere; the other areas leave it empty, so no bars appear there.
    /// </summary>
    private Statistikwoche[] _wochen = [];

    /// <summary>Unter einem gewaehlten Unternehmen laeuft die Ansicht dort.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstSpeditionsreiter))]
    [NotifyPropertyChangedFor(nameof(IstBusreiter))]
    private Firmenart firma;
    /// <summary>
    /// Switching company changes both the client used by Api and the id used by MeineFirma, so the
    /// old data is cleared before the reload to avoid showing the other company's figures.
    /// </summary>
    partial void OnFirmaChanged(Firmenart value)
    {
        Leere();
        _ = LadeAsync();
    }

    /// <summary>
    /// Sums of the previous season, used by Kachel as the comparison base; null means tiles show no
    /// change arrow.
    /// </summary>
    private Statistiksumme? _vorsaison;

    /// <summary>
    /// Chooses which weekly value the bars show; the three bool properties below act as radio
    /// buttons for it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WochenNachKm))]
    [NotifyPropertyChangedFor(nameof(WochenNachErloes))]
    [NotifyPropertyChangedFor(nameof(WochenNachFahrten))]
    private Wochenmass wochenmass;
    [ObservableProperty] private string speditionsplatztext = "";

    partial void OnWochenmassChanged(Wochenmass value) => ZeigeWochensaeulen();

    /// <summary>
    /// The setter only acts on true, so a radio button being unchecked never changes the measure;
    /// the newly checked one sets it.
    /// </summary>
    public bool WochenNachKm
    {
        get => Wochenmass == Wochenmass.Km;
        set { if (value) Wochenmass = Wochenmass.Km; }
    }

    public bool WochenNachErloes
    {
        get => Wochenmass == Wochenmass.Erloes;
        set { if (value) Wochenmass = Wochenmass.Erloes; }
    }

    public bool WochenNachFahrten
    {
        get => Wochenmass == Wochenmass.Fahrten;
        set { if (value) Wochenmass = Wochenmass.Fahrten; }
    }

    /// <summary>Der Platz und die Zahl der Wettbewerber der eigenen Spedition.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeMitte))]
    private bool zeigePlaetze;
    [ObservableProperty] private string platzSpeditionText = "";
    [ObservableProperty] private string platzSpeditionVon = "";
    [ObservableProperty] private string platzAlleText = "";
    [ObservableProperty] private string platzAlleVon = "";
    [ObservableProperty] private string platzSpeditionName = "";
    /// <summary>
    /// The full ranking of the current area before the search filter, kept so Filtere can always
    /// work from the complete list and Ranglistenzaehler can compare counts.
    /// </summary>
    private IReadOnlyList<Ranglistenzeile> _alleZeilen = [];

    /// <summary>Die eigene Zeile der Rangliste, leer, wenn man nicht aufgefuehrt ist.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeMeinkarte))]
    [NotifyPropertyChangedFor(nameof(ZeigeMitte))]
    private Meinkarte? meinkarte;

    [ObservableProperty] private IReadOnlyList<Ranglistenzeile> ranglistenzeilen = [];
    /// <summary>
    /// Ranglistenzaehler is computed, so it has to be announced whenever the visible rows change.
    /// </summary>
    partial void OnRanglistenzeilenChanged(IReadOnlyList<Ranglistenzeile> value) => OnPropertyChanged(nameof(Ranglistenzaehler));
    [ObservableProperty] private Ranglistenzeile? hervorgehoben;

    /// <summary>Sucht Fahrerinnen, Fahrer oder Speditionen nach Namen oder Ort.</summary>
    [ObservableProperty] private string suche = "";
    /// <summary>
    /// Every keystroke in the search box re-filters the stored full list; no reload from the server
    /// happens.
    /// </summary>
    partial void OnSucheChanged(string value) => Filtere();

    /// <summary>Nur die eigene Spedition zeigen.</summary>
    [ObservableProperty] private bool nurMeineSpedition;
    partial void OnNurMeineSpeditionChanged(bool value) => Filtere();

    /// <summary>
    /// Builds the visible rows from _alleZeilen. A row passes when the trimmed search word is empty
    /// or appears in its search text under the current culture, ignoring case. With the switch on,
    /// it must also carry the same side-column text as the user's own row. If the user has no row,
    /// meine stays null and the company filter has no effect. For example, with the search "  ham "
    /// the word "ham" matches a search text ending in "Hamburg".
    /// </summary>
    private void Filtere()
    {
        string wort = Suche.Trim();
        string? meine = NurMeineSpedition
            ? _alleZeilen.FirstOrDefault(zeile => zeile.IchSelbst)?.Neben
            : null;
        List<Ranglistenzeile> gefiltert = [];
        gefiltert.AddRange(_alleZeilen.Where(zeile =>
            (wort.Length == 0 || zeile.Suchtext.Contains(wort, StringComparison.CurrentCultureIgnoreCase))
            && (meine == null || zeile.Neben == meine)));
        // The filtered rows are copied into a new list and assigned through the property, which
        // announces the change and updates the counter.
        Ranglistenzeilen = [.. gefiltert];
    }

    /// <summary>Zurück zur eigenen Zeile nach einer Suche.</summary>
    [RelayCommand]
    private void ZeigeMich()
    {
        // Clearing the search and the switch each run Filtere, so the full list is visible before
        // the own row is looked up; Hervorgehoben stays null if the user is not ranked.
        Suche = "";
        NurMeineSpedition = false;
        Hervorgehoben = Ranglistenzeilen.FirstOrDefault(zeile => zeile.IchSelbst);
    }

    /// <summary>
    /// Called from the constructor and after every sort change, so the marked button always matches
    /// Sortierung.
    /// </summary>
    private void ZeigeSortierknoepfe()
    {
        Sortierknoepfe.Clear();
        foreach (string name in Bestenliste.Namen)
        {
            Sortierknoepfe.Add(new Sortierknopf(name, name == Sortierung));
        }
    }

    /// <summary>Eine Kachel mit der Veraenderung zur Saison davor; bei Schaden ist weniger besser.</summary>
    private Kennkachel Kachel(string name, string wert, double jetzt, double? vorher,
        bool kleinerIstBesser = false, bool geld = false)
    {
        (string veraenderung, Vergleichsrichtung richtung) = vorher == null
            ? ("", Vergleichsrichtung.Unveraendert)
            : Statistikcockpit.Veraenderung(jetzt, vorher.Value, kleinerIstBesser);
        // With no previous value the tile gets an empty change text and the neutral direction;
        // otherwise Statistikcockpit.Veraenderung supplies both, with the direction inverted for
        // values where smaller is better.
        return new(name, wert, veraenderung, richtung, geld);
    }

    /// <summary>
    /// Chooses the tiles from Bereich, not from the argument; ich is only read in the own area.
    /// Only the own area and the company area compare against _vorsaison. The two overall areas
    /// build tiles directly with no change text.
    /// </summary>
    private void BaueKacheln(Spielerzeile? ich)
    {
        Kacheln.Clear();
        Statistiksumme? vorher = _vorsaison;
        switch (Bereich)
        {
            case Statistikbereich.Ich:
                // Without a header row from the server the own area shows no tiles at all.
                if (ich != null)
                {
                    Kacheln.Add(Kachel(Uebersetzung.Text("Fahrten"), $"{ich.Fahrten:N0}", ich.Fahrten, vorher?.Fahrten));
                    Kacheln.Add(Kachel(Uebersetzung.Text("Kilometer"), $"{ich.Km:N0}", ich.Km, vorher?.Km));
                    Kacheln.Add(Kachel(Uebersetzung.Text("Erlös"), Statistikcockpit.Geld(ich.Erloes, Zeichen), (double)ich.Erloes, (double?)vorher?.Erloes, geld: true));
                    Kacheln.Add(Kachel(Uebersetzung.Text("Ø Schaden"), $"{ich.Schaden:N1} %", ich.Schaden, vorher?.Schaden, kleinerIstBesser: true));
                    // Revenue per km is 0 when no km were driven. The previous value becomes null
                    // when the previous season had no km, so no comparison is shown. Example:
                    // 12,000 revenue over 4,000 km gives 3.0.
                    Kacheln.Add(Kachel(Uebersetzung.Text("Erlös je km"), Statistikcockpit.JeKm(ich.Erloes, ich.Km, Zeichen),
                        ich.Km > 0 ? (double)ich.Erloes / ich.Km : 0, vorher is { Km: > 0 } ? (double)vorher.Erloes / vorher.Km : null, geld: true));
                    // Average km per trip is shown as "0" when there are no trips; the previous
                    // value is null for a previous season without trips.
                    Kacheln.Add(Kachel(Uebersetzung.Text("Ø km je Fahrt"), ich.Fahrten > 0 ? $"{ich.Km / ich.Fahrten:N0}" : "0",
                        ich.Fahrten > 0 ? ich.Km / ich.Fahrten : 0, vorher is { Fahrten: > 0 } ? vorher.Km / vorher.Fahrten : null));
                }
                break;
            case Statistikbereich.Spedition:
                // Company totals are summed over the driver rows that ZeigePersonen stored before
                // calling here.
                Statistiksumme gesamt = Statistikcockpit.Summe(_leuteRoh);
                // Shows active drivers out of all listed drivers, so drivers without a trip still
                // count in the second number.
                Kacheln.Add(Kachel(Uebersetzung.Text("Aktive Fahrer"), Uebersetzung.Text("{0} von {1}", gesamt.Fahrer, _leuteRoh.Length),
                    gesamt.Fahrer, vorher?.Fahrer));
                Kacheln.Add(Kachel(Uebersetzung.Text("Fahrten"), $"{gesamt.Fahrten:N0}", gesamt.Fahrten, vorher?.Fahrten));
                Kacheln.Add(Kachel(Uebersetzung.Text("Kilometer"), $"{gesamt.Km:N0}", gesamt.Km, vorher?.Km));
                Kacheln.Add(Kachel(Uebersetzung.Text("Erlös"), Statistikcockpit.Geld(gesamt.Erloes, Zeichen), (double)gesamt.Erloes, (double?)vorher?.Erloes, geld: true));
                Kacheln.Add(Kachel(Uebersetzung.Text("Ø Schaden"), $"{gesamt.Schaden:N1} %", gesamt.Schaden, vorher?.Schaden, kleinerIstBesser: true));
                Kacheln.Add(Kachel(Uebersetzung.Text("Erlös je km"), Statistikcockpit.JeKm(gesamt.Erloes, gesamt.Km, Zeichen),
                    gesamt.Km > 0 ? (double)gesamt.Erloes / gesamt.Km : 0, vorher is { Km: > 0 } ? (double)vorher.Erloes / vorher.Km : null, geld: true));
                break;
            case Statistikbereich.Speditionen:
                // Companies without trips are left out of every tile in this area.
                List<Speditionszeile> mitFahrten = [.. _speditionenRoh.Where(z => z.Fahrten > 0)];
                long fahrten = mitFahrten.Sum(z => z.Fahrten);
                Kacheln.Add(new(Uebersetzung.Text("Aktive Speditionen"), $"{mitFahrten.Count:N0}", "", Vergleichsrichtung.Unveraendert, false));
                Kacheln.Add(new(Uebersetzung.Text("Fahrer"), $"{mitFahrten.Sum(z => z.Fahrer):N0}", "", Vergleichsrichtung.Unveraendert, false));
                Kacheln.Add(new(Uebersetzung.Text("Fahrten"), $"{fahrten:N0}", "", Vergleichsrichtung.Unveraendert, false));
                Kacheln.Add(new(Uebersetzung.Text("Kilometer"), $"{mitFahrten.Sum(z => z.Km):N0}", "", Vergleichsrichtung.Unveraendert, false));
                Kacheln.Add(new(Uebersetzung.Text("Erlös"), Statistikcockpit.Geld(mitFahrten.Sum(z => z.Erloes), Zeichen), "", Vergleichsrichtung.Unveraendert, IstGeld: true));
                // Damage is averaged per trip, not per company. Example: 2 % over 10 trips and 5 %
                // over 30 trips give (20 + 150) / 40 = 4.25 %. With no trips a fixed "0,0 %" is
                // shown.
                Kacheln.Add(new(Uebersetzung.Text("Ø Schaden"), fahrten > 0 ? $"{mitFahrten.Sum(z => z.Schaden * z.Fahrten) / fahrten:N1} %" : "0,0 %", "", Vergleichsrichtung.Unveraendert, false));
                break;
            case Statistikbereich.Spieler:
                Statistiksumme alle = Statistikcockpit.Summe(_leuteRoh);
                Kacheln.Add(new(Uebersetzung.Text("Aktive Spieler"), $"{alle.Fahrer:N0}", "", Vergleichsrichtung.Unveraendert, false));
                // Counts distinct non-empty company texts among players with at least one trip.
                Kacheln.Add(new(Uebersetzung.Text("Speditionen"), $"{_leuteRoh.Where(z => z.Fahrten > 0 && z.Spedition.Length > 0).Select(z => z.Spedition).Distinct().Count():N0}", "", Vergleichsrichtung.Unveraendert, false));
                Kacheln.Add(new(Uebersetzung.Text("Fahrten"), $"{alle.Fahrten:N0}", "", Vergleichsrichtung.Unveraendert, false));
                Kacheln.Add(new(Uebersetzung.Text("Kilometer"), $"{alle.Km:N0}", "", Vergleichsrichtung.Unveraendert, false));
                Kacheln.Add(new(Uebersetzung.Text("Erlös"), Statistikcockpit.Geld(alle.Erloes, Zeichen), "", Vergleichsrichtung.Unveraendert, IstGeld: true));
                Kacheln.Add(new(Uebersetzung.Text("Ø Schaden"), $"{alle.Schaden:N1} %", "", Vergleichsrichtung.Unveraendert, false));
                break;
        }
    }

    /// <summary>
    /// Each bar height is the week's value divided by the largest value, at least 0.01 so a bar
    /// stays visible. Future weeks, and all weeks when the maximum is 0 or below, get 0.01.
    /// Example: with a maximum of 800 km, a 200 km week gets 0.25 and a 0 km week 0.01. The current
    /// week is found by ISO year and week number from the UTC clock.
    /// </summary>
    private void ZeigeWochensaeulen()
    {
        double Wert(Statistikwoche woche) => Wochenmass switch
        {
            Wochenmass.Erloes => (double)woche.Erloes,
            Wochenmass.Fahrten => woche.Fahrten,
            _ => woche.Km,
        };
        Wochensaeulen.Clear();
        DateTime ietzt = DateTime.UtcNow;
        int ietztJahr = ISOWeek.GetYear(ietzt), ietztKw = ISOWeek.GetWeekOfYear(ietzt);
        // DefaultIfEmpty keeps Max from throwing when there are no weeks.
        double groesste = _wochen.Select(Wert).DefaultIfEmpty(0).Max();
        foreach (Statistikwoche woche in _wochen)
        {
            Wochensaeulen.Add(new($"{woche.Kw}", woche.Zukunft ? "" : Saeulentext(woche),
                woche.Zukunft || groesste <= 0 ? 0.01 : Math.Max(0.01, Wert(woche) / groesste),
                woche.Jahr == ietztJahr && woche.Kw == ietztKw, woche.Zukunft));
        }
        // ZeigeWochen and ZeigeMitte depend on the bar count, which raises no property change on
        // its own, so both are announced here.
        OnPropertyChanged(nameof(ZeigeWochen));
        OnPropertyChanged(nameof(ZeigeMitte));
    }

    /// <summary>Die Beschriftung einer Wochensaeule, bei der Spedition in Tausendern.</summary>
    private string Saeulentext(Statistikwoche woche) => Wochenmass switch
    {
        Wochenmass.Erloes => Uebersetzung.Text("{0:N0} T", woche.Erloes / 1000m),
        Wochenmass.Fahrten => $"{woche.Fahrten:N0}",
        _ => IstSpedition ? Uebersetzung.Text("{0:N0} T", woche.Km / 1000d) : $"{woche.Km:N0}",
    };

    /// <summary>Das Wochendiagramm ist nur fuer Personen da, fuer Speditionen zeigt es die Flotte.</summary>
    public bool ZeigeWochen => Wochensaeulen.Count > 0 && (IstIch || IstSpedition);

    /// <summary>
    /// Depends only on the area; it is announced through the Bereich property.
    /// </summary>
    public string Wochentitel => IstSpedition
        ? Uebersetzung.Text("Kilometer der Spedition je Woche")
        : Uebersetzung.Text("Je Woche");
    /// <summary>
    /// Header figures above the list; each starts as the "-" placeholder and is reset to it by
    /// Leere.
    /// </summary>
    [ObservableProperty] private string wertFahrten = Leerwert;
    [ObservableProperty] private string wertKm = Leerwert;
    [ObservableProperty] private string wertErloes = Leerwert;
    [ObservableProperty] private string wertSchaden = Leerwert;
    [ObservableProperty] private string wertKopf = Uebersetzung.Text("Fahrer");
    [ObservableProperty] private string wertKopfzahl = Leerwert;

    private const string Leerwert = "-";

    /// <summary>
    /// Formats the value of the chosen sort column for podium steps and the personal card. A single
    /// trip uses the singular text. Any sort other than revenue, trips or damage, including sorting
    /// by name, falls back to the km text.
    /// </summary>
    private string Wertetext(long fahrten, double km, decimal erloes, double schaden, Sortierart art) => art switch
    {
        Sortierart.Erloes => $"{erloes:N0} {Zeichen}",
        Sortierart.Fahrten => fahrten == 1 ? Uebersetzung.Text("1 Fahrt") : Uebersetzung.Text("{0:N0} Fahrten", fahrten),
        Sortierart.Schaden => $"{schaden:N1} %",
        _ => $"{km:N0} km",
    };

    /// <summary>Rangliste und Treppchen, aus dem was gerade unter der Sortierung steht.</summary>
    private void BaueListe()
    {
        // Resetting first means an area without data, or empty raw rows, leaves the ranking,
        // podium and card empty.
        Treppchen.Clear();
        Meinkarte = null;
        _alleZeilen = [];
        Sortierart art = Bestenliste.AusName(Sortierung);
        DateTime ietzt = DateTime.UtcNow;

        // Person rows come from the company and all-players areas; the own area never reaches
        // either branch because its raw arrays are empty.
        if ((Bereich == Statistikbereich.Spedition || Bereich == Statistikbereich.Spieler) && _leuteRoh.Length > 0)
        {
            // Without a signed-in user the id falls back to 0 for the own-row checks.
            int ichId = _sitzung.User?.Id ?? 0;
            List<Spielerzeile> zeilen = [.. Bestenliste.Sortiere(_leuteRoh, art)];
            // The km share per row is the person's km over all km, or 0 when the total is 0; for
            // example 250 of 1,000 km gives 0.25.
            double gesamtKm = _leuteRoh.Sum(z => z.Km);
            bool spedition = Bereich == Statistikbereich.Spedition;
            // In the company area the side column holds role and role colour; for all players it
            // holds the company text. Person rows carry no place movement, and the search text
            // combines name and company.
            _alleZeilen = [.. zeilen.Select((z, i) => new Ranglistenzeile(
                i + 1, z.Name, spedition ? z.Rolle : z.SpeditionText, spedition ? z.Rollenfarbe : "", "",
                $"{z.Fahrten:N0}", $"{z.Km:N0}", gesamtKm > 0 ? z.Km / gesamtKm : 0,
                $"{z.Erloes:N0} {Zeichen}", Statistikcockpit.JeKm(z.Erloes, z.Km, Zeichen),
                z.Fahrten > 0 ? z.SchadenText : "", Statistikcockpit.Zuletzttext(z.Zuletzt, ietzt),
                Statistikcockpit.LangeNicht(z.Zuletzt, ietzt), "", 0, z.Id == ichId,
                z.Name + " " + z.Spedition))];
            // The podium takes the first three rows with at least one trip in the current sort
            // order, so it can have fewer than three steps.
            foreach (Treppchenstufe stufe in Stufen(zeilen.Where(z => z.Fahrten > 0).Take(3)
                .Select((z, i) => new Treppchenstufe(i + 1, z.Name, Statistikcockpit.Kuerzel(z.Name),
                    Wertetext(z.Fahrten, z.Km, z.Erloes, z.Schaden, art))).ToList()))
            {
                Treppchen.Add(stufe);
            }
            int index = zeilen.FindIndex(z => z.Id == ichId);
            // The personal card exists only for all players and only when the user appears in the
            // sorted list.
            if (!spedition && index >= 0)
            {
                Spielerzeile mein = zeilen[index];
                // Only players with trips form the comparison base for the "better than"
                // percentage, which always compares km whatever the sort.
                List<double> alleKm = [.. _leuteRoh.Where(z => z.Fahrten > 0).Select(z => z.Km)];
                List<Meinzeile> zeilenDort =
                [
                    new(Bestenliste.Name(art), Wertetext(mein.Fahrten, mein.Km, mein.Erloes, mein.Schaden, art)),
                ];
                // index is zero-based, so the row ahead is at index - 1 and holds place index. For
                // example, at index 4 (place 5) the gap is to place 4. Abstand returns null for
                // damage and name sorting, so the gap line is then left out.
                if (index > 0 && Abstand(zeilen[index - 1].Fahrten, zeilen[index - 1].Km, zeilen[index - 1].Erloes,
                        mein.Fahrten, mein.Km, mein.Erloes, art) is { } ab)
                {
                    zeilenDort.Add(new(Uebersetzung.Text("Bis Platz {0}", index), Uebersetzung.Text("noch {0}", ab)));
                }
                zeilenDort.Add(new(Uebersetzung.Text("Besser als"),
                    Uebersetzung.Text("{0} % der aktiven Spieler", Statistikcockpit.BesserAlsProzent(mein.Km, alleKm))));
                zeilenDort.Add(new(Uebersetzung.Text("Spedition"), mein.SpeditionText));
                Meinkarte = new(Uebersetzung.Text("Du"), $"{index + 1}.",
                    Uebersetzung.Text("von {0:N0}", zeilen.Count), zeilenDort);
            }
        }
        else if (Bereich == Statistikbereich.Speditionen && _speditionenRoh.Length > 0)
        {
            // Resolved once for this build; with two companies it is the id of the selected one.
            int meineId = MeineFirma;
            List<Speditionszeile> zeilen = [.. Bestenliste.Sortiere(_speditionenRoh, art)];
            // Nur wenn auch nach Kilometern sortiert wird, stammen die Platzaenderungen aus
            // derselben Reihenfolge.
            bool nachKm = art == Sortierart.Km;
            _alleZeilen = [.. zeilen.Select((z, i) =>
            {
                // Without km sorting the movement is 0, which gives an empty movement sign of 0
                // for every row.
                int bewegung = nachKm ? Statistikcockpit.Bewegung(z.PlatzVorwoche, i + 1) : 0;
                // Company rows have no side column and no km share. Their fourth text column holds
                // the driver count, and the appearance values are copied from the server row.
                return new Ranglistenzeile(
                    i + 1, z.Name, "", "", $"{z.Fahrer:N0}", $"{z.Fahrten:N0}", $"{z.Km:N0}", 0,
                    $"{z.Erloes:N0} {Zeichen}", Statistikcockpit.JeKm(z.Erloes, z.Km, Zeichen),
                    z.Fahrten > 0 ? z.SchadenText : "", "", false,
                    Statistikcockpit.Bewegungstext(bewegung), Math.Sign(bewegung), z.Id == meineId, z.Name)
                {
                    Level = z.Level, Rahmen = z.Rahmen, Namensfarbe = z.Namensfarbe, Symbol = z.Symbol,
                };
            })];
            foreach (Treppchenstufe stufe in Stufen(zeilen.Where(z => z.Fahrten > 0).Take(3)
                .Select((z, i) => new Treppchenstufe(i + 1, z.Name, Statistikcockpit.Kuerzel(z.Name),
                    Wertetext(z.Fahrten, z.Km, z.Erloes, z.Schaden, art))).ToList()))
            {
                Treppchen.Add(stufe);
            }
            // Unlike the person branch, the card here is built for any area row matching the own
            // company id, with name, value, gap and driver count.
            int index = zeilen.FindIndex(z => z.Id == meineId);
            if (index >= 0)
            {
                Speditionszeile mein = zeilen[index];
                List<Meinzeile> zeilenDort =
                [
                    new(Uebersetzung.Text("Name"), mein.Name),
                    new(Bestenliste.Name(art), Wertetext(mein.Fahrten, mein.Km, mein.Erloes, mein.Schaden, art)),
                ];
                if (index > 0 && Abstand(zeilen[index - 1].Fahrten, zeilen[index - 1].Km, zeilen[index - 1].Erloes,
                        mein.Fahrten, mein.Km, mein.Erloes, art) is { } ab)
                {
                    zeilenDort.Add(new(Uebersetzung.Text("Bis Platz {0}", index), Uebersetzung.Text("noch {0}", ab)));
                }
                zeilenDort.Add(new(Uebersetzung.Text("Fahrer"), $"{mein.Fahrer:N0}"));
                Meinkarte = new(Uebersetzung.Text("Deine Spedition"), $"{index + 1}.",
                    Uebersetzung.Text("von {0:N0}", zeilen.Count), zeilenDort);
            }
        }
        // Re-applies the current search and switch to the new full list so the visible rows never
        // lag behind it.
        Filtere();
        // The podium flags are computed from the collection count, so they are announced by hand
        // after every rebuild.
        OnPropertyChanged(nameof(ZeigeTreppchen));
        OnPropertyChanged(nameof(ZeigeTreppchenLinks));
        OnPropertyChanged(nameof(ZeigeTreppchenRechts));
        OnPropertyChanged(nameof(ZeigeMitte));
    }

    /// <summary>Wie weit der Platz davor entfernt ist.</summary>
    private string? Abstand(long fahrtenVor, double kmVor, decimal erloesVor,
        long fahrten, double km, decimal erloes, Sortierart art) => art switch
    {
        Sortierart.Km => $"{kmVor - km:N0} km",
        Sortierart.Erloes => $"{erloesVor - erloes:N0} {Zeichen}",
        Sortierart.Fahrten => fahrtenVor - fahrten == 1
            ? Uebersetzung.Text("1 Fahrt") : Uebersetzung.Text("{0:N0} Fahrten", fahrtenVor - fahrten),
        _ => null,
    };

    /// <summary>Zweiter Platz links, Erster in der Mitte, Dritter rechts.</summary>
    private static IEnumerable<Treppchenstufe> Stufen(IReadOnlyList<Treppchenstufe> erste) => erste.Count < 3
        ? erste : [erste[1], erste[0], erste[2]];
    /// <summary>
    /// Depends on a collection count, so it is announced by BaueListe rather than by a property
    /// change.
    /// </summary>
    public bool ZeigeTreppchen => Treppchen.Count > 0;
    /// <summary>
    /// These two flags differ only in which areas they apply to; both need at least one podium
    /// step.
    /// </summary>
    public bool ZeigeTreppchenLinks => ZeigeTreppchen && (IstSpeditionen || IstSpieler);
    public bool ZeigeTreppchenRechts => ZeigeTreppchen && IstSpedition;

    public bool ZeigeMeinkarte => Meinkarte != null;

    /// <summary>
    /// The middle panel shows when any of its parts has content; each part's owner announces this
    /// property after changing.
    /// </summary>
    public bool ZeigeMitte => ZeigeWochen || ZeigePlaetze || ZeigeTreppchen || ZeigeMeinkarte;

    public IReadOnlyList<string> Sortierungen => Bestenliste.Namen;

    /// <summary>Das Suchfeld gibt es nur bei Speditionen und Spielerinnen und Spielern.</summary>
    public bool ZeigeSuche => IstSpeditionen || IstSpieler;

    /// <summary>Der Schalter, denn die eigene Spedition gibt es nur bei Personen.</summary>
    public bool ZeigeNurMeine => IstSpieler;

    /// <summary>
    /// The own area always uses the recent-trips title; both overall areas share the general
    /// ranking title.
    /// </summary>
    public string Ranglistentitel => Bereich switch
    {
        Statistikbereich.Ich => Uebersetzung.Text("Letzte 15 Fahrten"),
        Statistikbereich.Spedition => Uebersetzung.Text("Alle Fahrer"),
        _ => Uebersetzung.Text("Rangliste"),
    };

    /// <summary>Wieviele von allen man gerade sieht, unter einer Suche werden es weniger.</summary>
    public string Ranglistenzaehler => Ranglistenzeilen.Count == _alleZeilen.Count
        ? $"{_alleZeilen.Count:N0}"
        : Uebersetzung.Text("{0:N0} von {1:N0}", Ranglistenzeilen.Count, _alleZeilen.Count);

    /// <summary>
    /// Game index: 0 and 1 are the two games offered by IstEts2 and IstAts; it also picks the
    /// currency sign and game name.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstEts2))]
    [NotifyPropertyChangedFor(nameof(IstAts))]
    [NotifyPropertyChangedFor(nameof(Erklaerung))]
    private int spiel;
    /// <summary>
    /// A new game needs fresh data for every area, so it clears and reloads like the other
    /// selectors.
    /// </summary>
    partial void OnSpielChanged(int value)
    {
        Leere();
        _ = LadeAsync();
    }

    /// <summary>
    /// Radio-button wrapper over Spiel; only a true value changes it.
    /// </summary>
    public bool IstEts2
    {
        get => Spiel == 0;
        set { if (value) Spiel = 0; }
    }

    public bool IstAts
    {
        get => Spiel == 1;
        set { if (value) Spiel = 1; }
    }

    /// <summary>
    /// Numbered person rows from Rangliste.Nummeriere, filled only by Ordne.
    /// </summary>
    public ObservableCollection<Spielerplatz> Leute { get; } = [];
    /// <summary>
    /// Numbered company rows from Rangliste.Nummeriere, filled only by Ordne.
    /// </summary>
    public ObservableCollection<Speditionsplatz> Speditionen { get; } = [];
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeMeinPlatz))]
    private string meinPlatz = "";
    /// <summary>
    /// Raw server rows. At most one of the two arrays is filled at a time, because every Zeige
    /// method empties the other; Ordne relies on that to pick its branch.
    /// </summary>
    private Spielerzeile[] _leuteRoh = [];
    private Speditionszeile[] _speditionenRoh = [];
    public bool ZeigeMeinPlatz => MeinPlatz.Length > 0;

    /// <summary>
    /// Currency sign of the selected game, used in every money text.
    /// </summary>
    private string Zeichen => Statistikwerte.Zeichen(Spiel);

    /// <summary>
    /// Any value other than 1 is named as the first game.
    /// </summary>
    private string Spielname => Spiel == 1 ? "American Truck Simulator" : "Euro Truck Simulator 2";
    /// <summary>
    /// Announces IstLeer so the empty-state message hides while loading.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstLeer))]
    private bool laedt;
    /// <summary>
    /// Built once in the constructor: the seasons so far, with the running one labelled by quarter
    /// and year, then a final entry with a null id for the overall total.
    /// </summary>
    public IReadOnlyList<Saisonwahl> Saisons { get; }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Erklaerung))]
    private Saisonwahl gewaehlteSaison;
    /// <summary>
    /// The season id goes into every request, so a change clears and reloads.
    /// </summary>
    partial void OnGewaehlteSaisonChanged(Saisonwahl value)
    {
        Leere();
        _ = LadeAsync();
    }

    private SessionState _sitzung;

    /// <summary>
    /// A null season id finds no season, which gives the overall text; otherwise the running-time
    /// text is computed against the current UTC time.
    /// </summary>
    private string Saisontext
    {
        get
        {
            Saison? saison = Saisonregeln.AusKennung(GewaehlteSaison.Kennung);
            return saison == null
                ? Uebersetzung.Text("Gesamtwertung seit Start")
                : Saisonregeln.Laufzeittext(saison, DateTime.UtcNow);
        }
    }

    /// <summary>
    /// Fixed at construction from the signed-in user; later changes to the session are not picked
    /// up.
    /// </summary>
    private bool _zweiFirmen;

    /// <summary>Der jeweils zuletzt angefragte Stand, eine alte Antwort kommt nicht mehr an.</summary>
    private int _lauf;
    /// <summary>
    /// Base client; the own area always uses it, the other areas go through Api.
    /// </summary>
    private ApiClient _api;
    private Fahrtdienst _dienst;

    public StatistikViewModel(ApiClient api, SessionState sitzung, Fahrtdienst dienst)
    {
        _api = api;
        _sitzung = sitzung;
        // A missing user or a false flag both mean one company.
        _zweiFirmen = sitzung.User is { KannUmschalten: true };
        _dienst = dienst;
        // Bei jedem neuen Stand laedt die Ansicht neu.
        _dienst.ZaehlerGeaendert += AufAenderung;
        // The season list is computed from the UTC clock at construction and is not refreshed
        // while the page stays open.
        DateTime jetzt = DateTime.UtcNow;
        Saison laufend = Saisonregeln.Aktuell(jetzt);
        Saisons =
        [
            .. Saisonregeln.Bisher(jetzt).Select(saison => saison == laufend
                ? new Saisonwahl(saison.Kennung, Uebersetzung.Text("Laufende Saison {0}/{1}", saison.Quartal, saison.Jahr))
                : new Saisonwahl(saison.Kennung, saison.Name + ", " + saison.Monate)),
            new(null, Uebersetzung.Text("Gesamt seit Start")),
        ];
        // Assigned to the backing field, so OnGewaehlteSaisonChanged does not run and construction
        // starts no load; InitializeAsync does the first one. With no past seasons the overall
        // entry is first.
        gewaehlteSaison = Saisons[0];
        // The buttons have to exist before the first sort change, which is the only other place
        // that builds them.
        ZeigeSortierknoepfe();
    }

    /// <summary>Der Umschalter zwischen Spedition und Busunternehmen, nur ausserhalb der eigenen Statistik.</summary>
    public bool HatFirmenreiter => _zweiFirmen && !IstIch;

    /// <summary>Bei zwei Firmen fragt die Ansicht bei der gerade gewaehlten an.</summary>
    private ApiClient Api => _zweiFirmen ? _api.Fuer(Firma) : _api;

    /// <summary>Die eigene Firma, bei zwei Firmen die gerade gewaehlte.</summary>
    private int MeineFirma => _sitzung.User is { } nutzer
        ? (_zweiFirmen ? (Firma == Firmenart.Bus ? nutzer.BusunternehmenId : nutzer.SpeditionId) : nutzer.CompanyId) ?? 0
        : 0;

    /// <summary>
    /// Radio-button wrapper over Firma; only a true value changes it.
    /// </summary>
    public bool IstSpeditionsreiter
    {
        get => Firma == Firmenart.Spedition;
        set { if (value) Firma = Firmenart.Spedition; }
    }

    public bool IstBusreiter
    {
        get => Firma == Firmenart.Bus;
        set { if (value) Firma = Firmenart.Bus; }
    }

    /// <summary>
    /// Radio-button wrappers over Bereich; each setter ignores false so unchecking never changes
    /// the area.
    /// </summary>
    public bool IstIch
    {
        get => Bereich == Statistikbereich.Ich;
        set { if (value) Bereich = Statistikbereich.Ich; }
    }

    public bool IstSpedition
    {
        get => Bereich == Statistikbereich.Spedition;
        set { if (value) Bereich = Statistikbereich.Spedition; }
    }

    public bool IstSpeditionen
    {
        get => Bereich == Statistikbereich.Speditionen;
        set { if (value) Bereich = Statistikbereich.Speditionen; }
    }

    public bool IstSpieler
    {
        get => Bereich == Statistikbereich.Spieler;
        set { if (value) Bereich = Statistikbereich.Spieler; }
    }

    /// <summary>
    /// Bereich drives most of the page, so every computed property that reads it is announced here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstIch))]
    [NotifyPropertyChangedFor(nameof(IstSpedition))]
    [NotifyPropertyChangedFor(nameof(IstSpeditionen))]
    [NotifyPropertyChangedFor(nameof(IstSpieler))]
    [NotifyPropertyChangedFor(nameof(Ueberschrift))]
    [NotifyPropertyChangedFor(nameof(Erklaerung))]
    [NotifyPropertyChangedFor(nameof(ZeigeLeute))]
    [NotifyPropertyChangedFor(nameof(ZeigeSpeditionen))]
    [NotifyPropertyChangedFor(nameof(ZeigeFahrten))]
    [NotifyPropertyChangedFor(nameof(ZeigeSortierung))]
    [NotifyPropertyChangedFor(nameof(ZeigeSuche))]
    [NotifyPropertyChangedFor(nameof(ZeigeNurMeine))]
    [NotifyPropertyChangedFor(nameof(Wochentitel))]
    [NotifyPropertyChangedFor(nameof(Ranglistentitel))]
    [NotifyPropertyChangedFor(nameof(HatFirmenreiter))]
    private Statistikbereich bereich;
    /// <summary>
    /// Leere reads the new area to pick its header label before the load starts.
    /// </summary>
    partial void OnBereichChanged(Statistikbereich value)
    {
        Leere();
        _ = LadeAsync();
    }

    public string Ueberschrift => Bereich switch
    {
        Statistikbereich.Ich => Uebersetzung.Text("Meine Statistik"),
        Statistikbereich.Spedition => Uebersetzung.Text("Spedition"),
        Statistikbereich.Speditionen => Uebersetzung.Text("Alle Speditionen"),
        _ => Uebersetzung.Text("Alle Spieler"),
    };

    /// <summary>
    /// Combines the area with game and season; Spiel and GewaehlteSaison announce this property
    /// too.
    /// </summary>
    public string Erklaerung => Bereich switch
    {
        Statistikbereich.Ich => Uebersetzung.Text("Deine abgeschlossenen Fahrten und die letzten fünfzehn Touren in {0}. {1}.", Spielname, Saisontext),
        Statistikbereich.Spedition => Uebersetzung.Text("Die Fahrerinnen und Fahrer deiner Spedition in {0}. {1}.", Spielname, Saisontext),
        Statistikbereich.Speditionen => Uebersetzung.Text("Alle Speditionen mit gefahrenen Kilometern und Erlös in {0}. {1}.", Spielname, Saisontext),
        _ => Uebersetzung.Text("Alle Spieler mit gefahrenen Kilometern und Erlös in {0}. {1}.", Spielname, Saisontext),
    };

    /// <summary>
    /// Person lists serve both the company area and the all-players area; company rows appear only
    /// in their own area.
    /// </summary>
    public bool ZeigeLeute => Bereich == Statistikbereich.Spedition || Bereich == Statistikbereich.Spieler;
    public bool ZeigeSpeditionen => Bereich == Statistikbereich.Speditionen;
    public bool ZeigeFahrten => Bereich == Statistikbereich.Ich;
    public bool ZeigeSortierung => ZeigeLeute || ZeigeSpeditionen;

    /// <summary>
    /// Holds the display name of the sort, not the enum; the Nach flags compare against these exact
    /// strings.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NachKm))]
    [NotifyPropertyChangedFor(nameof(NachGeld))]
    [NotifyPropertyChangedFor(nameof(NachFahrten))]
    [NotifyPropertyChangedFor(nameof(NachSchaden))]
    [NotifyPropertyChangedFor(nameof(NachName))]
    private string sortierung = "Kilometer";
    /// <summary>
    /// Rebuilds the buttons so the marking moves, then re-sorts the stored rows without reloading.
    /// </summary>
    partial void OnSortierungChanged(string value)
    {
        ZeigeSortierknoepfe();
        Ordne();
    }
    public bool NachKm => Sortierung == "Kilometer";
    public bool NachGeld => Sortierung == "Verdienst";
    public bool NachFahrten => Sortierung == "Fahrten";
    public bool NachSchaden => Sortierung == "Wenigster Schaden";
    public bool NachName => Sortierung == "Name";

    [RelayCommand]
    private void SortiereNach(string name)
    {
        // Normalises any name through Bestenliste.AusName to one of the five stored strings; an
        // unrecognised name ends up as "Kilometer".
        Sortierung = Bestenliste.AusName(name) switch
        {
            Sortierart.Erloes => "Verdienst",
            Sortierart.Fahrten => "Fahrten",
            Sortierart.Schaden => "Wenigster Schaden",
            Sortierart.Name => "Name",
            _ => "Kilometer",
        };
    }

    /// <summary>
    /// Person rows take precedence when present; otherwise company rows are sorted. With neither,
    /// only the place text is cleared. Each branch ends with BaueListe so ranking and podium follow
    /// the new order.
    /// </summary>
    private void Ordne()
    {
        Sortierart art = Bestenliste.AusName(Sortierung);
        if (_leuteRoh.Length > 0)
        {
            // The user id is passed so Nummeriere can mark the own row; MeinPlatz reads that mark
            // back.
            IReadOnlyList<Spielerplatz> sortiert = Rangliste.Nummeriere(_leuteRoh, art, _sitzung.User?.Id ?? 0, Zeichen);
            Leute.Clear();
            foreach (Spielerplatz platz in sortiert)
            {
                Leute.Add(platz);
            }
            MeinPlatz = Meins(sortiert.Select(p => (p.Platz, p.IchSelbst)), sortiert.Count, art);
            BaueListe();
        }
        else if (_speditionenRoh.Length > 0)
        {
            IReadOnlyList<Speditionsplatz> sortiert = Rangliste.Nummeriere(_speditionenRoh, art, MeineFirma, Zeichen);
            Speditionen.Clear();
            foreach (Speditionsplatz platz in sortiert)
            {
                Speditionen.Add(platz);
            }
            MeinPlatz = Meins(sortiert.Select(p => (p.Platz, p.IchSelbst)), sortiert.Count, art);
            BaueListe();
        }
        else
        {
            MeinPlatz = "";
            BaueListe();
        }
    }

    /// <summary>
    /// FirstOrDefault yields (0, false) when no row is marked, so an unranked user gets an empty
    /// text.
    /// </summary>
    private static string Meins(IEnumerable<(int, bool)> plaetze, int gesamt, Sortierart art)
    {
        (int Platz, bool IchSelbst) = plaetze.FirstOrDefault(p => p.Item2);
        return IchSelbst ? Bestenliste.Meinplatz(Platz, gesamt, art) : "";
    }

    /// <summary>
    /// Message of the last ApiException from the newest load; cleared at the start of every load.
    /// </summary>
    [ObservableProperty] private string fehler = "";

    /// <summary>Der Name der Spedition, zu der das Blatt gehoert.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Blattkuerzel))]
    private string blattname = "";

    /// <summary>Die Initialen des Blattes, "Hanseatische Fernfahrt" wird zu "HF".</summary>
    public string Blattkuerzel => Statistikcockpit.Kuerzel(Blattname);

    /// <summary>Der Name der Spedition des Blattes, unter einem Umschalter die gerade gewaehlte.</summary>
    private string Firmenname => _sitzung.User is { } nutzer
        ? (_zweiFirmen ? (Firma == Firmenart.Bus ? nutzer.BusunternehmenName : nutzer.SpeditionName) : nutzer.CompanyName) ?? ""
        : "";

    /// <summary>
    /// Appearance of the company sheet, set only in the company area and reset in every other case.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatBlattaussehen))]
    [NotifyPropertyChangedFor(nameof(BlattRahmen))]
    private Speditionsaussehen? blattaussehen;

    /// <summary>
    /// Shows the appearance only when a level above 0 was sent.
    /// </summary>
    public bool HatBlattaussehen => Blattaussehen is { Level: > 0 };

    /// <summary>
    /// Falls back to "keiner" when no frame, or an empty frame name, was sent.
    /// </summary>
    public string BlattRahmen => Blattaussehen?.Rahmen is { Length: > 0 } rahmen ? rahmen : "keiner";

    /// <summary>Leert alle Daten, damit beim Erscheinen keine alten Werte kurz aufblitzen.</summary>
    private void Leere()
    {
        // The order matters only at the end: with the raw arrays empty, ZeigeWochensaeulen and
        // BaueListe clear bars, podium, card and ranking.
        Leute.Clear();
        Speditionen.Clear();
        LetzteFahrten.Clear();
        _leuteRoh = [];
        _speditionenRoh = [];
        MeinPlatz = "";
        // The header label follows the area that is about to load, so it is already correct while
        // the figures still show "-".
        WertKopf = Bereich switch
        {
            Statistikbereich.Ich => Uebersetzung.Text("Spedition"),
            Statistikbereich.Spedition => Uebersetzung.Text("Fahrer"),
            Statistikbereich.Speditionen => Uebersetzung.Text("Speditionen"),
            _ => Uebersetzung.Text("Spieler"),
        };
        WertKopfzahl = WertFahrten = WertKm = WertErloes = WertSchaden = Leerwert;
        _wochen = [];
        _vorsaison = null;
        Blattaussehen = null;
        Kacheln.Clear();
        Speditionsplatztext = "";
        ZeigePlaetze = false;
        // Resetting search and switch each run Filtere over the old full list before BaueListe
        // empties it.
        Suche = "";
        NurMeineSpedition = false;
        Hervorgehoben = null;
        ZeigeWochensaeulen();
        BaueListe();
    }

    [RelayCommand]
    private async Task LadeAsync()
    {
        // Each call takes a new run number. After every await the results, errors and the loading
        // flag are only applied while this is still the newest run, so a slower older answer
        // cannot overwrite newer data.
        int lauf = ++_lauf;
        // Area, game and season are captured before awaiting, so the request matches the selection
        // at the time of the call.
        Statistikbereich bereich = Bereich;
        int spiel = Spiel;
        string? saison = GewaehlteSaison.Kennung;
        Laedt = true;
        Fehler = "";
        try
        {
            switch (bereich)
            {
                case Statistikbereich.Ich:
                    // The own area needs a user id; without a signed-in user the page is cleared
                    // and the finally block still resets the loading flag.
                    if (_sitzung.User is not { } nutzer)
                    {
                        Leere();
                        return;
                    }
                    Spielerblatt blatt = await _api.StatistikSpielerblattAsync(nutzer.Id, spiel, saison);
                    if (lauf == _lauf)
                    {
                        ZeigeIch(blatt);
                    }
                    break;

                case Statistikbereich.Speditionen:
                    // The other areas use Api, so with two companies the request goes to the
                    // selected one.
                    Speditionszeile[] alle = await Api.StatistikSpeditionenAsync(spiel, saison);
                    if (lauf == _lauf)
                    {
                        ZeigeFirmen(alle);
                    }
                    break;

                case Statistikbereich.Spedition:
                    Speditionsstatistik spedition = await Api.StatistikSpeditionsblattAsync(spiel, saison);
                    if (lauf == _lauf)
                    {
                        ZeigeSpedition(spedition);
                    }
                    break;

                default:
                    Spielerzeile[] leute = await Api.StatistikSpielerAsync(spiel, saison);
                    if (lauf == _lauf)
                    {
                        ZeigePersonen(leute, bereich);
                    }
                    break;
            }
        }
        catch (ApiException fehler)
        {
            if (lauf == _lauf)
            {
                Fehler = fehler.Message;
            }
        }
        finally
        {
            if (lauf == _lauf)
            {
                Laedt = false;
                // IstLeer also depends on collection counts, which raise no property change, so it
                // is announced explicitly after the load settles.
                OnPropertyChanged(nameof(IstLeer));
            }
        }
    }
    /// <summary>Die Flotte der eigenen Spedition mit ihren Fahrerinnen und Fahrern.</summary>
    private void ZeigeSpedition(Speditionsstatistik blatt)
    {
        // The previous season and weeks are stored before ZeigePersonen, because it builds the
        // tiles that compare against _vorsaison.
        Blattaussehen = blatt.Aussehen;
        Blattname = Firmenname;
        _vorsaison = blatt.Vorsaison;
        _wochen = blatt.Wochen;
        // A place of 0 or less yields no text.
        Speditionsplatztext = blatt.Platz > 0
            ? Uebersetzung.Text("Platz {0} von {1} Speditionen", blatt.Platz, blatt.Speditionen) : "";
        // Passing the company area keeps Blattaussehen, which ZeigePersonen clears for every other
        // area.
        ZeigePersonen(blatt.Fahrer, Statistikbereich.Spedition);
        ZeigeWochensaeulen();
    }
    /// <summary>Das eigene Blatt, Kennzahlen mit der Saison davor und letzte Fahrten.</summary>
    private void ZeigeIch(Spielerblatt blatt)
    {
        // Empties the raw arrays, so the later BaueListe leaves the ranking and podium empty in
        // this area.
        Leute.Clear();
        Speditionen.Clear();
        LetzteFahrten.Clear();
        _leuteRoh = [];
        _speditionenRoh = [];
        MeinPlatz = "";
        Blattaussehen = null;
        Spielerzeile? ich = blatt.Kopf;
        foreach (Fahrtzeile fahrt in blatt.Letzte)
        {
            LetzteFahrten.Add(fahrt);
        }
        WertKopf = Uebersetzung.Text("Spedition");
        // A missing header row gives "-" for the company text and 0 for each figure.
        WertKopfzahl = ich?.SpeditionText ?? Leerwert;
        WertFahrten = $"{ich?.Fahrten ?? 0:N0}";
        WertKm = $"{ich?.Km ?? 0:N0}";
        WertErloes = $"{ich?.Erloes ?? 0:N0} {Zeichen}";
        WertSchaden = $"{ich?.Schaden ?? 0:N1} %";
        Spielerextra? extra = blatt.Extra;
        _vorsaison = extra?.Vorsaison;
        _wochen = extra?.Wochen ?? [];
        // The place panel needs both the extra block and a header row. A place of 0 shows "-", and
        // the "of" texts stay empty without the extra block.
        ZeigePlaetze = extra != null && ich != null;
        PlatzSpeditionText = extra is { PlatzSpedition: > 0 } ? $"{extra.PlatzSpedition}." : Leerwert;
        PlatzSpeditionVon = extra != null ? Uebersetzung.Text("von {0}", extra.FahrerSpedition) : "";
        PlatzAlleText = extra is { PlatzAlle: > 0 } ? $"{extra.PlatzAlle}." : Leerwert;
        PlatzAlleVon = extra != null ? Uebersetzung.Text("von {0:N0}", extra.SpielerAlle) : "";
        PlatzSpeditionName = ich?.SpeditionText ?? "";
        // Tiles, bars and list are built last, after _vorsaison, _wochen and the raw arrays are
        // set.
        BaueKacheln(ich);
        ZeigeWochensaeulen();
        BaueListe();
    }

    /// <summary>Spieler- oder Fahrerstatistik, Sortierung und Platz je nach Antwort.</summary>
    private void ZeigePersonen(Spielerzeile[] zeilen, Statistikbereich bereich)
    {
        Leute.Clear();
        Speditionen.Clear();
        LetzteFahrten.Clear();
        _leuteRoh = zeilen;
        // Emptying the company rows makes Ordne take the person branch.
        _speditionenRoh = [];
        if (bereich != Statistikbereich.Spedition)
        {
            Blattaussehen = null;
        }
        // Sorting runs before the header figures are set; none of them depend on it.
        Ordne();
        WertKopf = bereich == Statistikbereich.Spedition ? Uebersetzung.Text("Fahrer") : Uebersetzung.Text("Spieler");
        WertKopfzahl = $"{zeilen.Length:N0}";
        WertFahrten = $"{Statistikwerte.Fahrten(zeilen):N0}";
        WertKm = $"{Statistikwerte.Km(zeilen):N0}";
        WertErloes = $"{Statistikwerte.Erloes(zeilen):N0} {Zeichen}";
        WertSchaden = $"{Statistikwerte.Schaden(zeilen):N1} %";
        // Passing null is enough here, because neither of these two areas reads the header row
        // when building tiles.
        BaueKacheln(null);
    }

    /// <summary>Die Speditionsrangliste mit ihren Kopfzahlen.</summary>
    private void ZeigeFirmen(Speditionszeile[] zeilen)
    {
        Leute.Clear();
        Speditionen.Clear();
        LetzteFahrten.Clear();
        // Emptying the person rows makes Ordne take the company branch.
        _leuteRoh = [];
        _speditionenRoh = zeilen;
        Blattaussehen = null;
        Ordne();
        WertKopf = Uebersetzung.Text("Speditionen");
        WertKopfzahl = $"{zeilen.Length:N0}";
        // The header sums include companies without trips, unlike the tiles of this area.
        WertFahrten = $"{zeilen.Sum(z => z.Fahrten):N0}";
        WertKm = $"{zeilen.Sum(z => z.Km):N0}";
        WertErloes = $"{zeilen.Sum(z => z.Erloes):N0} {Zeichen}";
        List<Speditionszeile> fahrenden = [.. zeilen.Where(z => z.Fahrten > 0)];
        long fahrten = fahrenden.Sum(z => z.Fahrten);
        // The damage figure is weighted by trips the same way as in the company tiles, with "0,0
        // %" when nobody drove.
        WertSchaden = fahrten > 0 ? $"{fahrenden.Sum(z => z.Schaden * z.Fahrten) / fahrten:N1} %" : "0,0 %";
        BaueKacheln(null);
    }

    /// <summary>
    /// The first load; construction only prepares the season list and the buttons.
    /// </summary>
    public async Task InitializeAsync() => await LadeAsync();

    /// <summary>
    /// Empty means not loading and no rows in any of the three lists; ranking rows built only for
    /// the podium do not count.
    /// </summary>
    public bool IstLeer => !Laedt && Leute.Count == 0 && Speditionen.Count == 0 && LetzteFahrten.Count == 0;

    /// <summary>Der Kontext der Oberflaeche beim Anlegen, dort darf die Oberflaeche
    /// angefasst werden.</summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;
    public ObservableCollection<Fahrtzeile> LetzteFahrten { get; } = [];

    /// <summary>
    /// Removes the subscription made in the constructor, so a left page stops reloading on counter
    /// changes.
    /// </summary>
    public void Verlasse() => _dienst.ZaehlerGeaendert -= AufAenderung;

    /// <summary>
    /// Posts the step asynchronously to the captured context; without one it runs at once on the
    /// calling thread.
    /// </summary>
    private void AufOberflaeche(Action schritt)
    {
        if (_oberflaeche == null)
        {
            schritt();
            return;
        }
        _oberflaeche.Post(_ => schritt(), null);
    }

    /// <summary>
    /// Every counter change starts a fresh load on the captured context; the run counter drops any
    /// earlier load still pending.
    /// </summary>
    private void AufAenderung() => AufOberflaeche(() => _ = LadeAsync());
}
