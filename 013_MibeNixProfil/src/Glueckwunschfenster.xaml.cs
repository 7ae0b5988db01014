/*
 * Shows a congratulation dialog whose title and text the caller sets, and each time the window
 * loads it drops 34 confetti rectangles across the Konfettiflaeche canvas. Loading calls
 * StreueKonfetti, which gives each piece a random size, colour, start point, sideways drift,
 * duration, delay and spin, then starts three animations on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MibeNix.Profil;

/// <summary>
/// Das Glueckwunschfenster: Konfetti bei jedem Oeffnen, Titel und Text
/// schreibt der Aufrufer. Es traegt nur den Bildschirm.
/// </summary>
public partial class Glueckwunschfenster
{
    /// <summary>
    /// One static Random serves every window instance.
    /// </summary>
    private static readonly Random Wuerfel = new();

    /// <param name="titel">Der grosse Titel.</param>
    /// <param name="text">Der erklaerende Text darunter.</param>
    public Glueckwunschfenster(string titel, string text)
    {
        InitializeComponent();
        Titelfeld.Text = titel;
        Textfeld.Text = text;
    }

    private void Fenster_Loaded(object sender, RoutedEventArgs e) => StreueKonfetti();

    /// <summary>
    /// Wirft eine Handvoll kleiner Rechtecke von oben nach unten, jedes mit eigener
    /// Geschwindigkeit, Verzoegerung, Seitenwind und Drehung — die Farben kommen aus den
    /// Stilen des Programms.
    /// </summary>
    private void StreueKonfetti()
    {
        // The colours come from program resources by key; FindResource throws if a key is missing.
        Brush[] farben =
        [
            (Brush)FindResource("PsBrushAccent"),
            (Brush)FindResource("PsBrushAccentDeep"),
            (Brush)FindResource("PsBrushFahrt"),
            (Brush)FindResource("PsBrushTextMuted")
        ];
        const int stuecke = 34;
        for (var i = 0; i < stuecke; i++)
        {
            // Next(6) yields 0 to 5, so widths run 6 to 11 and heights 6 to 15.
            var breite = 6 + Wuerfel.Next(6);
            var hoehe = 6 + Wuerfel.Next(10);
            var stueck = new Rectangle
            {
                Width = breite,
                Height = hoehe,
                Fill = farben[Wuerfel.Next(farben.Length)],
                RadiusX = 1,
                RadiusY = 1,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
            var startX = Wuerfel.NextDouble() * Konfettiflaeche.Width;
            // Drift lies between -60 and +60 pixels.
            var seitenwind = (Wuerfel.NextDouble() - 0.5) * 120;
            // Falls last 1.1 to 2.0 seconds, starting after 0 to 0.4 seconds.
            var dauer = TimeSpan.FromSeconds(1.1 + Wuerfel.NextDouble() * 0.9);
            var verzoegerung = TimeSpan.FromSeconds(Wuerfel.NextDouble() * 0.4);
            // Spin runs from 180 to 539 degrees.
            var drehung = 180 + Wuerfel.Next(360);

            // Rotation comes before translation, so each piece spins about its own centre while it
            // drifts.
            var gruppe = new TransformGroup();
            var drehen = new RotateTransform();
            var schieben = new TranslateTransform();
            gruppe.Children.Add(drehen);
            gruppe.Children.Add(schieben);
            stueck.RenderTransform = gruppe;

            Canvas.SetLeft(stueck, startX);
            Canvas.SetTop(stueck, -20);
            Konfettiflaeche.Children.Add(stueck);

            // The fall runs from 20 pixels above the canvas to 20 below it, so pieces enter and
            // leave out of sight; EaseIn makes them speed up like falling objects.
            var fall = new DoubleAnimation(-20, Konfettiflaeche.Height + 20, dauer)
            {
                BeginTime = verzoegerung,
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
            };
            // Drift and spin share the fall's duration and delay, so all three motions end
            // together.
            var driften = new DoubleAnimation(0, seitenwind, dauer) { BeginTime = verzoegerung };
            var wirbeln = new DoubleAnimation(0, drehung, dauer) { BeginTime = verzoegerung };
            stueck.BeginAnimation(Canvas.TopProperty, fall);
            schieben.BeginAnimation(TranslateTransform.XProperty, driften);
            drehen.BeginAnimation(RotateTransform.AngleProperty, wirbeln);
        }
    }

    private void Schliessen_Click(object sender, RoutedEventArgs e) => Close();
}
