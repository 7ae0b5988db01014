/*
 * Wraps one Niederlassungszeile as an observable card for a single branch, computing almost every
 * shown value on read from the current row, the game flag and permission flags fixed at creation.
 * Because nothing is cached, swapping the row through Uebernimm only has to raise change
 * notifications so bindings read the values again. The yard arrays put one Freierplatz placeholder
 * after the existing vehicles for each free slot. Beyond the row, the only state is the Guthaben
 * value, the company selection, the loading flag and the open dissolve prompt.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Eine Niederlassung in der Ansicht.
/// </summary>
public sealed partial class Niederlassungskarte : ObservableObject
{
    /// <summary>
    /// Without the optional argument the card counts as a Spedition; DarfEntfernen and
    /// DarfFuhrparkSehen are fixed here, while the other Darf flags can only be set through object
    /// initializers.
    /// </summary>
    public Niederlassungskarte(Niederlassungszeile zeile, bool darfEntfernen,
        bool darfFuhrparkSehen, bool busunternehmen = false)
    {
        Busunternehmen = busunternehmen;
        Zeile = zeile;
        DarfEntfernen = darfEntfernen;
        DarfFuhrparkSehen = darfFuhrparkSehen;
    }

    public Niederlassungszeile Zeile { get; private set; }
    public bool Busunternehmen { get; }
    public Firmenart Art => Busunternehmen ? Firmenart.Busunternehmen : Firmenart.Spedition;
    public bool ZeigeFirmenschild { get; init; }

    public string Firmenschild => Busunternehmen
        ? Uebersetzung.Text("Bus")
        : Uebersetzung.Text("Spedition");

    /// <summary>
    /// Any property that reads Zeile has to be named in this list, otherwise bindings keep showing
    /// its old value after the row is replaced.
    /// </summary>
    public void Uebernimm(Niederlassungszeile frisch)
    {
        Zeile = frisch;
        // The new row may no longer be empty, so an open dissolve confirmation is closed; the
        // generated setter raises its own notification.
        FragtAufloesen = false;
        // Alle Werte kommen aus der Zeile, also alle Felder neu ziehen.
        foreach (var feld in new[]
        {
            nameof(Zeile), nameof(Stadt), nameof(Ort), nameof(Land),
            nameof(SpielKurz), nameof(Firma), nameof(HatFirma),
            nameof(FirmaFehlt), nameof(Firmenhinweis), nameof(Firmenzeile),
            nameof(GekauftText), nameof(Leer), nameof(Aufloesetext),
            nameof(DarfAufloesen),
            nameof(IstAts), nameof(Kuerzel), nameof(Schildmuster),
            nameof(PlaetzeVoll), nameof(LkwPlatztext), nameof(AnhaengerPlatztext),
            nameof(LkwPlatzzeile), nameof(AnhaengerPlatzzeile),
            nameof(WerkstattPlatzzeile), nameof(LkwHof), nameof(AnhaengerHof),
            nameof(WerkstattHof), nameof(Stellplatzhinweis), nameof(ZeigeStellplatzhinweis),
            nameof(Lagertext), nameof(Lager), nameof(LagerLeer),
            nameof(Kartentext), nameof(Teilezahl), nameof(Teiletext),
            nameof(LkwAusbaubar), nameof(AnhaengerAusbaubar), nameof(WerkstattAusbaubar),
            nameof(Werkstattplatztext), nameof(LagerAusbaubar),
            nameof(LkwAusbautext), nameof(AnhaengerAusbautext),
            nameof(Werkstattausbautext), nameof(Lagerausbautext),
            nameof(HatTankstelle), nameof(Tanktext), nameof(TankstelleAusbaubar),
            nameof(Tankstellenausbautext),
            nameof(Dieselbestelltext), nameof(KannDieselBestellen), nameof(Dieselkurz),
            nameof(Tankanteil), nameof(Tankprozent),
            nameof(KeinAusbau),
            nameof(LkwAusbaustand), nameof(AnhaengerAusbaustand),
            nameof(WerkstattAusbaustand), nameof(LagerAusbaustand),
            nameof(TankAusbaustand),
        })
            OnPropertyChanged(feld);
    }

    public bool DarfEntfernen { get; }
    public bool DarfAusbauen { get; init; }
    public bool DarfKaufen { get; init; }
    public bool DarfFuhrparkSehen { get; }
    public bool DarfLkwKaufen { get; init; }
    public bool DarfAnhaengerKaufen { get; init; }
    public bool DarfReparieren { get; init; }

    public int Id => Zeile.Id;
    public string Stadt => Zeile.Stadt;
    public string Ort => Zeile.Ort;
    /// <summary>
    /// A null country becomes an empty string, so Firmenzeile shows e.g. "Firma · " rather than
    /// failing.
    /// </summary>
    public string Land => Zeile.Land ?? "";
    public string SpielKurz => Zeile.SpielKurz;
    /// <summary>
    /// True only when Spiel is exactly 1; this flag chooses "$" over "€" and is passed to Kuerzel
    /// and to the diesel price.
    /// </summary>
    public bool IstAts => Zeile.Spiel == 1;
    public string Kuerzel => Laenderkennung.Kuerzel(Zeile.Land, IstAts);
    /// <summary>Beispielschild des Landes.</summary>
    public string Schildmuster => Kennzeichenmuster.Beispiel(Kuerzel);
    public string Firma => Zeile.Firma ?? "";
    /// <summary>
    /// Both a null and an empty company name count as missing.
    /// </summary>
    public bool HatFirma => Zeile.Firma is { Length: > 0 };
    public bool FirmaFehlt => !HatFirma;
    public string Firmenzeile => HatFirma ? $"{Firma} · {Land}" :
        Uebersetzung.Text("Firma fehlt · {0}", Land);
    public bool DarfFirmaNachtragen { get; init; }
    /// <summary>Erst speichern, wenn auch eine Firma gewählt ist.</summary>
    public bool KannFirmaSpeichern => DarfFirmaNachtragen
        && GewaehlteFirma != null && !FirmaLaedt;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannFirmaSpeichern))]
    private Kauffirma? _gewaehlteFirma;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannFirmaSpeichern))]
    private bool _firmaLaedt;

    public ObservableCollection<Kauffirma> Firmenwahl { get; } = new();

    public string Firmenhinweis => Uebersetzung.Text(
        "Für {0} ist noch keine Firma eingetragen. Ohne Firma nimmt die App hier keine Fahrten auf.",
        Stadtanzeige.Name(Stadt));
    public string GekauftText => Zeile.GekauftText;
    public bool Leer => Zeile.Leer;

    /// <summary>
    /// Dissolving needs both the permission and an empty row.
    /// </summary>
    public bool DarfAufloesen => DarfEntfernen && Zeile.Leer;
    public string Aufloesetext => Zeile.Leer
        ? Uebersetzung.Text("Die Niederlassung ist leer und lässt sich auflösen.")
        : Uebersetzung.Text("Zum Auflösen erst alle {0} Fahrzeuge verkaufen oder verschieben.",
            Zeile.AlleFahrzeuge.Length);

    /// <summary>60 Prozent sind fest.</summary>
    public string Aufloesefrage => Uebersetzung.Text(
        "Niederlassung {0} auflösen? Ihr bekommt {1:P0} vom Kaufpreis zurück, Ausbauten zählen nicht.",
        Stadtanzeige.Name(Stadt), 0.60m);
    [ObservableProperty]
    private bool _fragtAufloesen;
    /// <summary>
    /// Only trucks are compared, so equal counts such as 5 of 5 already count as full.
    /// </summary>
    public bool PlaetzeVoll => Zeile.Lkw >= Zeile.Lkwplaetze;
    public string LkwPlatztext => $"{Zeile.Lkw} / {Zeile.Lkwplaetze}";
    public string AnhaengerPlatztext => $"{Zeile.Anhaenger} / {Zeile.Anhaengerplaetze}";
    public string Werkstattplatztext => Zeile.Werkstattplatztext;
    public string LkwPlatzzeile => Uebersetzung.Text("{0} von {1} Plätzen", Zeile.Lkw, Zeile.Lkwplaetze);
    public string AnhaengerPlatzzeile => Uebersetzung.Text("{0} von {1} Plätzen", Zeile.Anhaenger, Zeile.Anhaengerplaetze);
    public string WerkstattPlatzzeile => Uebersetzung.Text("{0} von {1} Plätzen", Zeile.WerkstattBelegt, Zeile.Werkstattplaetze);
    /// <summary>
    /// Each read builds a new array: first the fleet, then one placeholder per free slot. With 3
    /// trucks on 5 places that gives 3 + 2 entries; Math.Max keeps 7 trucks on 5 places at 7
    /// entries and no placeholder.
    /// </summary>
    public object[] LkwHof => [.. Zeile.Fuhrpark, .. Enumerable.Range(0, Math.Max(0, Zeile.Lkwplaetze - Zeile.Lkw))
        .Select(_ => new Freierplatz(this, false, false, DarfLkwKaufen))];
    /// <summary>
    /// The flag pairs (false, false), (true, false) and (false, true) set the three yards apart,
    /// and the last argument passes the matching buy or repair permission.
    /// </summary>
    public object[] AnhaengerHof => [.. Zeile.Anhaengerpark, .. Enumerable.Range(0, Math.Max(0, Zeile.Anhaengerplaetze - Zeile.Anhaenger))
        .Select(_ => new Freierplatz(this, true, false, DarfAnhaengerKaufen))];
    public object[] WerkstattHof => [.. Zeile.Werkstatt, .. Enumerable.Range(0, Math.Max(0, Zeile.Werkstattplaetze - Zeile.WerkstattBelegt))
        .Select(_ => new Freierplatz(this, false, true, DarfReparieren))];
    public string Stellplatzhinweis => Zeile.Stellplatzhinweis;
    public bool ZeigeStellplatzhinweis => Stellplatzhinweis.Length > 0;
    public string Lagertext => Zeile.Lagertext;
    public IReadOnlyList<Lagerkarte> Lager => Zeile.Lager;
    public bool LagerLeer => Zeile.LagerLeer;
    public string Kartentext => Zeile.Kartentext;
    public int Teilezahl => Zeile.Teilezahl;
    /// <summary>
    /// Only exactly 1 takes the singular; 0 gives "0 Teile".
    /// </summary>
    public string Teiletext => Teilezahl == 1
        ? Uebersetzung.Text("1 Teil") : Uebersetzung.Text("{0} Teile", Teilezahl);

    /// <summary>
    /// Each read creates a new request holding only the branch Id and the kind of expansion.
    /// </summary>
    public Ausbauwunsch LkwAusbau => new(Zeile.Id, Ausbauart.Lkw);
    public Ausbauwunsch AnhaengerAusbau => new(Zeile.Id, Ausbauart.Anhaenger);
    public Ausbauwunsch WerkstattAusbau => new(Zeile.Id, Ausbauart.Werkstatt);
    public Ausbauwunsch Lagerausbau => new(Zeile.Id, Ausbauart.Lager);
    public Ausbauwunsch Tankstellenausbau => new(Zeile.Id, Ausbauart.Tankstelle);
    public bool LkwAusbaubar => DarfAusbauen && Zeile.LkwAusbaubar;
    /// <summary>
    /// Bus companies never show trailers, so this is false for them whatever the row says.
    /// </summary>
    public bool AnhaengerAusbaubar => DarfAusbauen && Zeile.AnhaengerAusbaubar && ZeigeAnhaenger;
    public bool ZeigeAnhaenger => !Busunternehmen;

    public string Fahrzeugetikett => Busunternehmen
        ? Uebersetzung.Text("BUSSE")
        : Uebersetzung.Text("LKW");
    public string Fahrzeughof => Busunternehmen
        ? Uebersetzung.Text("Bus-Hof")
        : Uebersetzung.Text("LKW-Hof");
    public string Fahrzeugstellplatz => Busunternehmen
        ? Uebersetzung.Text("Bus-Stellplatz")
        : Uebersetzung.Text("LKW-Stellplatz");
    public bool WerkstattAusbaubar => DarfAusbauen && Zeile.WerkstattAusbaubar;
    public bool LagerAusbaubar => DarfAusbauen && Zeile.LagerAusbaubar;
    public bool TankstelleAusbaubar => DarfAusbauen && Zeile.TankstelleAusbaubar;
    /// <summary>
    /// Every part contains DarfAusbauen, so without that permission this is always true.
    /// </summary>
    public bool KeinAusbau => !LkwAusbaubar && !AnhaengerAusbaubar && !WerkstattAusbaubar && !LagerAusbaubar && !TankstelleAusbaubar;

    public string LkwAusbautext => Ausbautext(Ausbauart.Lkw, Zeile.Lkwplaetze);
    public string AnhaengerAusbautext => Ausbautext(Ausbauart.Anhaenger, Zeile.Anhaengerplaetze);
    public string Werkstattausbautext => Ausbautext(Ausbauart.Werkstatt, Zeile.Werkstattplaetze);
    public string Lagerausbautext => Ausbautext(Ausbauart.Lager, Zeile.Lagerstufen);
    /// <summary>
    /// A tank counts as stage 1 and no tank as stage 0 when the price is looked up.
    /// </summary>
    public string Tankstellenausbautext => Ausbautext(Ausbauart.Tankstelle, Zeile.HatTankstelle ? 1 : 0);

    public bool HatTankstelle => Zeile.HatTankstelle;
    public string Tanktext => Zeile.Tanktext;
    /// <summary>
    /// Ordering needs the permission, an existing tank, and a tank that is not full.
    /// </summary>
    public bool KannDieselBestellen => DarfAusbauen && Zeile.HatTankstelle && !Zeile.TankVoll;
    public string Dieselkurz => HatTankstelle
        ? Uebersetzung.Text("{0:N0} l", Zeile.TankLiter)
        : Uebersetzung.Text("kein Tank");
    /// <summary>
    /// A tank size of zero or less gives 0, which avoids dividing by zero; the clamp keeps e.g.
    /// 1200 l in a 1000 l tank at 1.0, shown as "100 %".
    /// </summary>
    public double Tankanteil => Zeile.TankGroesseLiter > 0
        ? Math.Clamp((double)Zeile.TankLiter / Zeile.TankGroesseLiter, 0, 1) : 0;
    public string Tankprozent => $"{Tankanteil * 100:N0} %";
    /// <summary>
    /// The price is worked out again on every read, with the current UTC date passed to
    /// Tankstellenregeln.
    /// </summary>
    public string Dieselbestelltext => Uebersetzung.Text(
        "{0:N0} l bestellen · {1:N0} {2}",
        Zeile.BestellbareLiter,
        Tankstellenregeln.Bestellpreis(Zeile.BestellbareLiter, IstAts,
            System.DateOnly.FromDateTime(DateTime.UtcNow)),
        IstAts ? "$" : "€");

    public string LkwAusbaustand => Ausbaustand(Ausbauart.Lkw, Zeile.Lkwplaetze);
    public string AnhaengerAusbaustand => Ausbaustand(Ausbauart.Anhaenger, Zeile.Anhaengerplaetze);
    public string WerkstattAusbaustand => Ausbaustand(Ausbauart.Werkstatt, Zeile.Werkstattplaetze);
    public string LagerAusbaustand => Ausbaustand(Ausbauart.Lager, Zeile.Lagerstufen);
    public string TankAusbaustand => HatTankstelle
        ? Uebersetzung.Text("gebaut")
        : Uebersetzung.Text("fehlt noch");

    /// <summary>
    /// Only the count appears in the text, e.g. 3 gives "3 vorhanden".
    /// </summary>
    private static string Ausbaustand(Ausbauart art, int vorhanden) => Uebersetzung.Text("{0} vorhanden", vorhanden);

    private decimal _guthaben;
    public decimal Guthaben
    {
        get => _guthaben;
        set
        {
            // An unchanged value returns early, so no notifications are raised.
            if (_guthaben == value) return; _guthaben = value;
            foreach (var feld in new[] { nameof(LkwAusbautext), nameof(AnhaengerAusbautext),
                nameof(Werkstattausbautext), nameof(Lagerausbautext), nameof(Tankstellenausbautext) })
                OnPropertyChanged(feld);
        }
    }

    /// <summary>
    /// The price depends on how much already exists, so each stage can cost a different amount; it
    /// is shown with no decimals and the game's currency sign.
    /// </summary>
    private string Ausbautext(Ausbauart art, int vorhanden)
    {
        var preis = Ausbauregeln.Preis(art, vorhanden);
        return Uebersetzung.Text("Bauen {0:N0} {1}", preis, IstAts ? "$" : "€");
    }
}
