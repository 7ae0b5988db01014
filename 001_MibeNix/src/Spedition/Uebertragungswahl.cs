#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace MibeNix.Spedition;

/// <summary>Liest den abgebuchten Betrag zu einem Geldposten ein.</summary>
public static class Uebertragungsbetrag
{
    /// <summary>Liest eine Zahl wie 15.000,50 in Cent. Leer ist 0, Unlesbares ist null.</summary>
    public static long? LiesCents(string? text)
    {
        // Spaces and the euro and dollar signs are dropped first, so "€ 1 500,00" reads the same
        // as "1500,00". Empty or blank input counts as 0 cents, not as an error.
        var gesaeubert = (text ?? "").Trim().Replace(" ", "").Replace("€", "").Replace("$", "");
        if (gesaeubert.Length == 0) return 0;

        // Das letzte . oder , mit 1 bis 2 Ziffern danach ist die Trennung der Nachkommastellen,
        // alle anderen Punkte und Kommas sind Tausendertrennung.
        var trenn = gesaeubert.LastIndexOfAny(new[] { ',', '.' });
        // Without a decimal part the whole text is the integer part. "1.500" has three digits
        // after the dot, so it reads as 150000 cents.
        var ganz = gesaeubert;
        var zehntel = "";
        if (trenn >= 0)
        {
            var rest = gesaeubert.Length - trenn - 1;
            // One or two digits after the last separator make it the decimal separator.
            // "15.000,50" gives integer "15.000" and decimals "50".
            if (rest >= 1 && rest <= 2)
            {
                ganz = gesaeubert[..trenn];
                zehntel = gesaeubert[(trenn + 1)..];
            }
        }
        // All remaining dots and commas are thousands separators and are removed.
        ganz = ganz.Replace(".", "").Replace(",", "");
        // Input like ",50" leaves no integer digits, so it becomes 0 and then 50 cents.
        if (ganz.Length == 0) ganz = "0";

        // The 12-digit limit keeps the value times 100 well inside long. Signs and other
        // characters fail the digit check and give null, so negative amounts never parse.
        if (ganz.Length > 12 || !ganz.All(char.IsAsciiDigit) || !zehntel.All(char.IsAsciiDigit))
            return null;

        // For "15.000,50" this is 15000 × 100 + 50 = 1500050.
        var cents = long.Parse(ganz, CultureInfo.InvariantCulture) * 100;
        if (zehntel.Length > 0)
            cents += long.Parse(zehntel.PadRight(2, '0'), CultureInfo.InvariantCulture);
        return cents;
    }
}

/// <summary>Eine Wahlmöglichkeit mit Haken.</summary>
public sealed partial class Uebertragungswahl : ObservableObject
{
    /// <summary>
    /// Cents and both error properties depend on Gewaehlt, so the view has to be told when the tick
    /// changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeBetragsfeld)), NotifyPropertyChangedFor(nameof(Cents))]
    [NotifyPropertyChangedFor(nameof(BetragFehler)), NotifyPropertyChangedFor(nameof(ZeigeBetragFehler))]
    private bool _gewaehlt;

    public Uebertragungswahl(int id, string titel, string zusatz = "", string? gesperrt = null, bool gewaehlt = true, string schluessel = "", bool pflicht = false)
    {
        Id = id;
        Titel = titel;
        Zusatz = zusatz;
        Gesperrt = gesperrt ?? "";
        Schluessel = schluessel;
        Pflicht = pflicht;
        // A required item starts ticked even if the caller passed false. A blocked item never
        // starts ticked, even if it is required.
        _gewaehlt = (gewaehlt || pflicht) && Gesperrt.Length == 0;
    }

    /// <summary>
    /// An account choice starts ticked, which means the full balance goes over. Unticking it
    /// switches to a typed partial amount.
    /// </summary>
    private Uebertragungswahl(string spiel, long saldoCents)
    {
        Id = 0;
        Titel = Uebersetzung.Text("Konto {0}", spiel);
        Zusatz = Uebersetzung.Text("Guthaben {0}. Mit Haken geht alles mit, ohne Haken nur der Teilbetrag.", Uebertragungsregeln.Betrag(saldoCents, spiel));
        Gesperrt = "";
        Schluessel = "";
        Spiel = spiel;
        SaldoCents = saldoCents;
        Waehrungszeichen = Waehrung.Zeichen(spiel);
        IstGeld = true;
        _gewaehlt = true;
    }

    /// <summary>Wahl über den abgebuchten Betrag eines Kontos, vollen Haken für alles, ohne Haken den Teilbetrag.</summary>
    public static Uebertragungswahl FuerGeld(string spiel, long saldoCents) => new(spiel, saldoCents);

    public int Id { get; }
    public string Titel { get; }
    public string Zusatz { get; }
    public string Gesperrt { get; }

