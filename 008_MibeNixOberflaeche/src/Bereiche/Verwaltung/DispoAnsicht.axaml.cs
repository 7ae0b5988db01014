using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>
/// Die Dispo-Ansicht.
/// </summary>
public partial class DispoAnsicht : UserControl
{
    public DispoAnsicht()
    {
        InitializeComponent();
        // Tunnel routing runs this before the inner ScrollViewer sees the wheel, so it can take
        // over the scrolling.
        AddHandler(PointerWheelChangedEvent, KetteRollen, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Scrollrad über einer Kette (ScrollViewer mit der Klasse <c>kette</c>):
    /// mit Shift rollt das vertikale Rad die Kette quer durch, sonst rollt der
    /// horizontale Anteil die Kette und der vertikale Anteil den umgebenden Scroller.
    /// </summary>
    private void KetteRollen(object? sender, PointerWheelEventArgs e)
    {
        var quelle = e.Source as Visual;
        if (quelle is null)
        {
            return;
        }
        if (quelle.FindAncestorOfType<ScrollViewer>(includeSelf: true) is not { } kette ||
            !kette.Classes.Contains("kette"))
        {
            return;
        }

        // Marking the event handled stops the chain's own ScrollViewer from scrolling as well, so
        // all wheel movement over a chain happens here.
        e.Handled = true;
        // With Shift, one wheel notch (Delta.Y = 1) moves the chain 120 pixels back instead of 50.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Shift))
        {
            // Verschiebung mit Shift: durchrollen der Kette in die Quer
            kette.Offset = kette.Offset.WithX(kette.Offset.X - e.Delta.Y * 120);
            return;
        }

        if (e.Delta.X != 0)
        {
            kette.Offset = kette.Offset.WithX(kette.Offset.X - e.Delta.X * 50);
        }

        // Das vertikale Rad rollt den umgebenden Scroller.
        if (e.Delta.Y != 0 && kette.FindAncestorOfType<ScrollViewer>() is { } rand)
        {
            // The search starts above the chain itself, so this finds the enclosing scroller.
            rand.Offset = rand.Offset.WithY(rand.Offset.Y - e.Delta.Y * 50);
        }
    }

    private void KarteGeklickt(object? sender, PointerReleasedEventArgs e)
    {
        if (e.InitialPressMouseButton != MouseButton.Left)
        {
            return;
        }

        if (sender is Control { DataContext: Marktkarte karte }
            && DataContext is DispoViewModel ansicht)
        {
            ansicht.OeffneKarteCommand.Execute(karte);
        }
    }

    private void KetteGewachsen(object? sender, ScrollChangedEventArgs e)
    {
        if (sender is ScrollViewer kette
            && e.ExtentDelta.X != 0)
        {
            // Only width changes jump to the end; plain scrolling leaves the extent alone. With an
            // extent of 300 and a viewport of 500, the offset stays at 0.
            kette.Offset = kette.Offset.WithX(Math.Max(0, kette.Extent.Width - kette.Viewport.Width));
        }
    }
}
