using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Der Ort, an dem Teile einer Ansicht in Code gebaut werden: Ressourcen suchen von ihm aus nach oben,
/// und er gibt die Ansicht selbst heraus.
/// </summary>
public sealed class Bauort(StyledElement ort) : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget
{
    /// <summary>Die Ansicht, ihre Vorfahren und zuletzt die Anwendung: dort liegen Themen und Pinsel.</summary>
    public IEnumerable<object> Parents
    {
        get
        {
            for (StyledElement? stufe = ort; stufe is not null; stufe = stufe.Parent)
                yield return stufe;
            if (Application.Current is { } anwendung)
                yield return anwendung;
        }
    }

    public object TargetObject => ort;

    public object TargetProperty => StyledElement.ThemeProperty;

    public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : art.IsInstanceOfType(ort) ? ort : null;
}
