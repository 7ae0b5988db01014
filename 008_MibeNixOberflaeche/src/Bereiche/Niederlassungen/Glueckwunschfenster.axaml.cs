/*
 * When the window opens, it scatters 34 randomly sized, coloured and timed rectangles above the
 * top edge of the confetti canvas. Each one falls to just below the bottom edge while drifting
 * sideways and spinning. The two-argument constructor fills the title and text fields after the
 * parameterless one loads the markup. Theme brushes are looked up under the active theme variant
 * and fall back to white when a key is missing.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Fenster für den Glückwunsch nach einer Niederlassungs­gründung, mit fallendem Konfetti.
/// </summary>
public partial class Glueckwunschfenster : Window
{
    /// <summary>
    /// One static generator shared by every instance supplies all piece sizes, colours, positions
    /// and timings.
    /// </summary>
    private static readonly Random Wuerfel = new();

    /// <summary>Erzeugt das Fenster ohne Inhalt, für die Entwurfsansicht.</summary>
    public Glueckwunschfenster() => InitializeComponent();

    /// <summary>Erzeugt den Glückwunsch mit Titel und Text.</summary>
    public Glueckwunschfenster(string titel, string text) : this()
    {
        Titelfeld.Text = titel;
        Textfeld.Text = text;
    }

    /// <summary>Hebt den Start des Konfettis ans Öffnen des Fensters.</summary>
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Called on every opening, so each showing adds a fresh batch of pieces to the canvas.
        StreueKonfetti();
    }

    /// <summary>Liefert den Pinsel eines Themenschlüssels, hell bei fehlendem Wert.</summary>
    private IBrush Pinsel(string schluessel) =>
        this.TryFindResource(schluessel, ActualThemeVariant, out var eintrag) &&
        eintrag is IBrush pinsel
            ? pinsel
            : Brushes.White;

    /// <summary>
    /// Lässt Konfettistücke vom oberen Fensterrand fallen, jedes mit
    /// versetztem Start und eigener Drehung.
    /// </summary>
    private void StreueKonfetti()
    {
        var farben = new IBrush?[]
        {
            Pinsel("PsBrushAccent"),
            Pinsel("PsBrushAccentDeep"),
            Pinsel("PsBrushFahrt"),
            Pinsel("PsBrushTextMuted"),
        };
        // A window reporting zero size still gets a width and height of 1, so pieces start at left
        // 0 to 1 and fall only to top 21.
        var breite = Math.Max(ClientSize.Width, 1);
        var hoehe = Math.Max(ClientSize.Height, 1);
        // Pieces are never removed; FillMode.Forward leaves them parked below the visible area
        // after landing.
        for (var i = 0; i < 34; i++)
        {
            var drehform = new RotateTransform();
            // Sizes are 6 to 11 wide and 6 to 15 high, because Next(n) is exclusive of n.
            var stueck = new Avalonia.Controls.Shapes.Rectangle
            {
                Width = 6 + Wuerfel.Next(6),
                Height = 6 + Wuerfel.Next(10),
                Fill = farben[Wuerfel.Next(farben.Length)],
                RadiusX = 1,
                RadiusY = 1,
                RenderTransform = drehform,
            };
            var start = Wuerfel.NextDouble() * breite;
            // Drift ranges from -60 to +60 pixels.
            var seitwaerts = (Wuerfel.NextDouble() - 0.5) * 120;
            // Each piece falls for 1.1 to 2.0 seconds, starts after 0 to 0.4 seconds, and turns
            // 180 to 539 degrees.
            var dauer = TimeSpan.FromSeconds(1.1 + Wuerfel.NextDouble() * 0.9);
            var versatz = TimeSpan.FromSeconds(Wuerfel.NextDouble() * 0.4);
            var drehung = 180 + Wuerfel.Next(360);

            Canvas.SetLeft(stueck, start);
            // This matches the first fall keyframe, so pieces stay hidden above the edge during
            // their delay.
            Canvas.SetTop(stueck, -20);
            Konfettiflaeche.Children.Add(stueck);

            // Fällt nach unten, driftet seitwärts und dreht sich, je in einer eigenen Animation.
            var fall = new Animation
            {
                Duration = dauer,
                Delay = versatz,
                FillMode = FillMode.Forward,
                Easing = new QuadraticEaseIn(),
                Children =
                {
                    new KeyFrame { Cue = new Cue(0), Setters = { new Setter(Canvas.TopProperty, -20d) } },
                    new KeyFrame { Cue = new Cue(1), Setters = { new Setter(Canvas.TopProperty, hoehe + 20d) } },
                },
            };
            // Drift has no easing, so it moves linearly while the fall accelerates quadratically.
            var drift = new Animation
            {
                Duration = dauer,
                Delay = versatz,
                FillMode = FillMode.Forward,
                Children =
                {
                    new KeyFrame { Cue = new Cue(0), Setters = { new Setter(Canvas.LeftProperty, start) } },
                    new KeyFrame { Cue = new Cue(1), Setters = { new Setter(Canvas.LeftProperty, start + seitwaerts) } },
                },
            };
            var dreh = new Animation
            {
                Duration = dauer,
                Delay = versatz,
                FillMode = FillMode.Forward,
                Children =
                {
                    new KeyFrame { Cue = new Cue(0), Setters = { new Setter(RotateTransform.AngleProperty, 0d) } },
                    new KeyFrame { Cue = new Cue(1), Setters = { new Setter(RotateTransform.AngleProperty, (double)drehung) } },
                },
            };
            // The tasks are discarded and the animations run in parallel; rotation animates the
            // RotateTransform itself, because AngleProperty belongs to it rather than to the
            // rectangle.
            _ = fall.RunAsync(stueck);
            _ = drift.RunAsync(stueck);
            _ = dreh.RunAsync(drehform);
        }
    }

    /// <summary>Schließt den Glückwunsch.</summary>
    private void AufSchliessen(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
}
