using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Spedition;

/// <summary>Ein Auftrag in der Werkstatt — dieselbe Zeile auf dem Monteursplatz und in
/// der Verwaltung (Kapitel 81).</summary>
/// <remarks><para>
/// <see cref="Aktiv"/> hebt die Zeile hervor: welcher Auftrag gerade den Platz belegt.
/// </para><para>
/// Wird die Liste in regelmäßigen Abständen neu geladen, werden die Zeilen <b>abgeglichen</b>,
/// nicht ersetzt — ein neuer Auftrag kommt hinzu, eine nicht mehr vorhandene Zeile geht weg,
/// die übrigen bleiben. Eine ersetzte Zeile würde die Zustandsanzeige auf 0 setzen, und die Chips
/// bewegten sich bei jedem Abfragetakt des Backends an ihren Plätzen hin und her.
/// </para></remarks>
public sealed partial class Werkstattauftragszeile : ObservableObject
{
    /// <summary>
    /// The row keeps the order it was created with, so the row must be built again to show a newer
    /// state of the order.
    /// </summary>
    public Werkstattauftragszeile(Werkstattauftrag auftrag)
    {
        Auftrag = auftrag;
    }

    /// <summary>
    /// Every pass-through property below reads this object on each get. The view only reads them
    /// again when PropertyChanged is raised for that name, as Tick does for three of them.
    /// </summary>
    public Werkstattauftrag Auftrag { get; }

    /// <summary>Zu welcher Sorte die Karosserie gehört — das Backend macht die Zuordnung über das
    /// Modell aus der Ausstattung (Kapitel 153).</summary>
    public Firmenart Art => Auftrag.Herkunft;

    /// <summary>Ob die Karosserie den Firmennamen <b>Bus</b> trägt (Kapitel 155).</summary>
    public bool Busherkunft => Auftrag.Herkunft == Firmenart.Busunternehmen;

    /// <summary>Was das Firmenschild der Karosserie über ihrer Zeile schreibt (Kapitel 155).</summary>
    public string Firmenschild => Busherkunft
        ? Uebersetzung.Text("Bus")
        : Uebersetzung.Text("Spedition");

    public int Id => Auftrag.Id;

    public string Fahrzeug => Auftrag.Fahrzeug;

    /// <remarks><para>
    /// Ohne das Kennzeichen wäre eine wartende Karosserie nur über ihre Zahl zu unterscheiden.
    /// </para><para>Ein Eigenzulauf (Kapitel 250) kommt ohne Kennzeichen — er wird zur Sitzung
    /// zugelassen und erst unter seinem eigenen Kennzeichen ausgeliefert.</para></remarks>
    public string Kennzeichen => Auftrag.Kennzeichen.Length > 0
        ? Auftrag.Kennzeichen
        : Uebersetzung.Text("ohne Kennzeichen");

    public string Niederlassung => Auftrag.Niederlassung;

    public string Werkstatttext => Auftrag.Werkstatttext;

    public string Postentext => Auftrag.Postentext;

    public string Zustandstext => Auftrag.Zustandstext;

    public string Fertigtext => Auftrag.Fertigtext;

    public string Kostentext => Auftrag.Kostentext;

    public string Stundentext => Auftrag.Stundentext;

    public string Erteilttext => Auftrag.Erteilttext;

    /// <summary>
    /// Zeilentext tests InArbeit before Offen, so an order with both flags set shows the progress
    /// text.
    /// </summary>
    public bool Offen => Auftrag.Offen;

    public bool InArbeit => Auftrag.InArbeit;

    public bool Laeuft => Auftrag.Laeuft;

    public bool Extern => Auftrag.Extern;

    public bool Ats => Auftrag.Ats;

    /// <summary>Die Posten des Auftrags (Kapitel 257.19).</summary>
    public Werkstattposten[] Posten => Auftrag.Posten;

    /// <summary>Im Monteursplatz gesetzt — zu welcher Niederlassung die Karosserie gehört.</summary>
    public Fahrzeugzeile? Stamm { get; init; }

    /// <summary>Ob die Karosserie ein Kennzeichen hat (Kapitel 250) — der Eigenzulauf kommt ohne
    /// und wird ohne Teilebesorgung geprüft.</summary>
    public bool HatKennzeichen => Auftrag.Kennzeichen.Length > 0;

    /// <summary>
    /// This is empty while Stamm is not set, for example in the administration view. It never
    /// returns null, so bindings need no null handling.
    /// </summary>
    public string Laenderkuerzel => Stamm?.Laenderkuerzel ?? "";

