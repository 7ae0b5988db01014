using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.LogicalTree;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Die Vorlage einer Kachel der Fahrtansicht: die Kachel selbst baut die Ansicht, in der sie steht,
/// sobald sie dort angekommen ist (ihre Themen und Pinsel liegen erst dort).
/// </summary>
public sealed class Fahrtkachel : IDataTemplate
{
    /// <summary>Welche Kachel: Tempo, Tank, Zustand, Fahrzeug, Auftrag oder Dispo.</summary>
    public string Teil { get; set; } = "";

    /// <summary>Die Ansicht, für die sie zuletzt gebaut hat: im abgetrennten Fahrtfenster steht die Kachel nicht mehr unter ihr.</summary>
    private FahrtAnsicht? _ansicht;

    public Control? Build(object? daten)
    {
        var platz = new Decorator();
        platz.AttachedToLogicalTree += (_, _) =>
        {
            if (platz.Child is null && (platz.FindLogicalAncestorOfType<FahrtAnsicht>() ?? _ansicht) is { } ansicht)
            {
                _ansicht = ansicht;
                platz.Child = ansicht.BaueTeil(Teil);
            }
        };
        return platz;
    }

    public bool Match(object? daten) => daten is MibeNix.Fahrt.FahrtViewModel;
}