    /// <summary>Schlüssel des Postens.</summary>
    public string Schluessel { get; }
    /// <summary>Konto, über dessen abgebuchten Betrag gewählt wird.</summary>
    public string Spiel { get; } = "";
    /// <summary>Volles Guthaben des Kontos in Cent.</summary>
    public long SaldoCents { get; }
    /// <summary>Währungszeichen des Kontos.</summary>
    public string Waehrungszeichen { get; } = "";
    /// <summary>Diese Wahl ist ein Konto mit abgebuchtem Betrag.</summary>
    public bool IstGeld { get; }
    public bool HatZusatz => Zusatz.Length > 0;
    public bool IstGesperrt => Gesperrt.Length > 0;

    /// <summary>Der Spieler darf hier nicht abwählen.</summary>
    public bool Pflicht { get; }

    /// <summary>Hier darf der Spieler selbst umschalten.</summary>
    public bool KannWaehlen => Gesperrt.Length == 0 && !Pflicht;

    /// <summary>Betragsfeld erscheint erst, wenn bei einem Konto der Haken weg ist.</summary>
    public bool ZeigeBetragsfeld => IstGeld && !Gewaehlt;

    /// <summary>Abgebuchter Betrag in Cent, eine unlesbare Eingabe ergibt null.</summary>
    public long? Cents => Gewaehlt ? 0 : Uebertragungsbetrag.LiesCents(BetragText);

    /// <summary>Was am Betrag noch nicht stimmt, sonst nichts.</summary>
    public string? BetragFehler
    {
        get
        {
            // The error appears only for an unticked account whose text cannot be read. Other
            // items and a ticked account never show it.
            if (!IstGeld || Gewaehlt || Cents is not null) return null;
            return Uebersetzung.Text("Bitte einen Betrag wie 1500,00 eingeben.");
        }
    }

    public bool ZeigeBetragFehler => BetragFehler is not null;

    /// <summary>Vom Spieler eingegebener Teilbetrag.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Cents)), NotifyPropertyChangedFor(nameof(BetragFehler)), NotifyPropertyChangedFor(nameof(ZeigeBetragFehler))]
    private string _betragText = "";
}

/// <summary>
/// Ein Block mit seinen Posten. Ein einzelner Posten kann als Schalter erscheinen,
/// sonst zeigt der Block die Posten als Liste.
/// </summary>
public sealed partial class Uebertragungsbereich : ObservableObject
{
    private bool _stellt;

    public Uebertragungsbereich(Uebertragungsart art, string titel, IReadOnlyList<Uebertragungswahl> posten, bool einzeln = false)
    {
        Art = art;
        Titel = titel;
        Posten = posten;
        // The switch form is used only when it was asked for and there is exactly one item.
        Einzeln = einzeln && posten.Count == 1;
        // The area listens to every item until Abmelden removes these handlers again.
        foreach (var wahl in posten) wahl.PropertyChanged += WahlGeaendert;
    }

    public event EventHandler? Geaendert;

    public Uebertragungsart Art { get; }
    public string Titel { get; }
    public IReadOnlyList<Uebertragungswahl> Posten { get; }
    public bool Einzeln { get; }
    public bool Liste => !Einzeln;
    /// <summary>
    /// This is valid only when the list has at least one item, because Posten[0] throws on an empty
    /// list.
    /// </summary>
    public Uebertragungswahl Schalter => Posten[0];

    public int Gewaehlte => Posten.Count(p => p.Gewaehlt);
    public string Zaehler => Uebersetzung.Text("{0} von {1}", Gewaehlte, Posten.Count);

    [ObservableProperty]
    private bool _aufgeklappt;

    [RelayCommand]
    private void Klapp() => Aufgeklappt = !Aufgeklappt;

    [RelayCommand]
    private void Alle() => Setze(true);

    [RelayCommand]
    private void Keine() => Setze(false);

    /// <summary>
    /// Only items the player may toggle are changed. Required and blocked items keep their state.
    /// </summary>
    public void Setze(bool gewaehlt)
    {
        // While this flag is set, item events are ignored, so a bulk change raises Geaendert once
        // instead of once per item.
        _stellt = true;
        foreach (var wahl in Posten.Where(p => p.KannWaehlen))
        {
            wahl.Gewaehlt = gewaehlt;
            // Unticking clears any earlier partial amount, so the account starts at 0 instead of
            // reusing a stale figure.
            if (wahl.IstGeld && !gewaehlt) wahl.BetragText = "";
        }
        _stellt = false;
        // Melde runs after the flag is reset so that exactly one notification covers the whole
        // batch.
        Melde();
    }

