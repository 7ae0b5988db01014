/*
 * Holds one component's wear as a fraction and derives health, percentage text and grade from it.
 * Setze is the entry point: unknown wear shows "-" and "Unbekannt" and resets the fraction to 0.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Fahrt;

/// <summary>Eine Zeile fuer den Verschleiss eines Bauteils.</summary>
public sealed partial class Verschleisszeile : ObservableObject
{
    readonly string _name;

    public Verschleisszeile(string name) => _name = name;

    public string Name => Uebersetzung.Text(_name);

    /// <summary>
    /// Wear is clamped before inverting: Anteil 1.3 gives 0 and Anteil 0.2 gives 0.8.
    /// </summary>
    public double Heil => 1 - Math.Clamp(Anteil, 0, 1);

    public string Prozenttext => Unbekannt ? "-" : Anteil.ToString("P0");

    public string Stufe => Unbekannt ? "Unbekannt" : Verschleissregeln.Stufe(Anteil);

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Heil), nameof(Prozenttext), nameof(Stufe))]
    private double _anteil;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Prozenttext), nameof(Stufe))]
    private bool _unbekannt;

    public void Setze(float anteil, bool bekannt = true)
    {
        Unbekannt = !bekannt;
        Anteil = bekannt ? anteil : 0;
    }
}

/// <summary>Stuft den Verschleiss in Gut, Mittel und Schlecht ein.</summary>
public static class Verschleissregeln
{
    /// <summary>
    /// The thresholds are inclusive: 0.25 is Mittel, 0.59 is Mittel and 0.6 is Schlecht.
    /// </summary>
    public static string Stufe(double anteil) => anteil switch
    {
        >= 0.6 => "Schlecht",
        >= 0.25 => "Mittel",
        _ => "Gut",
    };
}
