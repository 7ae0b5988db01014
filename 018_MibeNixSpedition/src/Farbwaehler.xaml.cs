/*
 * A colour picker control whose Farbe dependency property holds a "#RRGGBB" string and binds
 * two-way by default, while the control keeps its own hue, saturation and brightness in three
 * fields. Outside changes go through AufFarbe into UebernimmVonAussen, which parses the string,
 * converts it to HSV and redraws. Clicks and drags on the field or the hue strip, and clicks on
 * presets, change those HSV fields, redraw and write back through Melde. Melde raises _stellt
 * around the write so the change callback does not re-parse the colour it just produced, which
 * would reset the hue to 0 for greys. Two drag flags are set on press and cleared on release, on
 * leave, or on a move without the left button.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MibeNix.Spedition;

/// <summary>
/// Farbenwahl: ein Schalter zeigt die gewählte Farbe, auf einen Klick
/// klappt ein Feld mit Farbfläche, Farbton, Hex-Anzeige und Fertigfarben auf.
/// </summary>
public partial class Farbwaehler
{
    /// <summary>
    /// The default "#C8C8C8" is the same grey Lies falls back to.
    /// </summary>
    public static readonly DependencyProperty FarbeProperty = DependencyProperty.Register(
        nameof(Farbe), typeof(string), typeof(Farbwaehler),
        new FrameworkPropertyMetadata("#C8C8C8", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            AufFarbe));

    private static readonly string[] Fertigfarben =
    [
        "#32C8C8", "#4ADE80", "#FFD93D", "#F0A030", "#F05A5A", "#E060C0",
        "#8A7BFF", "#5B8DEF", "#3ECFCF", "#9AE66E", "#C8C8C8", "#7A8A96",
    ];

    // Solange die Farbe von hier aus gesetzt wird, soll die Änderung
    // nicht wieder über AufFarbe zurückkommen.
    private bool _stellt;
    /// <summary>
    /// _ton is in degrees from 0 to 360, and the other two are fractions from 0 to 1; a new picker
    /// starts at full saturation and brightness.
    /// </summary>
    private double _ton;
    private double _saettigung = 1;
    private double _helligkeit = 1;
    /// <summary>
    /// At most one drag runs at a time, so only the flag set by the last press routes the mouse
    /// moves.
    /// </summary>
    private bool _ziehtFlaeche;
    private bool _ziehtRegenbogen;

    public Farbwaehler()
    {
        InitializeComponent();
        Vorschlaege.ItemsSource = Fertigfarben;
        // WPF does not call AufFarbe for a default value, so the initial colour is applied here by
        // hand.
        UebernimmVonAussen(Farbe);
    }

    public string Farbe
    {
        get => (string)GetValue(FarbeProperty);
        set => SetValue(FarbeProperty, value);
    }

    private static void AufFarbe(DependencyObject ziel, DependencyPropertyChangedEventArgs e)
    {
        if (ziel is Farbwaehler w && !w._stellt)
        {
            w.UebernimmVonAussen(e.NewValue as string);
        }
    }

    private void UebernimmVonAussen(string? hex)
    {
        var farbe = Lies(hex);
        // All three HSV fields are overwritten, so a hue the user had chosen is lost if the new
        // colour is grey.
        ZuHsv(farbe, out _ton, out _saettigung, out _helligkeit);
        Zeichne(farbe);
    }

    private void Knopf_Geklickt(object sender, MouseButtonEventArgs e)
    {
        if (!IsEnabled) return;
        // Each click toggles the panel open or shut.
        Tafel.IsOpen = !Tafel.IsOpen;
        if (Tafel.IsOpen)
        {
            // Zeichnen erst, wenn die Tafel steht — dann ist die Breite da.
            Dispatcher.BeginInvoke(() => Zeichne(Aktuell()));
        }
    }

    private void Flaeche_Gedrueckt(object sender, MouseButtonEventArgs e)
    {
        _ziehtFlaeche = true;
        e.Handled = true;
        SetzeAusFlaeche(e.GetPosition(Flaeche));
    }

    private void Tafel_Bewegt(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            // Die Maustaste kam außerhalb des Feldes hoch — dann ziehen wir nicht weiter.
            _ziehtFlaeche = false;
            _ziehtRegenbogen = false;
            return;
        }
        if (_ziehtFlaeche) SetzeAusFlaeche(e.GetPosition(Flaeche));
        else if (_ziehtRegenbogen) SetzeAusRegenbogen(e.GetPosition(Regenbogen));
    }

    private void Tafel_Losgelassen(object sender, MouseButtonEventArgs e) => Hoerauf();

    private void Tafel_Verlassen(object sender, MouseEventArgs e) => Hoerauf();

    private void Hoerauf()
    {
        _ziehtFlaeche = false;
        _ziehtRegenbogen = false;
    }

    private void Regenbogen_Gedrueckt(object sender, MouseButtonEventArgs e)
    {
        _ziehtRegenbogen = true;
        e.Handled = true;
        SetzeAusRegenbogen(e.GetPosition(Regenbogen));
    }

    private void Vorschlag_Geklickt(object sender, MouseButtonEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not string hex) return;
        UebernimmVonAussen(hex);
        Melde(Aktuell());
    }

    private void SetzeAusFlaeche(Point punkt)
    {
        // The floor of 1 avoids dividing by zero before layout; with a 200 by 200 field, a press
        // at (50, 150) gives saturation 0.25 and brightness 0.25.
        var breite = Math.Max(1, Flaeche.ActualWidth);
        var hoehe = Math.Max(1, Flaeche.ActualHeight);
        _saettigung = Math.Clamp(punkt.X / breite, 0, 1);
        _helligkeit = Math.Clamp(1 - punkt.Y / hoehe, 0, 1);
        var farbe = Aktuell();
        Zeichne(farbe);
        Melde(farbe);
    }

    private void SetzeAusRegenbogen(Point punkt)
    {
        var breite = Math.Max(1, Regenbogen.ActualWidth);
        // On a 300-wide strip, X = 100 gives 1/3 of 360, a hue of 120 degrees (green).
        _ton = Math.Clamp(punkt.X / breite, 0, 1) * 360;
        var farbe = Aktuell();
        Zeichne(farbe);
        Melde(farbe);
    }

    private Color Aktuell() => AusHsv(_ton, _saettigung, _helligkeit);

    private void Melde(Color farbe)
    {
        _stellt = true;
        // finally clears the flag even if the setter or a binding throws, so later outside changes
        // are still taken in.
        try { Farbe = Schreib(farbe); }
        finally { _stellt = false; }
    }

    private void Zeichne(Color farbe)
    {
        Anzeige.Color = farbe;
        // The pure hue at full saturation and brightness, independent of the selected point.
        Reinfarbe.Color = AusHsv(_ton, 1, 1);
        Hexanzeige.Text = Schreib(farbe);
        // Before layout the width is 0 and the marker would sit at the left edge, so it is placed
        // only once sizes are known.
        if (Flaeche.ActualWidth > 0)
        {
            // The marker is centred on the point by subtracting half its size.
            Canvas.SetLeft(Kreuz, _saettigung * Flaeche.ActualWidth - Kreuz.Width / 2);
            Canvas.SetTop(Kreuz, (1 - _helligkeit) * Flaeche.ActualHeight - Kreuz.Height / 2);
        }
        if (Regenbogen.ActualWidth > 0)
        {
            Canvas.SetLeft(Schieber, _ton / 360 * Regenbogen.ActualWidth - Schieber.Width / 2);
        }
    }

    private static Color Lies(string? hex)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(hex) &&
                ColorConverter.ConvertFromString(hex) is Color farbe)
            {
                return farbe;
            }
        }
        catch (FormatException)
        {
            // Fällt auf Grau zurück.
        }
        // Null, blank or unparsable input gives this grey.
        return (Color)ColorConverter.ConvertFromString("#C8C8C8");
    }

    /// <summary>
    /// Alpha is dropped, so a parsed "#80FF0000" comes back as "#FF0000".
    /// </summary>
    private static string Schreib(Color farbe) =>
        string.Create(CultureInfo.InvariantCulture, $"#{farbe.R:X2}{farbe.G:X2}{farbe.B:X2}");

    /// <summary>HSV in die vertrauten Werte: Ton in Grad, Sättigung und Helligkeit in 0..1.</summary>
    private static void ZuHsv(Color farbe, out double ton, out double saettigung, out double helligkeit)
    {
        var r = farbe.R / 255.0;
        var g = farbe.G / 255.0;
        var b = farbe.B / 255.0;
        var hoechst = Math.Max(r, Math.Max(g, b));
        var niedrigst = Math.Min(r, Math.Min(g, b));
        var differenz = hoechst - niedrigst;

        helligkeit = hoechst;
        // Black has a maximum of 0, so saturation is forced to 0 instead of dividing by zero.
        saettigung = hoechst <= 0 ? 0 : differenz / hoechst;
        if (differenz <= 0)
        {
            ton = 0; // Grautöne haben keinen Ton.
            return;
        }
        // For #FFD93D: r=1, g≈0.851, b≈0.239 and differenz≈0.761, so (g−b)/differenz≈0.804 and the
        // hue is ≈48.2 degrees; "+6 % 6" wraps a negative quotient into the range 300 to 360.
        ton = hoechst == r ? 60 * (((g - b) / differenz + 6) % 6)
            : hoechst == g ? 60 * ((b - r) / differenz + 2)
            : 60 * ((r - g) / differenz + 4);
    }

    private static Color AusHsv(double ton, double saettigung, double helligkeit)
    {
        // "% 6" maps 360, the right end of the hue strip, back to sector 0, the same red as 0.
        var sektor = (int)Math.Floor(ton / 60) % 6;
        // The position inside the 60-degree sector, from 0 to 1; with hue 120, S=1 and V=1 it is
        // sector 2 with anteil 0, giving (0, 1, 0), which is pure green.
        var anteil = ton / 60 - Math.Floor(ton / 60);
        var oben = helligkeit;
        var niedrig = helligkeit * (1 - saettigung);
        var fallend = helligkeit * (1 - anteil * saettigung);
        var steigend = helligkeit * (1 - (1 - anteil) * saettigung);
        var (r, g, b) = sektor switch
        {
            0 => (oben, steigend, niedrig),
            1 => (fallend, oben, niedrig),
            2 => (niedrig, oben, steigend),
            3 => (niedrig, fallend, oben),
            4 => (steigend, niedrig, oben),
            _ => (oben, niedrig, fallend),
        };
        return Color.FromRgb(Byte(r), Byte(g), Byte(b));
    }

    /// <summary>
    /// Rounding rather than truncating keeps HSV round trips on the same byte, and the clamp guards
    /// against small floating-point overshoot.
    /// </summary>
    private static byte Byte(double anteil) => (byte)Math.Clamp(Math.Round(anteil * 255), 0, 255);
}
