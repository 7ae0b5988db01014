/*
 * Builds the beta-tester tab's group cards in code: a one-row, four-column grid to hold them, and
 * one card whose text and tester list come from bindings on its data context. Each card stacks a
 * header, a wrapping description, an empty notice and a list of tester cards. Fonts and brushes
 * are looked up as resources from this control, and a missing or mistyped resource gives null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Der Betatester-Tab: Gruppen als Karten in einer Reihe, darin die Tester als kleine Karten.
/// </summary>
public partial class BetatesterTeil : UserControl
{
    /// <summary>
    /// Fixed Rows 1 and Columns 4 split the width into four equal cells, so a 1000-wide grid gives
    /// each card 250.
    /// </summary>
    private static Panel ErstelleKachelRaster()
    {
        return new UniformGrid
        {
            Rows = 1,
            Columns = 4
        };
    }

    private Control ErstelleGruppenKarte()
    {
        var anzahl = new TextBlock
        {
            FontFamily = this.FindResource("PsFont") as FontFamily,
            FontSize = 12.5,
            Foreground = this.FindResource("PsBrushTextQuiet") as IBrush,
            VerticalAlignment = VerticalAlignment.Center
        };
        DockPanel.SetDock(anzahl, Dock.Right);
        anzahl.Bind(TextBlock.TextProperty, new Binding("Anzahl"));

        var titel = new TextBlock
        {
            FontFamily = this.FindResource("PsFont") as FontFamily,
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("PsBrushTextPrimary") as IBrush
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));

        // A DockPanel by default lets its last child fill the remaining space, so the count goes
        // in first (docked right) and the title last.
        var kopf = new DockPanel();
        kopf.Children.Add(anzahl);
        kopf.Children.Add(titel);

        var beschreibung = new TextBlock
        {
            FontFamily = this.FindResource("PsFont") as FontFamily,
            FontSize = 12.5,
            Foreground = this.FindResource("PsBrushTextQuiet") as IBrush,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 8)
        };
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));

        var leer = new TextBlock
        {
            FontFamily = this.FindResource("PsFont") as FontFamily,
            FontSize = 12.5,
            Foreground = this.FindResource("PsBrushTextQuiet") as IBrush,
            Text = "Niemand."
        };
        // The "Niemand." notice shows only while the bound IstLeer is true.
        leer.Bind(Visual.IsVisibleProperty, new Binding("IstLeer"));

        // The template ignores both lambda arguments, so each built tester card reads its
        // Betatesterkarte through the data context it is given.
        var karten = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Betatesterkarte>((_, _) => (Control)XamlClosure_18.BaueTesterkarte(null!))
        };
        karten.Bind(ItemsControl.ItemsSourceProperty, new Binding("Karten"));

        var inhalt = new StackPanel();
        inhalt.Children.Add(kopf);
        inhalt.Children.Add(beschreibung);
        inhalt.Children.Add(leer);
        inhalt.Children.Add(karten);

        // The right margin of 10 spaces neighbouring cards; Top alignment keeps a short card from
        // stretching to the row height.
        return new Border
        {
            Margin = new Thickness(0, 0, 10, 0),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(10),
            MinHeight = 140,
            VerticalAlignment = VerticalAlignment.Top,
            BorderThickness = new Thickness(1),
            Background = this.FindResource("PsBrushSurface") as IBrush,
            BorderBrush = this.FindResource("PsBrushBorder") as IBrush,
            Child = inhalt
        };
    }
}
