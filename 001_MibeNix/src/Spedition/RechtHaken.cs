using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>Ein einzelner Rechteeintrag mit gesetztem Haken.</summary>
public sealed partial class RechtHaken : ObservableObject
{
    /// <summary>
    /// Sichtbar depends on both flags, so it must be re-notified whenever either one changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Sichtbar))]
    private bool _gesetzt;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Sichtbar))]
    private bool _aenderbar = true;

    public RechtHaken(Rechteeintrag eintrag, bool gesetzt)
    {
        Eintrag = eintrag;
        // Set via the field so construction raises no change notification.
        _gesetzt = gesetzt;
    }

    public Rechteeintrag Eintrag { get; }

    public string Name => Eintrag.Name;
    public string Erklaerung => Eintrag.Erklaerung;
    public bool Gefahr => Eintrag.Gefahr;

    // Nicht änderbare Haken werden nur gezeigt, wenn sie gesetzt sind.
    public bool Sichtbar => Aenderbar || Gesetzt;
}

/// <summary>
/// Eine Rechtegruppe der Rechtematrix: ihre Haken, ausklappbar, mit dem
/// Schalter "Alle / Keins". <see cref="Umgestellt"/> meldet jede Änderung
/// der gesetzten Haken.
/// </summary>
public sealed partial class RechtGruppe : ObservableObject
{
    // Der Schalter der Gruppe stellt viele Haken auf einmal um. Solange das
    // geschieht, wird kein Haken einzeln gemeldet; nach dem Ende wird die
    // Gruppe einmal gemeldet.
    private bool _stellt;

    public RechtGruppe(Rechtegruppe gruppe, IReadOnlyList<RechtHaken> haken)
    {
        Name = gruppe.Name;
        Erklaerung = gruppe.Erklaerung;
        Haken = haken;
        foreach (RechtHaken h in haken)
        {
            // The group subscribes to every box and never unsubscribes, so boxes stay bound to
            // this group for its lifetime.
            h.PropertyChanged += HakenGeaendert;
        }
    }

    // Meldet jede Änderung der gesetzten Haken dieser Gruppe.
    public event System.EventHandler? Umgestellt;

    public string Name { get; }
    public string Erklaerung { get; }
    public IReadOnlyList<RechtHaken> Haken { get; }

    /// <summary>Geändert werden darf nur, wenn der erste Haken der Gruppe änderbar ist.</summary>
    public bool Aenderbar => Haken.Count > 0 && Haken[0].Aenderbar;

    public int Gesetzte => Haken.Count(h => h.Gesetzt);
    public string Zaehler => Uebersetzung.Text("{0} / {1}", Gesetzte, Haken.Count);

    /// <summary>
    /// An empty group counts as fully set and as nothing set at the same time, with counter "0 /
    /// 0".
    /// </summary>
    public bool VollGesetzt => Gesetzte == Haken.Count;
    public bool TeilsGesetzt => Gesetzte > 0 && !VollGesetzt;
    public bool NichtsGesetzt => Gesetzte == 0;

    /// <summary>Die Beschriftung des Schalters: was er als nächstes tut.</summary>
    public string AlleText => VollGesetzt ? Uebersetzung.Text("Keins") : Uebersetzung.Text("Alle");

    [ObservableProperty]
    private bool _offen;

    [RelayCommand]
    private void Klapp() => Offen = !Offen;

    [RelayCommand]
    private void SchalteAlle()
    {
        // Groups whose first box is not changeable cannot be switched; an empty group counts as
        // not changeable.
        if (!Aenderbar)
        {
            return;
        }

        // All boxes are set to one target: a full group is cleared, a partial or empty group is
        // filled, which is what AlleText announces.
        bool ziel = !VollGesetzt;
        // While set, HakenGeaendert ignores each box's change, so the group recounts and raises
        // Umgestellt once after the loop instead of once per box.
        _stellt = true;
        foreach (RechtHaken h in Haken)
        {
            h.Gesetzt = ziel;
        }

        _stellt = false;
        MeldeZaehler();
    }

    private void HakenGeaendert(object? absender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only changes to Gesetzt matter; Aenderbar also notifies Sichtbar and must not trigger a
        // recount.
        if (e.PropertyName != nameof(RechtHaken.Gesetzt) || _stellt)
        {
            return;
        }

        MeldeZaehler();
    }

    private void MeldeZaehler()
    {
        OnPropertyChanged(nameof(Gesetzte));
        OnPropertyChanged(nameof(Zaehler));
        OnPropertyChanged(nameof(VollGesetzt));
        OnPropertyChanged(nameof(TeilsGesetzt));
        OnPropertyChanged(nameof(NichtsGesetzt));
        OnPropertyChanged(nameof(AlleText));
        // Umgestellt is raised after the counters so listeners already see the new counts.
        Umgestellt?.Invoke(this, System.EventArgs.Empty);
    }
}
