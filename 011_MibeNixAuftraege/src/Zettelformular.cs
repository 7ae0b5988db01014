/*
 * Holds the form state for one step of a slip: the driver and recipient signature fields, which
 * are assigned from outside, and the parts BaueAnkreuzliste builds, one tick box per entry of
 * Ablieferpunkte.Alle plus a remark box. Each row click and each remark edit raises Geaendert, and
 * GewaehltePunkte and Bemerkungstext read the current choices. Bemerkung stays null until
 * BaueAnkreuzliste has run, and each call of it appends a further set of boxes to Punkte.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftraege;

/* Das Formular zum Zettel: Unterschriften von Fahrer und Empfänger, beim Abgeben die Ablieferpunkte zum Ankreuzen und eine Bemerkung. */
public sealed class Zettelformular
{
    public Zettelschritt Schritt { get; }
    public Unterschriftsfeld? Fahrer { get; set; }
    public Unterschriftsfeld Empfaenger { get; set; } = null!;
    /// <summary>
    /// Ticking applies only to the Abgabe step.
    /// </summary>
    public bool Ankreuzen => Schritt == Zettelschritt.Abgabe;

    /* Die Kästchen der Ablieferpunkte. */
    public List<Ankreuzfeld> Punkte { get; } = new();

    /* Das Bemerkungsfeld unter den Ablieferpunkten. */
    public TextBox Bemerkung { get; private set; } = null!;
    public event Action? Geaendert;

    /* Die angekreuzten Ablieferpunkte. */
    public Ablieferpunkt GewaehltePunkte()
    {
        // Starts with no flags set and ORs in each ticked box, so boxes valued 1 and 4 give 5.
        // With nothing ticked it returns the default.
        Ablieferpunkt gewaehlt = default;
        foreach (Ankreuzfeld feld in Punkte)
            if (feld.Angekreuzt)
                gewaehlt |= feld.Punkt;
        return gewaehlt;
    }

    /// <summary>
    /// Before BaueAnkreuzliste runs there is no box, which gives an empty string; a remark of only
    /// whitespace also ends up empty.
    /// </summary>
    public string Bemerkungstext => Bemerkung?.Text.Trim() ?? "";

    public Zettelformular(Zettelschritt schritt)
    {
        Schritt = schritt;
    }

    /* Die Ablieferpunkte zum Ankreuzen, jeweils mit Name und Zusatz, darunter das Bemerkungsfeld. */
    public FrameworkElement BaueAnkreuzliste(FontFamily serif, FontFamily schrift, Brush tinte, Brush haar, Brush blau, Brush linie)
    {
        StackPanel liste = new();
        foreach ((Ablieferpunkt feld, string name, string zusatz) in Ablieferpunkte.Alle)
        {
            Ankreuzfeld kaestchen = new(feld, schrift, tinte, blau);
            Punkte.Add(kaestchen);

            TextBlock titel = new()
            {
                FontFamily = serif, FontSize = 12, Foreground = tinte, TextWrapping = TextWrapping.Wrap,
            };
            titel.Inlines.Add(new Run(name));
            titel.Inlines.Add(new LineBreak());
            titel.Inlines.Add(new Run(zusatz) { FontSize = 10, Foreground = haar });

            /* Transparenter Hintergrund, damit die ganze Zeile den Klick fängt. */
            Grid zeile = new() { Margin = new Thickness(0, 0, 0, 5), Cursor = Cursors.Hand, Background = Brushes.Transparent };
            zeile.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            zeile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(titel, 1);
            zeile.Children.Add(kaestchen);
            zeile.Children.Add(titel);
            // A click anywhere on the row toggles the box. Handled keeps the click from bubbling
            // to enclosing elements.
            zeile.MouseLeftButtonDown += (_, e) =>
            {
                kaestchen.Angekreuzt = !kaestchen.Angekreuzt;
                Geaendert?.Invoke();
                e.Handled = true;
            };
            liste.Children.Add(zeile);
        }

        /* Die Bemerkung. */
        TextBox bemerkung = new()
        {
            FontFamily = schrift, FontSize = 15, Foreground = blau, CaretBrush = blau,
            Background = Brushes.Transparent, BorderBrush = linie, BorderThickness = new Thickness(0, 0, 0, 0.8),
            Padding = new Thickness(0, 2, 0, 2), Margin = new Thickness(0, 6, 0, 0), MinHeight = 46,
            AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        Bemerkung = bemerkung;
        // Fires on each text change, so listeners hear every keystroke.
        Bemerkung.TextChanged += (_, _) => Geaendert?.Invoke();
        liste.Children.Add(Bemerkung);
        return liste;
    }
}

/// <summary>
/// Which part of the slip the form is for; Ankreuzen is true only for Abgabe.
/// </summary>
public enum Zettelschritt { Annahme, Abgabe }
