using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Fahrt;

/// <summary>Was die Livekarte braucht: Fenster, Anhänger und Prüfung.</summary>
public interface ILivekarte
{
    /// <summary>
    /// FreiGeaendert is raised when this value changes.
    /// </summary>
    bool Frei { get; }
    event Action? FreiGeaendert;

    void OeffneFenster();

    /// <summary>
    /// Die Anhänger auf der Karte.
    /// </summary>
    ObservableCollection<Kartenanhaenger> Anhaenger { get; }

    /// <summary>
    /// sofort controls whether loading starts straight away.
    /// </summary>
    Task LadeAnhaengerAsync(SpielArt spiel, bool sofort);

    Task PruefeAsync();

    event Action? ShopGewuenscht;

    void WuenscheShop();
}
