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
    public IEnumerable<object> Parents => Application.Current is { } app ? [ort, app] : [ort];

    public object TargetObject => ort;

    public object TargetProperty => StyledElement.ThemeProperty;

    public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : art.IsInstanceOfType(ort) ? ort : null;
}
