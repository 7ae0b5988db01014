using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Spedition;

/// <summary>
/// Ein Eintrag in der Teileliste des Lagerhauses: was es gibt, wie viel in der
/// Niederlassung liegt und wie teuer die Bestellung wird.
/// </summary>
public sealed partial class Teilewahl : ObservableObject
{
    public Teilewahl(Teileart art) => Art = art;

    public Teileart Art { get; }
    public Ersatzteil Teil => Art.Teil;
    public string Name => Art.Name;
    public string Bild => Art.Bild;

    public string Gewichtstext =>
        Uebersetzung.Text("{0:N0} kg je Stück", Lagerregeln.GewichtKg(Teil));

    /// <summary>Platz je Ladefläche.</summary>
    public int Fasst => Lagerregeln.JeKarte(Teil);

    /// <summary>
    /// Share of capacity for the level bar; 12 in stock with room for 8 shows as full, and zero
    /// capacity gives 0 to avoid dividing by zero.
    /// </summary>
    public double Fuellstand => Fasst > 0 ? Math.Min(1.0, (double)Bestand / Fasst) : 0;
    public string Pegeltext => Uebersetzung.Text("{0} / {1}", Bestand, Fasst);
    public bool Leer => Bestand == 0;

    public string Bestandstext =>
        Uebersetzung.Text("{0} / {1} im Lager", Bestand, Fasst);

    [ObservableProperty] private string _preistext = "";

    /// <summary>
    /// Every text and level derived from stock is notified here, since none of them store their own
    /// value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Bestandstext), nameof(Fuellstand), nameof(Pegeltext),
        nameof(Leer))]
    private int _bestand;
}
