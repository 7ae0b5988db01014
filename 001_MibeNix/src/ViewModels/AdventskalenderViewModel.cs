/*
 * Builds the screen model for a 24-door advent calendar. Each door takes its gift and position
 * from static rules, and the calendar view model copies a server state record onto the doors.
 * Loading, opening today's door and redeeming a gift each call the API client, then pass the
 * returned state to Uebernimm. Uebernimm updates every door, raises change notifications and fires
 * Geaendert. While a request runs, Beschaeftigt blocks clicks and redemptions, and an open gift
 * (Geschenk) blocks further door clicks until SchliesseGeschenk clears it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

public sealed partial class Adventstuer : ObservableObject
{
    /// <summary>
    /// The tag is 1-based and indexes the gift list at tag - 1, so tag 1 reads the first gift and
    /// the tag must lie within that list. Position and size are copied once from
    /// Adventsstrasse.Feld and never change afterwards.
    /// </summary>
    public Adventstuer(int tag)
    {
        Tag      = tag;
        Geschenk = Adventsregeln.Geschenke[tag - 1];

        var feld = Adventsstrasse.Feld(tag);
        Links    = feld.Links;
        Oben     = feld.Oben;
        Groesse  = feld.Groesse;
        Pfosten  = feld.Pfosten;
    }

    public int                  Tag      { get; }
    /// <summary>
    /// Invariant culture keeps the door number in plain digits whatever the current UI culture is.
    /// </summary>
    public string               Zahl     => Tag.ToString(System.Globalization.CultureInfo.InvariantCulture);
    public Adventsgeschenk      Geschenk { get; }
    public Adventsart           Art      => Geschenk.Art;
    public bool                 IstGross => Adventsregeln.IstGross(Tag);

    public double Links   { get; }
    public double Oben    { get; }
    public double Groesse { get; }
    public double Pfosten { get; }

    public string Name
        => Uebersetzung.Text("Türchen {0}", Tag);

    /// <summary>
    /// The flags and labels below are computed from Zustand and have no storage, so each change
    /// must notify them explicitly.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstZu),
                              nameof(IstHeute),
                              nameof(IstVerpasst),
                              nameof(IstOffen),
                              nameof(Ungebucht),
                              nameof(Etikett),
                              nameof(ZeigeEtikett))]
    private Adventszustand _zustand;

    /// <summary>
    /// Ungebucht depends on both Zustand and this flag, so it is notified from both.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ungebucht))]
    private bool _eingeloest;

    public bool IstZu      => Zustand == Adventszustand.Zu;
    public bool IstHeute   => Zustand == Adventszustand.Heute;
    public bool IstVerpasst => Zustand == Adventszustand.Verpasst;
    public bool IstOffen   => Zustand == Adventszustand.Offen;

    /// <summary>Geöffnet und noch nicht eingelöst.</summary>
    public bool Ungebucht => IstOffen && !Eingeloest;

    /// <summary>
    /// Today's door always shows the translated "Heute". Other doors use the rule label, which may
    /// be empty and is then hidden through ZeigeEtikett.
    /// </summary>
    public string Etikett
        => IstHeute
            ? Uebersetzung.Text("Heute")
            : Adventsregeln.Etikett(Tag);

    public bool ZeigeEtikett => Etikett.Length > 0;
}

/// <summary>
/// Der Adventskalender der Company.
///
/// Pro Tag lässt sich ein Türchen öffnen und sein Geschenk einlösen.
/// </summary>
public sealed partial class AdventskalenderViewModel : ObservableObject
{
    // So lange zeigt das geöffnete Türchen seine Animation in voller Länge.
    private const int Oeffnungsdauer = 1000;

    private readonly ApiClient _api;

    [ObservableProperty]
    private bool _beschaeftigt;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GeschenkOffen),
                              nameof(GeschenkTag),
                              nameof(GeschenkTitel),
                              nameof(GeschenkText),
                              nameof(GeschenkArt),
                              nameof(GeschenkGebucht),
                              nameof(EinloesenKnopftext))]
    private Adventstuer? _geschenk;

    [ObservableProperty]
    private bool _geschenkAnimiert;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeGeschenkfehler))]
    private string _geschenkfehler = "";

    [ObservableProperty]
    private string _meldung = "";

    /// <summary>
    /// Placeholder state (inactive, not signed in, day 0, nothing opened or redeemed) used until
    /// the server answers.
    /// </summary>
    private Adventsstand _stand = new(
        Aktiv:     false,
        Grund:     Adventsgrund.NichtAngemeldet,
        Heute:     0,
        Geoeffnet: [],
        Eingeloest: []);

    public AdventskalenderViewModel(ApiClient api)
    {
        _api = api;

        var tuerchen = new List<Adventstuer>();
        // Doors are created in order, so Tuerchen[i] holds tag i + 1.
        tuerchen.AddRange(Enumerable.Range(1, 24).Select(tag => new Adventstuer(tag)));
        Tuerchen = tuerchen;
        // Bis der Rechner antwortet steht der Kalender zu: kein leeres
        // Gitter, das erst nachrücken müsste.
        Uebernimm(_stand);
    }

    /// <summary>Jedes Türchen, aufsteigend.</summary>
    public IReadOnlyList<Adventstuer> Tuerchen { get; }

    /// <summary>Rechner und Benutzer sind verbunden und es ist Advent.</summary>
    public bool Aktiv    => _stand.Aktiv;
    public bool HeuteZu  => _stand.HeuteZu;
    public bool HatPunkt => _stand.HatPunkt;

    public string Kicker => Uebersetzung.Text("Advent 2026").ToUpperInvariant();

    public string Titel => Uebersetzung.Text("Adventskalender");

    public string Unterzeile
    {
        get
        {
            // A Heute of 0 means there is no current calendar day, so the redeem hint replaces the
            // date line.
            var heute = _stand.Heute;
            if (heute == 0)
                return Adventsregeln.Einloesehinweis;

            return Uebersetzung.Text(
                "Heute ist der {0}. Dezember. Pro Tag lässt sich ein Türchen öffnen.",
                heute);
        }
    }

    public string SchliessenText  => Uebersetzung.Text("Schließen");
    public string EinloesenText   => Uebersetzung.Text("Einlösen");
    public string GebuchtText     => Uebersetzung.Text("Gebucht");

    public string Zaehler
        => Uebersetzung.Text("{0} von 24 geöffnet", _stand.Geoeffnet.Length);

    /// <summary>Wo der LKW steht, eine Türchenbreite zurück.</summary>
    public double LkwStart => Adventsstrasse.Strecke(LkwTag(-1));

    /// <summary>Wo der LKW hält, an der Kante des heutigen Türchens.</summary>
    public double LkwZiel  => Adventsstrasse.Strecke(LkwTag(0));

    /// <summary>
    /// Day 0 counts as 24, so the truck parks at the last door; the result is clamped to at least
    /// 1. Heute 10 gives start 9 and goal 10, Heute 0 gives 23 and 24, and Heute 1 gives 1 for
    /// both.
    /// </summary>
    private int LkwTag(int versatz)
        => Math.Max(1, (_stand.Heute == 0 ? 24 : _stand.Heute) + versatz);

    public bool ZeigeGeschenkfehler => Geschenkfehler.Length > 0;

    public bool GeschenkOffen => Geschenk is not null;

    public string GeschenkTag => Geschenk?.Name ?? "";

    public string GeschenkTitel
        => Geschenk is null ? "" : Adventsregeln.Titel(Geschenk.Geschenk);

    public string GeschenkText
        => Geschenk is null ? "" : Adventsregeln.Beschreibung(Geschenk.Geschenk);

    /// <summary>
    /// Falls back to Titel when no gift dialog is open.
    /// </summary>
    public Adventsart GeschenkArt => Geschenk?.Art ?? Adventsart.Titel;

    public bool GeschenkGebucht => Geschenk?.Eingeloest ?? false;

    /// <summary>
    /// Einlösen, bis es eingelöst ist, danach nur noch gebucht.
    /// </summary>
    public string EinloesenKnopftext => GeschenkGebucht ? GebuchtText : EinloesenText;

    // MARK: Laden

    public async Task LadeAsync(CancellationToken ct = default)
    {
        // Exceptions from the API call are not caught here and reach the caller. Meldung is set
        // afterwards because Startmeldung reads the newly adopted _stand.
        Uebernimm(await _api.AdventsstandAsync(ct));
        Meldung = Startmeldung();
    }

    public void SpracheGewechselt()
    {
        // An empty property name tells listeners that every property changed, so all translated
        // texts are read again; Kicker is then also raised by name.
        OnPropertyChanged(string.Empty);
        OnPropertyChanged(nameof(Kicker));
    }

    private void Uebernimm(Adventsstand stand)
    {
        // _stand must be replaced first, because the door states and the notified getters below
        // all read it.
        _stand = stand;

        foreach (var tuer in Tuerchen)
        {
            // Setting a door's Zustand raises that door's own notifications for its derived flags.
            tuer.Zustand   = stand.Zustand(tuer.Tag);
            tuer.Eingeloest = stand.Eingeloest.Contains(tuer.Tag);
        }

        OnPropertyChanged(nameof(Aktiv));
        OnPropertyChanged(nameof(HeuteZu));
        OnPropertyChanged(nameof(HatPunkt));
        OnPropertyChanged(nameof(Unterzeile));
        OnPropertyChanged(nameof(Zaehler));
        OnPropertyChanged(nameof(LkwStart));
        OnPropertyChanged(nameof(LkwZiel));
        OnPropertyChanged(nameof(EinloesenKnopftext));
        // Geaendert fires only after every property notification has been raised.
        Geaendert?.Invoke();
    }

    private string Startmeldung()
    {
        // Checks run in order: missing eligibility wins, then no current day, then whether today's
        // door is open. With Heute 5 and 5 in Geoeffnet, the "Türchen 5 ist geöffnet" text is
        // returned; otherwise door 5 is "waiting".
        if (!_stand.Berechtigt)
            return Adventsregeln.Hinweis(_stand.Grund);

        if (_stand.Heute == 0)
            return Adventsregeln.Einloesehinweis;

        if (_stand.Geoeffnet.Contains(_stand.Heute))
            return Uebersetzung.Text(
                "Heute ist der {0}. Dezember. Türchen {0} ist geöffnet. Das nächste folgt morgen.",
                _stand.Heute);

        return Uebersetzung.Text(
            "Heute ist der {0}. Dezember. Türchen {0} wartet auf dich.",
            _stand.Heute);
    }

    /// <summary>Der Stand des Kalenders wurde übernommen.</summary>
    public event Action? Geaendert;

    /// <summary>Ein Türchen, das sich nicht öffnen lässt, wackelt.</summary>
    public event Action<Adventstuer>? Wackeln;

    /// <summary>Funken für eine gelungene Aktion.</summary>
    public event Action<int>? Funken;

    // MARK: Türchen

    [RelayCommand]
    private async Task KlickeTuerAsync(Adventstuer? tuer)
    {
        // Clicks are ignored while a request runs or a gift dialog is open.
        if (tuer is null || Beschaeftigt || GeschenkOffen)
            return;

        switch (tuer.Zustand)
        {
            case Adventszustand.Offen:
                // Geöffnet liegt das Geschenk schon im Rechner.
                ZeigeGeschenk(tuer, animiert: false);
                break;

            // Today's door opens only when the state is eligible. Otherwise the next case shows
            // the reason and wobbles the door.
            case Adventszustand.Heute when _stand.Berechtigt:
                await OeffneAsync(tuer);
                break;

            case Adventszustand.Heute:
                Meldung = Adventsregeln.Hinweis(_stand.Grund);
                Wackeln?.Invoke(tuer);
                break;

            case Adventszustand.Verpasst:
                Meldung = Uebersetzung.Text("Türchen {0} wurde verpasst und bleibt zu.", tuer.Tag);
                Wackeln?.Invoke(tuer);
                break;

            // Covers closed doors and any other state: the door wobbles with its opening date.
            default:
                Meldung = Uebersetzung.Text("Türchen {0} öffnet sich am {0}. Dezember.", tuer.Tag);
                Wackeln?.Invoke(tuer);
                break;
        }
    }

    private async Task OeffneAsync(Adventstuer tuer)
    {
        // Setting busy before the first await makes repeated clicks during the request hit the
        // guard.
        Beschaeftige();

        try
        {
            var stand = await _api.AdventTuerOeffnenAsync(tuer.Tag);
            Uebernimm(stand);
            Meldung = Uebersetzung.Text(
                "Türchen {0} ist geöffnet. Das nächste folgt morgen.", tuer.Tag);

            // Das Türchen wird zuerst geöffnet; das Geschenk folgt
            // dessen Animation.
            await Task.Delay(Oeffnungsdauer);

            // The gift appears only after Oeffnungsdauer milliseconds, with its entry animation
            // enabled.
            ZeigeGeschenk(tuer, animiert: true);
        }
        catch (ApiException fehler)
        {
            // Only ApiException is caught. Other exceptions propagate after the finally block has
            // cleared busy.
            Meldung = fehler.Message;
        }
        finally
        {
            // Busy is reset on success and on failure alike.
            Beschaeftigt = false;
        }
    }

    private void Beschaeftige()
    {
        Beschaeftigt   = true;
        // Clears any error left over from an earlier redemption.
        Geschenkfehler = "";
    }

    private void ZeigeGeschenk(Adventstuer tuer, bool animiert)
    {
        Geschenkfehler   = "";
        // The animation flag is set before Geschenk, so listeners reacting to the Geschenk change
        // already see the matching flag.
        GeschenkAnimiert = animiert;
        Geschenk         = tuer;
    }

    [RelayCommand]
    private void SchliesseGeschenk()
    {
        // Only the dialog is closed; Geschenkfehler and GeschenkAnimiert keep their values until
        // the next gift is shown.
        Geschenk = null;
    }

    /// <summary>
    /// Löst das Geschenk des offenen Türchens ein; danach fliegen die Funken.
    /// </summary>
    [RelayCommand]
    private async Task LoeseEinAsync()
    {
        // Requires an open gift that is not yet redeemed and no running request.
        if (Geschenk is not { } tuer || tuer.Eingeloest || Beschaeftigt)
            return;

        Beschaeftige();

        try
        {
            var stand = await _api.AdventGeschenkEinloesenAsync(tuer.Tag);
            // Uebernimm sets Eingeloest on the same door object that Geschenk holds and re-raises
            // EinloesenKnopftext, so the button switches to the booked text.
            Uebernimm(stand);
            Funken?.Invoke(6);
        }
        catch (ApiException fehler)
        {
            // The error is shown inside the still-open gift dialog rather than in Meldung.
            Geschenkfehler = fehler.Message;
        }
        finally
        {
            Beschaeftigt = false;
        }
    }
}
