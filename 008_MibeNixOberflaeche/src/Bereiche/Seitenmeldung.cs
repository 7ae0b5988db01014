/*
 * Registers pages, windows and background services in a dependency-injection collection as
 * singleton descriptor records. Each record holds a delegate that resolves or shows the real
 * object only when called, so any type it resolves must be registered separately.
 */
#region

using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.ViewModels;

#endregion

namespace MibeNix.Oberflaeche.Bereiche;

/// <summary>
/// Seite pairs a target enum value with a view-model factory and an optional start callback for the
/// built instance.
/// </summary>
public sealed record Seite(Enum Ziel, Func<IServiceProvider, ObservableObject> Baue,
    Func<ObservableObject, Task>? Starte = null);

public sealed record Fenster(Fensterart Art, Func<IServiceProvider, Object?, Task> Zeige);

public sealed record Hintergrund(Func<IServiceProvider, Object> Starte);

public static class Seitenmeldung
{
    /// <summary>
    /// Both public overloads cast their enum to Enum so Bereich and Zugang targets share one record
    /// type.
    /// </summary>
    public static IServiceCollection MeldeSeite<T>(this IServiceCollection dienste, Bereich bereich,
        Func<T, Task>? starte = null) where T : ObservableObject
    {
        return dienste.MeldeSeite((Enum)bereich, starte);
    }

    public static IServiceCollection MeldeSeite<T>(this IServiceCollection dienste, Zugang zugang,
        Func<T, Task>? starte = null) where T : ObservableObject
    {
        return dienste.MeldeSeite((Enum)zugang, starte);
    }

    public static IServiceCollection MeldeHintergrund<T>(this IServiceCollection dienste) where T : class
    {
        return dienste.AddSingleton(new Hintergrund(anbieter => anbieter.GetRequiredService<T>()));
    }

    public static IServiceCollection MeldeFenster(this IServiceCollection dienste, Fensterart art,
        Func<IServiceProvider, Object?, Task> zeige)
    {
        return dienste.AddSingleton(new Fenster(art, zeige));
    }

    // Intern, um Ziel und ViewModel im Container zu verdrahten
    private static IServiceCollection MeldeSeite<T>(this IServiceCollection dienste, Enum ziel,
        Func<T, Task>? starte) where T : ObservableObject
    {
        // The typed callback is wrapped to cast the instance back to T; a null callback stays
        // null.
        return dienste.AddSingleton(new Seite(ziel, anbieter => anbieter.GetRequiredService<T>(),
            starte == null ? null : seite => starte((T)seite)));
    }
}
