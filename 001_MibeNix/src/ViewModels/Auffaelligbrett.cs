/*
 * Turns findings into cards and shows them on a board. Verteile wraps each finding in a card with
 * the current Ich, works out the counters from all cards and then calls Zeige. Zeige puts the
 * cards that match Filter into Karten and sorts them by severity. Changing Filter runs Zeige
 * again. Each card that is shown gets a PropertyChanged handler, so ticking a card updates
 * Auswahlzahl and HatAuswahl. Ich should be set before Verteile, because the cards and the Meine
 * filter read it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Das Auffälligkeitenbrett: alle Hinweise als Karten, mit Filter-Chips,
/// Zählern und einer Auswahl offener Karten.
/// </summary>
public sealed partial class Auffaelligbrett : ObservableObject
{
    /// <summary>Die zur Zeit sichtbaren Karten.</summary>
    public ObservableCollection<Auffaelligkarte> Karten { get; } = [];

    /// <summary>Alle Karten aus der letzten Verteilung.</summary>
    public IReadOnlyList<Auffaelligkarte> Alle { get; private set; } = Array.Empty<Auffaelligkarte>();

    /// <summary>
    /// These counters are set only in Verteile and come from all cards, so they stay the same
    /// whatever Filter is.
    /// </summary>
    [ObservableProperty] private int _offen;
    [ObservableProperty] private int _rot;
    [ObservableProperty] private int _inOrdnung;
    [ObservableProperty] private int _papierkorb;
    /// <summary>
    /// A filter change also refreshes the chip states and the empty text.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Filterchips), nameof(Leertext))]
    private Auffaelligfilter _filter;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NichtLeer))]
    private bool _leer;

    /// <summary>Die Kennung der Person am Gerät.</summary>
    public int Ich { get; set; }

    /// <summary>
    /// Holds the count of Auswahl, so only cards that are both ticked and open and that sit in
    /// Karten are counted.
    /// </summary>
    [ObservableProperty] private int _auswahlzahl;
    public bool HatAuswahl => Auswahlzahl > 0;

    /// <summary>Die angekreuzten und noch offenen Karten.</summary>
    public IReadOnlyList<Auffaelligkarte> Auswahl => [.. Karten.Where(karte => karte.Gewaehlt && karte.IstOffen)];

    /// <summary>Kreuzt alle sichtbaren offenen Hinweise an.</summary>
    public void WaehleAlleSichtbaren()
    {
        foreach (var karte in Karten.Where(karte => karte.IstOffen)) karte.Gewaehlt = true;
    }

    /// <summary>Löst das Ankreuzen aller Karten.</summary>
    public void LoeseAuswahl()
    {
        // Unticks every card in Alle, including cards hidden by the current filter.
        foreach (var karte in Alle) karte.Gewaehlt = false;
    }

    private void ZaehleAuswahl() => Auswahlzahl = Auswahl.Count;

    /// <summary>
    /// Runs only when the generated setter sees a different value, so setting the same filter again
    /// does not rebuild the list.
    /// </summary>
    partial void OnFilterChanged(Auffaelligfilter value) => Zeige();

    partial void OnAuswahlzahlChanged(int value) => OnPropertyChanged(nameof(HatAuswahl));

    /// <summary>Die Filter-Chips samt ihrem Auswahlzustand.</summary>
    public IReadOnlyList<Auffaelligfilterchip> Filterchips =>
    [
        new(Auffaelligfilter.Offen,     "Offen",           Filter == Auffaelligfilter.Offen),
        new(Auffaelligfilter.Rot,       "Nur rot",         Filter == Auffaelligfilter.Rot),
        new(Auffaelligfilter.Bot,       "Nur Bot-Verdacht", Filter == Auffaelligfilter.Bot),
        new(Auffaelligfilter.Meine,     "Meine",           Filter == Auffaelligfilter.Meine),
        new(Auffaelligfilter.Erledigt,  "Erledigt",        Filter == Auffaelligfilter.Erledigt),
    ];

    public bool NichtLeer => !Leer;

    /// <summary>Der Text, wenn keine Karte sichtbar ist.</summary>
    public string Leertext => Filter == default
        ? "Hier ist nichts. Alles geprüft."
        : "Hier ist nichts.";

    /// <summary>Verteilt die Hinweise auf die Karten und zählt sie.</summary>
    public void Verteile(IEnumerable<Auffaellig> faelle)
    {
        Alle = [.. faelle.Select(fall => new Auffaelligkarte(fall, Ich))];
        var offen = Alle.Where(karte => karte.IstOffen).ToList();
        Offen = offen.Count;
        Rot = offen.Count(karte => karte.IstRot);
        // Counts cards whose finding has the Erledigt state, while the Erledigt filter uses
        // IstErledigt instead.
        InOrdnung = Alle.Count(karte => karte.Fall.Stand == Auffaelligstand.Erledigt);
        Papierkorb = Alle.Count(karte => karte.IstPapierkorb);
        Zeige();
    }

    /// <summary>Zeigt die dem Filter entsprechenden Karten, Schwere zuerst.</summary>
    private void Zeige()
    {
        // Any other filter value, Offen included, falls through to all open cards.
        IEnumerable<Auffaelligkarte> auswahl = Filter switch
        {
            Auffaelligfilter.Erledigt => Alle.Where(karte => karte.IstErledigt),
            Auffaelligfilter.Rot => Alle.Where(karte => karte.IstOffen && karte.IstRot),
            Auffaelligfilter.Bot => Alle.Where(karte => karte.IstOffen && karte.HatBot),
            Auffaelligfilter.Meine => Alle.Where(karte => karte.IstOffen && karte.Fall.BearbeiterId == Ich),
            _ => Alle.Where(karte => karte.IstOffen),
        };
        Karten.Clear();
        // For example, cards with (severity 3, Id 5), (3, 9) and (1, 12) are shown as Id 9, Id 5,
        // Id 12.
        foreach (var karte in auswahl.OrderByDescending(karte => karte.Schwere).ThenByDescending(karte => karte.Id))
        {
            // Removing the handler before adding it means a card shown by several Zeige calls
            // still has only one handler.
            karte.PropertyChanged -= BeiKarte;
            karte.PropertyChanged += BeiKarte;
            Karten.Add(karte);
        }
        Leer = Karten.Count == 0;
        // The tick count is worked out again because cards that are no longer shown drop out of
        // Auswahl.
        ZaehleAuswahl();
    }

    private void BeiKarte(object? absender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Auffaelligkarte.Gewaehlt)) ZaehleAuswahl();
    }
}
