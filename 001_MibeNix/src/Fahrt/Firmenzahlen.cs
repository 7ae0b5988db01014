/*
 * Tracks today's trips, kilometres and revenue for the dashboard and compares each with yesterday.
 * Uebernimm is the only method that fills it: it reads the trips once, gets today's and
 * yesterday's totals from Dashboardregeln, and sets the bindable properties. Their change
 * notifications also refresh the derived texts. Gehalt only decides whether a fourth tile is
 * shown.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Statistik;

namespace MibeNix.Fahrt;

/// <summary>
/// Die Zahlen des Führerstands: was heute bisher gelaufen ist, verglichen mit
/// gestern.
/// </summary>
public sealed partial class Firmenzahlen : ObservableObject
{
    /// <summary>
    /// The N0 format shows no decimals, so 1234.6 km is rounded to 1,235, with the group separator
    /// depending on the current culture.
    /// </summary>
    public string KmHeuteText => Uebersetzung.Text("{0:N0} km", KmHeute);
    public string ErloesHeuteText => $"{ErloesHeute:N0} {Zeichen}";

    [ObservableProperty] private int _fahrtenHeute;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KmHeuteText))] private double _kmHeute;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ErloesHeuteText))] private decimal _erloesHeute;
    /// <summary>
    /// The currency symbol is part of ErloesHeuteText, so changing it must refresh that text too.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ErloesHeuteText))] private string _zeichen = "€";

    // Ohne Gehalt drei Kacheln, vier sobald ein Gehalt steht.
    public bool ZeigeGehalt => Gehalt is not null;
    public int Kachelspalten => ZeigeGehalt ? 4 : 3;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeGehalt)), NotifyPropertyChangedFor(nameof(Kachelspalten))]
    private Gehaltstand? _gehalt;

    [ObservableProperty] private string _fahrtenVergleich = "";
    [ObservableProperty] private string _kmVergleich = "";
    [ObservableProperty] private string _erloesVergleich = "";

    [ObservableProperty] private int _fahrtenRichtung;
    [ObservableProperty] private int _kmRichtung;
    [ObservableProperty] private int _erloesRichtung;

    /// <summary>Richtet die Zahlen einmal an den Fahrten aus — heute, und
    /// gestern als Maßstab.</summary>
    public void Uebernimm(IEnumerable<Fahrtzeile> touren, System.DateTime jetzt)
    {
        // The trips are materialised once because both Heute and Gestern enumerate them.
        var liste = touren.ToList();
        var heute = Dashboardregeln.Heute(liste, jetzt);
        FahrtenHeute = heute.Fahrten;
        KmHeute = heute.Km;
        ErloesHeute = heute.Erloes;
        Zeichen = heute.Zeichen;

        var gestern = Dashboardregeln.Gestern(liste, jetzt);
        var zu = Uebersetzung.Text("zu gestern");
        FahrtenVergleich = $"{Dashboardregeln.Unterschied(heute.Fahrten, gestern.Fahrten, "")} {zu}";
        // Kilometres are doubles and are cast to decimal here; a value outside the decimal range
        // would throw an OverflowException.
        KmVergleich = $"{Dashboardregeln.Unterschied((decimal)heute.Km, (decimal)gestern.Km, "km")} {zu}";
        // Today's currency symbol serves as the unit for both days.
        ErloesVergleich = $"{Dashboardregeln.Unterschied(heute.Erloes, gestern.Erloes, heute.Zeichen)} {zu}";

        FahrtenRichtung = Dashboardregeln.Richtung(heute.Fahrten, gestern.Fahrten);
        KmRichtung = Dashboardregeln.Richtung((decimal)heute.Km, (decimal)gestern.Km);
        ErloesRichtung = Dashboardregeln.Richtung(heute.Erloes, gestern.Erloes);
    }
}
