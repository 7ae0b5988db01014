/*
 * Wraps one private vehicle for display and hands the activate, insure, repair and sell actions to
 * the parent area, which does the asynchronous work. A workshop list, filtered to the vehicle's
 * game, drives the home-repair option and its button text. Selling takes two steps: FrageVerkauf
 * sets a flag that turns ZeigeVerkaufen false until LassVerkauf clears it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Fahrt;

/// <summary>Eine Zeile fuer einen Privatwagen: aktiv schalten, versichern, reparieren und verkaufen.</summary>
public sealed partial class Privatwagenzeile : ObservableObject
{
    readonly Privatlkwbereich Eltern;

    public Privatwagenzeile(Privatlkwbereich eltern, Privatwagen wagen, IReadOnlyList<Privatwerkstatt> werkstaetten)
    {
        Eltern = eltern;
        Wagen = wagen;
        Werkstaetten = [.. werkstaetten.Where(w => w.Spiel == wagen.Spiel)];
        // This is the first workshop of the same game, or null if there is none; in that case
        // Hausknopf is empty and RepariereHaus completes without doing anything.
        _werkstatt = werkstaetten.FirstOrDefault(w => w.Spiel == wagen.Spiel);
    }

    public Privatwagen Wagen { get; }

    public IReadOnlyList<Privatwerkstatt> Werkstaetten { get; }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Hausknopf))]
    private Privatwerkstatt? _werkstatt;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeVerkaufen))]
    private bool _fragtVerkauf;

    /// <summary>
    /// The home-repair option needs the vehicle to allow repair and at least one workshop of its
    /// game.
    /// </summary>
    public bool ZeigeHauswerkstatt => Wagen.ZeigeReparatur && Werkstaetten.Count > 0;

    public string Hausknopf => Werkstatt is { } w ? Wagen.Hausknopf(w) : "";

    public string Haushinweis => Privatlkwregeln.Haushinweis;

    [RelayCommand] Task RepariereHaus() => Werkstatt is { } w ? Eltern.RepariereInAsync(Wagen, w) : Task.CompletedTask;

    public bool Aktiv
    {
        get => Wagen.Aktiv;
        // The setter never writes Wagen.Aktiv itself; the getter only shows the new state once the
        // parent has updated the vehicle, and the returned task is not awaited.
        set
        {
            if (value == Wagen.Aktiv) { return; }
            Eltern.SchalteAsync(Wagen, value);
        }
    }

    /// <summary>True wenn nicht gefragt wird.</summary>
    public bool ZeigeVerkaufen => !FragtVerkauf;

    [RelayCommand] Task Versichere() => Eltern.VersichereAsync(Wagen);

    [RelayCommand] Task Repariere() => Eltern.RepariereAsync(Wagen);

    [RelayCommand] void FrageVerkauf() => FragtVerkauf = true;

    [RelayCommand] void LassVerkauf() => FragtVerkauf = false;

    [RelayCommand] Task Verkaufe() => Eltern.VerkaufeAsync(Wagen);
}
