/*
 * Wraps one applicant for a large card. It passes through the name, experience and driving-style
 * texts, and turns experience and damage tendency into bar fractions between 0 and 1. It also
 * keeps a two-step confirm state: Frage sets Fragt, which hides the button and shows the question,
 * and LassEs clears it again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

/// <summary>Ein Bewerber als große Karte: Erfahrung, Fahrstil und Gehalt im Blick, einstellen mit einem Antippen und einer Nachfrage.</summary>
public sealed partial class Bewerberkarte : ObservableObject
{
    public Bewerberkarte(Kibewerber bewerber) => Bewerber = bewerber;

    public Kibewerber Bewerber { get; }

    /// <summary>
    /// ZeigeKnopf is computed from Fragt, so the attribute raises its change notice too; without it
    /// the button would stay visible after Frage.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeKnopf))]
    private bool _fragt;

    public string Name => Bewerber.Name;
    public string Initialen => Namenskuerzel.Aus(Bewerber.Name);
    public string Erfahrungstext => Bewerber.Erfahrungstext;
    public string Fahrstiltext => Bewerber.Fahrstiltext;
    /// <summary>Stufe der Fahrstilanzeige: 0 rabiat, 1 normal, 2 vorsichtig.</summary>
    public int Fahrstilstufe => Namenskuerzel.Fahrstilstufe(Bewerber.Schadensneigung);
    public int Erfahrung => Bewerber.Erfahrung;
    public int Schadensneigung => Bewerber.Schadensneigung;
    /// <summary>
    /// Percent becomes a fraction and is clamped, so Erfahrung 45 gives 0.45, 130 gives 1 and -5
    /// gives 0.
    /// </summary>
    public double Erfahrungsanteil => Math.Clamp(Bewerber.Erfahrung / 100.0, 0, 1);
    public double Neigungsanteil => Math.Clamp(Bewerber.Schadensneigung / 100.0, 0, 1);
    public string Kurzzeile => Uebersetzung.Text("{0} · {1:N0} € im Monat", Bewerber.Erfahrungstext, Bewerber.Monatsbrutto);
    public string Knopftext => Uebersetzung.Text("Einstellen · {0:N0} €", Jobagenturregeln.Vermittlungsgebuehr);
    public string Fragetext => Uebersetzung.Text("{0} für {1:N0} € Vermittlung einstellen? Danach braucht {2} im Fuhrpark einen LKW und einen Anhänger.",
        Name, Jobagenturregeln.Vermittlungsgebuehr, Namenskuerzel.Vorname(Name));
    public bool ZeigeKnopf => !Fragt;

    [RelayCommand]
    private void Frage() => Fragt = true;

    [RelayCommand]
    private void LassEs() => Fragt = false;
}
