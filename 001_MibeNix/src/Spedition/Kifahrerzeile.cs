/*
 * Presents one driver as an expandable row in the job agency list. Nearly all text and flags come
 * from the wrapped Kifahrer, while the parent view model decides whether management actions show.
 * Two observable flags hold view state: Offen for expanding the row and Fragt for a two-step
 * dismissal prompt. Both are switched by generated commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;

namespace MibeNix.Spedition;

/// <summary>Ein Fahrer in der Jobagentur. Klappt aus und sagt, wohin er fährt.</summary>
public sealed partial class Kifahrerzeile : ObservableObject
{
    /// <summary>
    /// Parent view model, read each time ZeigeKuendigen is evaluated.
    /// </summary>
    private readonly JobagenturViewModel _eltern;

    public Kifahrerzeile(JobagenturViewModel eltern, Kifahrer fahrer)
    {
        _eltern = eltern;
        Fahrer = fahrer;
    }

    public Kifahrer Fahrer { get; private set; }

    public string Name => Fahrer.Name;
    public string Erfahrungstext => Fahrer.Erfahrungstext;
    public string Fahrstiltext => Fahrer.Fahrstiltext;
    public string Lohntext => Fahrer.Lohntext;
    public string Fahrzeug => Fahrer.Fahrzeug;
    public string Zustandstext => Fahrer.Zustandstext;

    public string Initialen => Namenskuerzel.Aus(Fahrer.Name);
    public int Fahrstilstufe => Namenskuerzel.Fahrstilstufe(Fahrer.Schadensneigung);

    public int Erfahrung => Fahrer.Erfahrung;
    public int Schadensneigung => Fahrer.Schadensneigung;

    /// <summary>
    /// Scales the 0–100 value to a bar fraction and clamps it, e.g. Erfahrung 130 gives 1.0 and −5
    /// gives 0.0.
    /// </summary>
    public double Erfahrungsanteil => Math.Clamp(Fahrer.Erfahrung / 100d, 0d, 1d);
    public double Neigungsanteil => Math.Clamp(Fahrer.Schadensneigung / 100d, 0d, 1d);

    public bool Unterwegs => Fahrer.Unterwegs;
    public bool Pausiert => Fahrer.Pausiert;
    public bool Wartet => Fahrer.Wartet;
    public bool OhneLkw => Fahrer.OhneLkw;
    /// <summary>
    /// The pattern test is false for a null or empty Start; Ziel is only checked for non-zero
    /// length.
    /// </summary>
    public bool HatStrecke => Fahrer.Start is { Length: > 0 } && Fahrer.Ziel.Length > 0;
    public bool UnterwegsOhneStrecke => Fahrer.Unterwegs && !HatStrecke;

    /// <summary>
    /// The first matching state wins in the order unterwegs, Pause, ohne LKW. A driver matching
    /// none of them is shown as waiting.
    /// </summary>
    public string Chiptext =>
        Unterwegs ? Uebersetzung.Text("unterwegs")
        : Pausiert ? Uebersetzung.Text("Pause")
        : OhneLkw ? Uebersetzung.Text("ohne LKW")
        : Uebersetzung.Text("wartet");

    /// <summary>
    /// Picks the singular text for exactly one tour; zero and every other count use the plural
    /// form.
    /// </summary>
    public string Untertitel =>
        Uebersetzung.Text("{0} · {1} · {2}", Erfahrungstext, Fahrstiltext,
            Fahrer.Touren == 1
                ? Uebersetzung.Text("1 Tour")
                : Uebersetzung.Text("{0} Touren", Fahrer.Touren));

    /// <summary>
    /// Falls back to a generic "Start" label when the driver has no start city.
    /// </summary>
    public string Start =>
        string.IsNullOrEmpty(Fahrer.Start)
            ? Uebersetzung.Text("Start")
            : Stadtanzeige.Strecke(Fahrer.Start);

    public string Ziel => Stadtanzeige.Strecke(Fahrer.Ziel);

    public DateTime? BeginnUtc => Fahrer.BeginnUtc;
    public DateTime? AnkunftUtc => Fahrer.AnkunftUtc;

    public string Frachttext =>
        string.IsNullOrEmpty(Fahrer.Fracht)
            ? Uebersetzung.Text("Fracht unbekannt")
            : Fahrer.Fracht;

    public string Streckentext =>
        Uebersetzung.Text("{0:N0} km, Ankunft {1:HH:mm} Uhr",
            Fahrer.Km, Fahrer.AnkunftUtc?.ToLocalTime());

    public DateTime? PauseSeit => Fahrer.WartetSeitUtc;
    public DateTime? PauseBis => Fahrer.WartetBisUtc;

    public string Pausentext =>
        Uebersetzung.Text("Pause bis {0:HH:mm} Uhr. Danach nimmt {1} die nächste Tour vom Disponenten.",
            Fahrer.WartetBisUtc?.ToLocalTime(), Namenskuerzel.Vorname(Name));

    public string Ohnetext =>
        Uebersetzung.Text("Ohne LKW und Anhänger fährt {0} nicht los. Zuweisen geht im Fuhrpark unter Niederlassungen.",
            Namenskuerzel.Vorname(Name));

    public string Fahrzeugtext =>
        Fahrer.Fahrzeug.Length > 0
            ? Fahrer.Fahrzeug
            : Uebersetzung.Text("kein LKW zugewiesen");

    /// <summary>
    /// Dismissal is offered only when the parent allows management; this is not notified when the
    /// parent's permission changes.
    /// </summary>
    public bool ZeigeKuendigen => _eltern.DarfVerwalten;

    public string Kuendigfrage =>
        Uebersetzung.Text("{0} kündigen? Der LKW wird frei, die Vermittlung gibt es nicht zurück.", Name);

    /// <summary>
    /// The dismiss button hides while the confirmation question is open, so the user sees either
    /// the button or the question.
    /// </summary>
    public bool ZeigeKuendigknopf => !Fragt;

    [ObservableProperty] private bool _offen;

    /// <summary>
    /// Changing Fragt also raises a change event for ZeigeKuendigknopf, which keeps the button's
    /// visibility in step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeKuendigknopf))]
    private bool _fragt;

    /// <summary>
    /// Exposed as KlappCommand; each call toggles whether the row is expanded.
    /// </summary>
    [RelayCommand]
    private void Klapp() => Offen = !Offen;

    /// <summary>
    /// First step of dismissal: shows Kuendigfrage instead of the button.
    /// </summary>
    [RelayCommand]
    private void FrageKuendigen() => Fragt = true;

    /// <summary>
    /// Cancels the question and brings the dismiss button back.
    /// </summary>
    [RelayCommand]
    private void LassEs() => Fragt = false;
}
