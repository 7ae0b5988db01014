/*
 * Builds the clickable parts of a paper slip for one step and reads back what was entered.
 * Ankreuzfeld stores its checked state only in the opacity of its checkmark glyph. Zettelformular
 * fills its Punkte list and creates its Bemerkung box only when BaueAnkreuzliste is called. That
 * call makes one clickable row per entry of Ablieferpunkte.Alle, and every toggle or text edit
 * raises Geaendert. GewaehltePunkte folds the checked rows into one flags value. Vorlagen only
 * loads its XAML data templates.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Auftraege;
using MibeNix.Contracts;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

/// <summary>
/// Die Datenvorlagen des Auftragsbereichs: das Auftragsmodell wird in der Auftragsansicht gezeigt.
/// </summary>
public partial class Vorlagen : Avalonia.Controls.Templates.DataTemplates
{
    public Vorlagen()
    {
        AvaloniaXamlLoader.Load(this);
    }
}

/// <summary>
/// Ein Ankreuzfeld auf dem Papierzettel: Tinten-Quadrat mit Haken.
/// </summary>
public sealed class Ankreuzfeld : Border
{
    private readonly TextBlock _haken;

    public Ankreuzfeld(Ablieferpunkt punkt, FontFamily schrift, IBrush tinte, IBrush blau)
    {
        Punkt = punkt;
        Width = 13;
        Height = 13;
        Margin = new Avalonia.Thickness(0, 2, 8, 0);
        BorderBrush = tinte;
        BorderThickness = new Avalonia.Thickness(1);
        Background = Brushes.Transparent;
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;

        // The glyph starts at opacity 0, so every new field is unchecked; the top margin of -3
        // lifts it inside the 13-unit square.
        var haken = new TextBlock
        {
            Text = "✓",
            FontFamily = schrift,
            FontSize = 13,
            Foreground = blau,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Margin = new Avalonia.Thickness(0, -3, 0, 0),
            Opacity = 0,
        };
        _haken = haken;
        Child = haken;
    }

    public Ablieferpunkt Punkt { get; }

    /// <summary>
    /// There is no separate field for this state: any opacity above zero counts as checked, and the
    /// setter writes 1 or 0.
    /// </summary>
    public bool Angekreuzt
    {
        get => _haken.Opacity > 0;
        set => _haken.Opacity = value ? 1 : 0;
    }
}

/// <summary>
/// Der Papierzettel eines Schritts: Unterschriftsfelder, Ankreuzliste und freie Bemerkungszeile.
/// </summary>
public sealed class Zettelformular
{
    public Zettelformular(Zettelschritt schritt)
    {
        Schritt = schritt;
    }

    public Zettelschritt Schritt { get; }

    /// <summary>Das Unterschriftsfeld des Fahrers.</summary>
    public Unterschriftsfeld Fahrer { get; set; }

    /// <summary>Das Unterschriftsfeld des Empfängers.</summary>
    public Unterschriftsfeld Empfaenger { get; set; }

    /// <summary>Ob der Zettel angekreuzt wird: nur beim Schritt Abgabe.</summary>
    public bool Ankreuzen => Schritt == Zettelschritt.Abgabe;

    /// <summary>Die Ankreuzfelder der Liste.</summary>
    public List<Ankreuzfeld> Punkte { get; } = [];

    /// <summary>Freie Bemerkungszeile unter der Ankreuzliste.</summary>
    public TextBox Bemerkung { get; private set; }

    /// <summary>
    /// Raised without arguments after every row toggle and every change to the note's text;
    /// listeners read the current state back through GewaehltePunkte and Bemerkungstext.
    /// </summary>
    public event Action Geaendert;

    /// <summary>Was beim Ankreuzen herauskommt: alle angehakten Punkte einmal zusammengefaltet.</summary>
    public Ablieferpunkt GewaehltePunkte()
    {
        // The fold starts from Keine, so with nothing checked the result is Keine, and with rows A
        // and B checked it is A | B. Because OR is idempotent, a point held by two fields still
        // counts once.
        var punkte = Ablieferpunkt.Keine;
        foreach (var kreuz in Punkte)
        {
            if (kreuz.Angekreuzt)
            {
                punkte |= kreuz.Punkt;
            }
        }
        return punkte;
    }

    /// <summary>Was die freie Zeile unten trägt, ohne Leerraum am Rand.</summary>
    public string Bemerkungstext => Bemerkung?.Text?.Trim() ?? "";

    /// <summary>Die Ankreuzliste: je Punkt Feld, Name und Lesart, die ganze Zeile anklickbar; darunter die Bemerkungszeile.</summary>
    public Control BaueAnkreuzliste(FontFamily serif, FontFamily schrift, IBrush tinte, IBrush haar, IBrush blau, IBrush linie)
    {
        var liste = new StackPanel();
        // Each call appends new fields to Punkte without clearing it, so fields from an earlier
        // call stay in the list and still count in GewaehltePunkte.
        foreach (var (punkt, name, lesart) in Ablieferpunkte.Alle)
        {
            var feld = new Ankreuzfeld(punkt, schrift, tinte, blau);
            Punkte.Add(feld);

            var worte = new TextBlock
            {
                FontFamily = serif,
                FontSize = 12,
                Foreground = tinte,
                TextWrapping = TextWrapping.Wrap,
            };
            worte.Inlines.Add(new Avalonia.Controls.Documents.Run(name));
            worte.Inlines.Add(new Avalonia.Controls.Documents.LineBreak());
            worte.Inlines.Add(new Avalonia.Controls.Documents.Run(lesart) { FontSize = 10, Foreground = haar });
            Grid.SetColumn(worte, 1);

            // Column 0 sizes to the box and column 1 takes the rest for the wrapping text. The
            // transparent background makes the gaps between them hit-testable, so a press anywhere
            // in the row reaches the handler.
            var zeile = new Grid
            {
                ColumnDefinitions = new Avalonia.Controls.ColumnDefinitions("Auto,*"),
                Margin = new Avalonia.Thickness(0, 0, 0, 5),
                Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
                Background = Brushes.Transparent,
                Children = { feld, worte },
            };
            // Any pointer button toggles the field; marking the press handled keeps it from
            // reaching parent controls.
            zeile.PointerPressed += (_, e) =>
            {
                feld.Angekreuzt = !feld.Angekreuzt;
                Geaendert?.Invoke();
                e.Handled = true;
            };
            liste.Children.Add(zeile);
        }

        // Until this assignment Bemerkung is null and Bemerkungstext returns an empty string. Only
        // the bottom border is drawn, 0.8 thick, so the box looks like a ruled line, and
        // AcceptsReturn allows line breaks in the note.
        Bemerkung = new TextBox
        {
            FontFamily = schrift,
            FontSize = 15,
            Foreground = blau,
            CaretBrush = blau,
            Background = Brushes.Transparent,
            BorderBrush = linie,
            BorderThickness = new Avalonia.Thickness(0, 0, 0, 0.8),
            Padding = new Avalonia.Thickness(0, 2),
            Margin = new Avalonia.Thickness(0, 6, 0, 0),
            MinHeight = 46,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
        };
        Bemerkung.TextChanged += (_, _) => Geaendert?.Invoke();
        liste.Children.Add(Bemerkung);
        return liste;
    }
}
