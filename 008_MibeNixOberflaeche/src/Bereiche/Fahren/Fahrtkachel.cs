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

    public Control? Build(object? daten)
    {
        var platz = new Decorator();
        platz.AttachedToLogicalTree += (_, _) =>
        {
            if (platz.Child is null && platz.FindLogicalAncestorOfType<FahrtAnsicht>() is { } ansicht)
                platz.Child = ansicht.BaueTeil(Teil);
        };
        return platz;
    }

    public bool Match(object? daten) => daten is MibeNix.Fahrt.FahrtViewModel;
}
