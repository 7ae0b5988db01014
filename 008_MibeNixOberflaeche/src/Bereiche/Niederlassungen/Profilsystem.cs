using Avalonia;
using Avalonia.Controls;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public static class Profilsystem
{
    /// <summary>Gibt an, ob das Programm unter Windows laeuft.</summary>
    public static bool IstWindows => OperatingSystem.IsWindows();
}

/// <summary>
/// Setzt den Wert der angehaengten Eigenschaft als Stilklasse des Elements.
/// </summary>
public sealed class Postfachart : AvaloniaObject
{
    /// <summary>
    /// This can be attached only to Control.
    /// </summary>
    public static readonly AttachedProperty<string?> ArtProperty =
        AvaloniaProperty.RegisterAttached<Postfachart, Control, string?>("Art");

    /// <summary>
    /// The old class is removed before the new one is added, so only the current value stays as a
    /// class. Null or empty only removes the previous class.
    /// </summary>
    static Postfachart() =>
        ArtProperty.Changed.AddClassHandler<Control>((element, e) => {
            var alt = e.OldValue as string;
            if (alt is { Length: > 0 }) element.Classes.Remove(alt);
            var neu = e.NewValue as string;
            if (neu is { Length: > 0 }) element.Classes.Add(neu);
        });

    public static void SetArt(Control ziel, string? wert) => ziel.SetValue(ArtProperty, wert);

    public static string? GetArt(Control ziel) => ziel.GetValue(ArtProperty);
}
