using System.Windows;
using System.Windows.Controls;

namespace MibeNix.Views;

/// <summary>
/// Hält jede Seite einmal vor, anstatt bei jedem Seitenwechsel aus dem
/// gemeinsamen Vorlageninhalt ein neues Bildschirmexemplar zu erzeugen.
/// <para>
/// <c>ContentControl</c> erzeugt bei Änderung der gebundenen Seite eine neue
/// Bildschirmansicht aus der Vorlage. Fremdinhalte blieben darum am bisherigen
/// Bildschirmexemplar hängen und standen bei einer Rückkehr leer.
/// </para>
/// <para>
/// Diese Ablage hält für jeden Seitentyp eine eigene Oberfläche vor und blendet
/// die übrigen nur aus, statt sie zu verwerfen.
/// </para>
/// </summary>
public sealed class Seitenablage : Grid
{
    public static readonly DependencyProperty SeiteProperty = DependencyProperty.Register(
        nameof(Seite), typeof(object), typeof(Seitenablage), new PropertyMetadata(null,
            (ablage, wechsel) => ((Seitenablage)ablage).Zeige(wechsel.NewValue)));

    /// <summary>
    /// Keyed by page type, so two page objects of the same type share one presenter and the later
    /// one replaces the earlier's content.
    /// </summary>
    private readonly Dictionary<Type, ContentPresenter> _gebaut = new();

    public object? Seite
    {
        get => GetValue(SeiteProperty);
        set => SetValue(SeiteProperty, value);
    }

    private void Zeige(object? seite)
    {
        // All presenters are hidden first, so at most one is ever visible.
        foreach (var vorhandene in _gebaut.Values)
        {
            vorhandene.Visibility = Visibility.Collapsed;
        }

        // A null page leaves every presenter hidden but kept, so their state survives.
        if (seite is null)
        {
            return;
        }

        if (!_gebaut.TryGetValue(seite.GetType(), out var ansicht))
        {
            ansicht = new ContentPresenter();
            _gebaut[seite.GetType()] = ansicht;
            // Presenters are only ever added, never removed, so each page type's view lives as
            // long as this control.
            Children.Add(ansicht);
        }

        // Setting Content again on the same presenter with the same object keeps the existing
        // visual tree.
        ansicht.Content = seite;
        ansicht.Visibility = Visibility.Visible;
    }
}
