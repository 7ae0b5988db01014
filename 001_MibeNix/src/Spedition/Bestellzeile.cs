/*
 * Wraps one parts order as a bindable list row. Most properties read straight through to the
 * wrapped order and raise no change events. Status text, progress and bar text are copied into
 * observable fields by Tick: once in the constructor, then again whenever Tick is called with a
 * new time.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Spedition;

/// <summary>Ein Eintrag in der Liste der Bestellungen unter Betrieb.</summary>
public sealed partial class Bestellzeile : ObservableObject
{
    public Bestellzeile(Teilebestellung vertrag)
    {
        Vertrag = vertrag;
        Tick(DateTime.UtcNow);
    }

    public Teilebestellung Vertrag { get; }
    public bool Abbrechbar { get; init; }

    public Firmenart Art { get; init; }

    public bool Busherkunft => Art == Firmenart.Bus;

    public string Firmenschild =>
        Busherkunft ? Uebersetzung.Text("Bus") : Uebersetzung.Text("Spedition");
    public int Id => Vertrag.Id;
    public string Bild => Vertrag.Bild;
    public string Mengentext => Vertrag.Mengentext;
    public string Niederlassung => Vertrag.Niederlassung;
    public string Gewichtstext => Vertrag.Gewichtstext;
    public string Fahrauftrag => Vertrag.Fahrauftrag;
    public bool ZeigeFahrauftrag => Vertrag.ZeigeFahrauftrag;

    public string Frachttext => Vertrag.Frachttext;
    public string Kostentext => Vertrag.Kostentext;
    public decimal Kosten => Vertrag.Kosten;
    public bool Offen => Vertrag.Offen;
    /// <summary>
    /// The cancel button shows only for an open order in a row created with Abbrechbar set;
    /// Abbrechbar is false unless set.
    /// </summary>
    public bool ZeigeAbbrechen => Offen && Abbrechbar;
    public bool MitBalken => Vertrag.Offen && Vertrag.FertigUm is not null;

    /// <summary>
    /// Read against the clock on each access, so it becomes false once FertigUm passes; a missing
    /// FertigUm also gives false.
    /// </summary>
    public bool Laeuft => Vertrag.FertigUm is { } s && s > DateTime.UtcNow;

    [ObservableProperty] private string _zustandstext = "";
    [ObservableProperty] private double _fortschritt;
    [ObservableProperty] private string _balkentext = "";

    public void Tick(DateTime jetzt)
    {
        Zustandstext = Vertrag.Zustandstext;
        Fortschritt = Vertrag.Fortschritt(jetzt);
        Balkentext = Vertrag.Balkentext(jetzt);
    }
}