    private void WahlGeaendert(object? absender, PropertyChangedEventArgs e)
    {
        if (_stellt) return;
        // Only the tick and the typed amount affect the counter and the overall state.
        if (e.PropertyName is nameof(Uebertragungswahl.Gewaehlt) or nameof(Uebertragungswahl.BetragText)) Melde();
    }

    private void Melde()
    {
        OnPropertyChanged(nameof(Gewaehlte));
        OnPropertyChanged(nameof(Zaehler));
        Geaendert?.Invoke(this, EventArgs.Empty);
    }

    public void Abmelden()
    {
        // This should be called when the area is discarded, because the items would otherwise keep
        // calling back into it.
        foreach (var wahl in Posten) wahl.PropertyChanged -= WahlGeaendert;
    }
}

/// <summary>Eine Niederlassung mit freien Plätzen zur Auswahl.</summary>
public sealed record Uebertragungsplatzoption(int NiederlassungId, string Stadt, string Text, int Frei);

/// <summary>
/// Eine Zeile im Auftrag, für die unter mehreren freien Plätzen gewählt wird.
/// </summary>
public sealed partial class Uebertragungsplatzwahl : ObservableObject
{
    public Uebertragungsplatzwahl(Uebertragungsposten posten, bool anhaenger, IReadOnlyList<Uebertragungsplatzoption> optionen)
    {
        Posten = posten;
        Anhaenger = anhaenger;
        Optionen = optionen;
    }

    public Uebertragungsposten Posten { get; }
    public bool Anhaenger { get; }
    public string Titel => Posten.Titel;
    public string Zusatz => Posten.Zusatz;
    public bool HatZusatz => Posten.Zusatz.Length > 0;

    /// <summary>Die wählbaren Plätze.</summary>
    public IReadOnlyList<Uebertragungsplatzoption> Optionen { get; }

    [ObservableProperty]
    private Uebertragungsplatzoption? _gewaehlt;
}

/// <summary>
/// Ein Hindernis, das die Übertragung aufhält.
/// Der Knopf darunter erscheint nur, wenn es ein Sprungziel gibt und der Spieler springen darf.
/// </summary>
public sealed partial class Uebertragungshinderniszeile
{
    private readonly Hindernissprung? _sprung;
    private readonly Action<Hindernissprung> _springe;

    public Uebertragungshinderniszeile(Uebertragungshindernis hindernis, Hindernissprung? sprung, bool darf, Action<Hindernissprung> springe)
    {
        // The rules get the total count, meaning the shown entries plus the remaining ones, and
        // return the trimmed list with a recomputed remainder.
        var bereinigt = Uebertragungsregeln.Hindernis(hindernis.Art, hindernis.Text, hindernis.Eintraege, hindernis.Eintraege.Length + hindernis.Weitere);
        Art = bereinigt.Art;
        Text = bereinigt.Text;
        Eintraege = bereinigt.Eintraege;
        Weitere = bereinigt.Weitere;
        _sprung = sprung;
        _springe = springe;
        // The button needs both a target and permission. Without a target the button text stays
        // empty.
        ZeigeKnopf = sprung is not null && darf;
        Knopftext = sprung is { } s ? Knopfbeschriftung(s) : "";
    }

    public string Art { get; }
    public string Text { get; }
    public string[] Eintraege { get; }
    public int Weitere { get; }
    public bool HatEintraege => Eintraege.Length > 0;
    public bool HatWeitere => Weitere > 0;
    public string Weitertext => HatWeitere ? Uebersetzung.Text("und {0} weitere", Weitere) : "";
    public bool ZeigeKnopf { get; }
    public string Knopftext { get; }

    /// <summary>Zu welcher Seite ein Hindernis führt oder null, wenn es keins gibt.</summary>
    public static Hindernissprung? SprungFuer(string? art) => art switch
    {
        "laufende-fahrten" or "nicht-abgerechnete-fahrten" => Hindernissprung.Auftraege,
        "fahrzeuge-in-werkstatt" or "werkstattauftraege" or "teilebestellungen" => Hindernissprung.Werkstatt,
        "fahrauftraege" or "leerfahrten" or "buslinien" => Hindernissprung.Dispo,
        _ => null,
    };

    /// <summary>
    /// Any target other than Dispo and Werkstatt, which means Auftraege, falls through to the
    /// orders label.
    /// </summary>
    private static string Knopfbeschriftung(Hindernissprung sprung) => sprung switch
    {
        Hindernissprung.Dispo => Uebersetzung.Text("Zur Dispo"),
        Hindernissprung.Werkstatt => Uebersetzung.Text("Zur Werkstatt"),
        _ => Uebersetzung.Text("Zu den Aufträgen"),
    };

    [RelayCommand]
    private void Springe()
    {
        // The check is repeated here, so the command does nothing when the button would be hidden.
        if (ZeigeKnopf && _sprung is { } ziel) _springe(ziel);
    }
}
