using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MibeNix.Fahrt;

/// <summary>
/// Ein einstellbarer Teil der Navi-Anzeige.
/// </summary>
public sealed partial class Naviteil : ObservableObject
{
    /// <summary>
    /// Bemerkt Änderungen.
    /// </summary>
    private readonly Action geaendert;

    /// <summary>
    /// Baut das Teil.
    /// </summary>
    /// <param name="schluessel">Unter welchem Namen es im Telemetrie-Modell steht.</param>
    /// <param name="name">Der angezeigte Name.</param>
    /// <param name="an">Ob es gerade angezeigt wird.</param>
    /// <param name="geaendert">Bemerkt Änderungen.</param>
    public Naviteil(string schluessel, string name, bool an, Action geaendert)
    {
        // The callback is stored without a check and runs on every change of An, so a null value
        // fails only at the first change.
        this.geaendert = geaendert;
        this.Schluessel = schluessel;
        this.Name = name;
        // Sets the field, not the generated An property, so building the part never calls
        // OnAnChanged or the callback; only later changes report.
        this.an = an;
    }

    /// <summary>
    /// Unter welchem Namen es im Telemetrie-Modell steht.
    /// </summary>
    public string Schluessel { get; }

    /// <summary>
    /// Der angezeigte Name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Ob es gerade angezeigt wird.
    /// </summary>
    [ObservableProperty]
    private bool an;

    /// <summary>
    /// Bemerkt, dass die Auswahl geändert wurde.
    /// </summary>
    /// <param name="value">Ob es angezeigt wird.</param>
    partial void OnAnChanged(bool value) => this.geaendert();
}