    /// <summary>Seit wann die Werkstatt bei der Arbeit ist (Kapitel 134).</summary>
    public DateTime? Beginn => Auftrag.UebernommenAm;

    /// <summary>Wann sie fertig oder aufgegeben ist — oder aufgegeben wurde, bevor sie begann.</summary>
    public DateTime? Ende => Auftrag.FertigAm;

    /// <summary>
    /// This is true for every order that is no longer running, whether finished or cancelled. So
    /// Abholbereit does not check which of the two it was.
    /// </summary>
    public bool Erledigt => !Auftrag.Laeuft;

    /// <summary>Im Monteursplatz gesetzt — ob die Karosserie in der Werkstatt abgegeben fertig
    /// steht und abgeholt wartet (Kapitel 134).</summary>
    public bool Abholbereit => Erledigt && Stamm?.InWerkstattSeit is not null;

    /// <summary>Wer das Fahrzeug in die Werkstatt geschickt hat (Kapitel 134).</summary>
    public string ErteiltVon => Auftrag.ErteiltVon;

    /// <summary>Wer an der Arbeit ist (Kapitel 112 und 132) — ohne Mechaniker die fremde
    /// Werkstatt oder noch keiner.</summary>
    public string Mechanikertext => Auftrag.Mechaniker is { Length: > 0 } m
        ? m
        : Extern
            ? Uebersetzung.Text("fremde Werkstatt")
            : Uebersetzung.Text("noch keiner");

    /// <summary>Der Zustand als Kurzbezeichnung für den Chip.</summary>
    public string Chiptext => Auftrag.Zustand switch
    {
        Werkstattzustand.Wartet => Extern ? Uebersetzung.Text("angemeldet") : Uebersetzung.Text("wartet"),
        Werkstattzustand.InArbeit => Extern ? Uebersetzung.Text("fremde Werkstatt") : Uebersetzung.Text("in Arbeit"),
        Werkstattzustand.Fertig => Abholbereit ? Uebersetzung.Text("abholbereit") : Uebersetzung.Text("fertig"),
        _ => Uebersetzung.Text("abgebrochen"),
    };

    /// <summary>Ob die <b>Zeile</b> hervorgehoben wird: welcher Auftrag gerade den Platz belegt —
    /// beim Monteur der offene Auftrag, in der Verwaltung der auf dem Platz.</summary>
    [ObservableProperty]
    private bool _aktiv;

    /// <summary>Was die Zeile anzeigt: in Arbeit den Zustand und wann sie fertig wird; offen die
    /// Werkstatt, wie lange sie dauert und was sie kostet (Kapitel 98); sonst, wie sie endete.</summary>
    public string Zeilentext => InArbeit
        ? Fertigtext.Length > 0
            ? Uebersetzung.Text("{0}, {1}", Zustandstext, Fertigtext)
            : Zustandstext
        : Offen
            ? Uebersetzung.Text("{0} · {1} · {2}", Werkstatttext, Stundentext, Kostentext)
            : Abgeschlossentext;

    /// <summary>Fertig oder abgebrochen — der Auftrag steht in der Durchsicht dennoch in der Liste,
    /// damit man sehen kann, was aus ihm wurde (Kapitel 97). Wann es beendet wurde (Kapitel 106).</summary>
    public string Abgeschlossentext => Auftrag.AbgeschlossenAm is { } am
        ? Uebersetzung.Text("{0} am {1:dd.MM.yyyy HH:mm}", Auftrag.Fertig ? Uebersetzung.Text("fertig") : Uebersetzung.Text("abgebrochen"), am.ToLocalTime())
        : "";

    /// <summary>Jeder Takt aktualisiert die zeitabhängigen Texte der Zeile, auch wenn sich aus dem
    /// Abruf nichts geändert hat (Kapitel 90c).</summary>
    public void Tick()
    {
        // Only these time-dependent texts are refreshed on each tick. Chiptext, Mechanikertext and
        // Abholbereit stay as they are until the row is rebuilt or something else raises their
        // change.
        OnPropertyChanged(nameof(Fertigtext));
        OnPropertyChanged(nameof(Zustandstext));
        // Zeilentext is built from Fertigtext and Zustandstext, but nothing else raises a change
        // for it. Without this line the row text would keep its old time while the single fields
        // moved on.
        OnPropertyChanged(nameof(Zeilentext));
    }
}
