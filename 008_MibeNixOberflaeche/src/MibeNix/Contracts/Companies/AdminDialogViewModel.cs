/*
 * Two init-only row types for display: an event line with red, yellow and green flags plus time
 * and text, and a history line pairing sub-line and change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MibeNix.Contracts.Companies;

public sealed class Fahrtereigniszeile
{
    public bool IstRot { get; init; }
    public bool IstGelb { get; init; }
    public bool IstGruen { get; init; }
    public string Wann { get; init; } = "";
    public string Zeile { get; init; } = "";
}

public sealed class Fahrtverlaufzeile
{
    public string Unterzeile { get; init; } = "";
    public string Aenderung { get; init; } = "";
}
