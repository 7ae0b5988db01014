using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace MibeNix.Fahrt;

/// <summary>
/// Zeiger-Rundinstrument, etwa als Tachometer. Der Akzentbogen reicht bis zum Wert. Oberhalb von
/// <c>Limit</c> ist der Bogen rot, und eine Marke zeigt die Grenze. Rechts unten steht ein rundes
/// Schild mit dem Grenzwert, in dem bei überschrittener Grenze ein Ausrufezeichen blinkt. Links unten
/// steht der Zählerstand (<c>Tachostand</c>).
/// </summary>
public sealed class Rundinstrument : Zeigerinstrument
{
    public static readonly DependencyProperty WertProperty =
        Melde<double>(nameof(Wert), 0, typeof(Rundinstrument));

    public static readonly DependencyProperty HoechstwertProperty =
        Melde<double>(nameof(Hoechstwert), 160, typeof(Rundinstrument));

    public static readonly DependencyProperty SchrittProperty =
        Melde<double>(nameof(Schritt), 20, typeof(Rundinstrument));

    public static readonly DependencyProperty EinheitProperty =
        Melde<string>(nameof(Einheit), "KM/H", typeof(Rundinstrument));

    public static readonly DependencyProperty LimitProperty =
        Melde<double>(nameof(Limit), 0, typeof(Rundinstrument));

    public static readonly DependencyProperty BeginnProperty =
        Melde<double>(nameof(Beginn), -120, typeof(Rundinstrument));

    public static readonly DependencyProperty EndeProperty =
        Melde<double>(nameof(Ende), 120, typeof(Rundinstrument));

    public static readonly DependencyProperty TachostandProperty =
        Melde<string>(nameof(Tachostand), "", typeof(Rundinstrument));

    public static readonly DependencyProperty ZeigeSchildProperty =
        Melde<bool>(nameof(ZeigeSchild), true, typeof(Rundinstrument));

    /// <summary>Der angezeigte Wert.</summary>
    public double Wert
    {
        get => (double)GetValue(WertProperty);
        set => SetValue(WertProperty, value);
    }

    /// <summary>Oberste Markierung des Ziffernblatts.</summary>
    public double Hoechstwert
    {
        get => (double)GetValue(HoechstwertProperty);
        set => SetValue(HoechstwertProperty, value);
    }

    /// <summary>Abstand der beschrifteten Marken; dazwischen liegt je ein unbeschrifteter Teilstrich.</summary>
    public double Schritt
    {
        get => (double)GetValue(SchrittProperty);
        set => SetValue(SchrittProperty, value);
    }

    /// <summary>Kennzeichnung der Anzeige.</summary>
    public string Einheit
    {
        get => (string)GetValue(EinheitProperty);
        set => SetValue(EinheitProperty, value);
    }

    /// <summary>
    /// Die Grenze der zulässigen Werte; darüber beginnt die rote Spanne des Ziffernblatts.
    /// <c>0</c> zeigt kein Limit an.
    /// </summary>
    public double Limit
    {
        get => (double)GetValue(LimitProperty);
        set => SetValue(LimitProperty, value);
    }

    /// <summary>Winkel der kleinsten Marke — von oben aus, rechtsherum positiv; <c>-120°</c> und
    /// <c>+120°</c> öffnen einen Bogen nach unten.</summary>
    public double Beginn
    {
        get => (double)GetValue(BeginnProperty);
        set => SetValue(BeginnProperty, value);
    }

    /// <summary>Winkel der größten Marke.</summary>
    public double Ende
    {
        get => (double)GetValue(EndeProperty);
        set => SetValue(EndeProperty, value);
    }

    /// <summary>Zählerstand, links unter dem Ziffernblatt angezeigt; leer blendet ihn aus.</summary>
    public string Tachostand
    {
        get => (string)GetValue(TachostandProperty);
        set => SetValue(TachostandProperty, value);
    }

    /// <summary>
    /// Blendet bei gesetztem Limit das runde Schild mit dem Grenzwert rechts unten ein; bei
    /// überschrittener Grenze blinkt darin ein Ausrufezeichen.
    /// </summary>
    public bool ZeigeSchild
    {
        get => (bool)GetValue(ZeigeSchildProperty);
        set => SetValue(ZeigeSchildProperty, value);
    }

    private static readonly Brush Schildgrund = Gefroren(Brushes.White);
    private static readonly Brush Schildrand = Gefroren(new SolidColorBrush(Color.FromRgb(213, 43, 30)));
    private static readonly Brush Schildschrift = Gefroren(new SolidColorBrush(Color.FromRgb(17, 17, 17)));
    private const double Blattbreite = 420, Blatthoehe = 320;

    private readonly DispatcherTimer _blinkAn = new() { Interval = TimeSpan.FromSeconds(3) };
    private readonly DispatcherTimer _blinkAus = new() { Interval = TimeSpan.FromMilliseconds(500) };
    private bool _blinkt;

    public Rundinstrument()
    {
        // Fires every 3 s. Only while over the limit does it switch the sign to "!" and start the
        // 500 ms timer that switches it back, so the "!" flashes briefly once per cycle.
        _blinkAn.Tick += (_, _) =>
        {
            if (!UeberLimit) return;
            _blinkt = true;
            _blinkAus.Start();
            InvalidateVisual();
        };
        _blinkAus.Tick += (_, _) =>
        {
            // One-shot: it stops itself so that each flash lasts exactly one 500 ms interval.
            _blinkAus.Stop();
            _blinkt = false;
            InvalidateVisual();
        };
        // Das Blinken läuft nur, solange das Instrument geladen ist.
        Loaded += (_, _) => _blinkAn.Start();
        // Both timers stop, so a pending flash cannot fire on an unloaded control. `_blinkt` keeps
        // its last state until the next tick.
        Unloaded += (_, _) =>
        {
            _blinkAn.Stop();
            _blinkAus.Stop();
        };
    }

    /// <summary>
    /// Compares whole numbers, as the readout shows them. At limit 120, a value of 120.4 is not
    /// over the limit, but 120.6 is, because it rounds to 121.
    /// </summary>
    private bool UeberLimit => Limit > 0 && Math.Round(Wert) > Math.Round(Limit);

    /// <summary>Winkel für einen Wert auf dem Bogen.</summary>
    private double Winkel(double wert) =>
        Hoechstwert <= 0 ? Beginn : Beginn + (Ende - Beginn) * Math.Clamp(wert / Hoechstwert, 0, 1);

    protected override void OnRender(DrawingContext malen)
    {
        // Without a positive Hoechstwert there is no scale to draw; every angle would collapse to
        // Beginn.
        if (ActualWidth <= 0 || ActualHeight <= 0 || Hoechstwert <= 0) return;
        // Uniform fit of the 420×320 face. At 840×320 the scale is min(2, 1) = 1, so the face
        // keeps its proportions and is centred horizontally.
        var skala = Math.Min(ActualWidth / Blattbreite, ActualHeight / Blatthoehe);
        if (skala <= 0) return;

        // Blatt vertikal zentriert; der Mittelpunkt liegt 190 Einheiten unter der Oberkante.
        var mitte = new Point(ActualWidth / 2, (ActualHeight - Blatthoehe * skala) / 2 + 190 * skala);
        var radius = 150 * skala;
        // Clamped copies keep arcs and the needle inside the scale. The numeric readout still uses
        // the unclamped Wert.
        var wert = Math.Clamp(Wert, 0, Hoechstwert);
        var limit = Math.Clamp(Limit, 0, Hoechstwert);

        // Schein in Cyan, sanft aus der Mitte.
        var violett = Ton("PsColorCyan", Color.FromRgb(50, 200, 200));
        var glow = new RadialGradientBrush(Color.FromArgb(51, violett.R, violett.G, violett.B), Color.FromArgb(0, violett.R, violett.G, violett.B))
        {
            Center = new Point(0.5, 0.6),
            GradientOrigin = new Point(0.5, 0.6),
            RadiusX = 0.6,
            RadiusY = 0.6
        };
        glow.Freeze();
        malen.DrawEllipse(glow, null, mitte, radius + 10 * skala, radius + 10 * skala);

        // Band des Bogens.
        MaleBand(malen, mitte, radius, Beginn, Ende, 44 * skala, skala);

        // Akzentbogen bis zum Wert.
        var zeigerdicke = 8 * skala;
        // A zero value would give a zero-length arc, so none is drawn.
        if (wert > 0) malen.DrawGeometry(null, Rund(Akzent, zeigerdicke), Bogen(mitte, radius, Beginn, Winkel(wert)));

        // Roter Bereich oberhalb des Limits.
        if (Limit > 0 && limit < Hoechstwert)
        {
            malen.DrawGeometry(null, Rund(Verduennt(Gefahr, 0.55), zeigerdicke), Bogen(mitte, radius, Winkel(limit), Ende));
            if (wert > limit) malen.DrawGeometry(null, Rund(Gefahr, zeigerdicke), Bogen(mitte, radius, Winkel(limit), Winkel(wert)));
        }

        // The scale is drawn after the arcs so that ticks and digits lie on top of them.
        MaleSkala(malen, mitte, radius, skala, limit);

        if (Limit > 0) MaleLimitmarke(malen, mitte, radius, skala, limit);

        // Zeiger und Achse darüber.
        MaleNadel(malen, mitte, radius - 4 * skala, Winkel(wert), Akzent, skala);

        // Anzeigefeld unter dem Mittelpunkt.
        var ziffer = Text(Math.Round(Wert).ToString("F0", CultureInfo.CurrentCulture), 66 * skala, Haupt, Schwer);
        Grundlinie(malen, ziffer, mitte.X, mitte.Y + 82 * skala);

        var einheit = Text(Einheit, 12 * skala, Ruhig, Normal);
        Grundlinie(malen, einheit, mitte.X, mitte.Y + 104 * skala);

        // Schild rechts unten.
        if (Limit > 0 && ZeigeSchild) MaleSchild(malen, mitte, skala);

        // Zählerstand links unten.
        if (Tachostand.Length > 0)
        {
            var kilometer = Text(Tachostand, 12 * skala, Ruhig, Normal);
            // Placed on the same baseline band as the unit and the sign, mirrored to the left.
            malen.DrawText(kilometer, new Point(mitte.X - 120 * skala, mitte.Y + 102 * skala - kilometer.Baseline));
        }
    }

    /// <summary>Teilstriche in halben Schritten, Ziffern an jedem ganzen Schritt; Ziffern oberhalb des
    /// Limits in Gefahrfarbe.</summary>
    private void MaleSkala(DrawingContext malen, Point mitte, double radius, double mass, double limit)
    {
        // A step of 0 or less would never advance the loop.
        if (Schritt <= 0) return;
        var halbschritt = Schritt / 2;
        var lila = Verduennt(Gefahr, 0.75);
        // The 0.001 tolerance keeps the last tick at Hoechstwert despite floating-point
        // accumulation. With Schritt 20 and Hoechstwert 160, ticks fall at 0, 10, …, 160 and
        // labels at 0, 20, …, 160.
        for (var wert = 0.0; wert <= Hoechstwert + 0.001; wert += halbschritt)
        {
            // Tolerant comparison, because repeated addition of halves need not hit multiples
            // exactly.
            var beschriftet = Math.Abs(wert % Schritt) < 0.001;
            var winkel = Winkel(wert);
            MaleStrich(malen, mitte, radius + 14 * mass, radius + (beschriftet ? 2 : 8) * mass, winkel, beschriftet ? Ruhig : Verduennt(Ruhig, 0.45), (beschriftet ? 2.5 : 1.5) * mass);
            if (!beschriftet) continue;
            var zahl = Text(wert.ToString("F0", CultureInfo.CurrentCulture), 15 * mass,
                Limit > 0 && wert > limit ? lila : Ruhig, Fett);
            var lage = Punkt(mitte, radius - 36 * mass, winkel);
            malen.DrawText(zahl, new Point(lage.X - zahl.Width / 2, lage.Y - zahl.Height / 2));
        }
    }

    /// <summary>Gefülltes Dreieck außerhalb des Bogens mit der Spitze nach innen, in Gefahrfarbe.</summary>
    private void MaleLimitmarke(DrawingContext malen, Point mitte, double radius, double mass, double limit)
    {
        // The base, 12 units wide, sits at radius+36 and the point at radius+25. The band reaches
        // radius+22, so the tip stops just outside it.
        var winkel = Winkel(limit);
        var spitze = Punkt(mitte, radius + 36 * mass, winkel);
        var links = Punkt(spitze, 6 * mass, winkel - 90);
        var rechts = Punkt(spitze, 6 * mass, winkel + 90);
        var innen = Punkt(mitte, radius + 25 * mass, winkel);

        var figur = new PathFigure { StartPoint = links, IsClosed = true, IsFilled = true };
        figur.Segments.Add(new LineSegment(rechts, true));
        figur.Segments.Add(new LineSegment(innen, true));
        var geometrie = new PathGeometry();
        geometrie.Figures.Add(figur);
        geometrie.Freeze();
        malen.DrawGeometry(Gefahr, null, geometrie);
    }

    /// <summary>Rundes Schild mit rotem Rand und dem Grenzwert oder einem roten Ausrufezeichen, rechts
    /// unten im Anzeigefeld.</summary>
    private void MaleSchild(DrawingContext malen, Point mitte, double mass)
    {
        // The ring is drawn at radius 16 with a 4-unit pen, so its outer edge meets the white
        // disk's edge at 18.
        const double halbe = 18;
        var mittel = new Point(mitte.X + 118 * mass, mitte.Y + 96 * mass);
        malen.DrawEllipse(Schildgrund, null, mittel, halbe * mass, halbe * mass);
        malen.DrawEllipse(null, new Pen(Schildrand, 4 * mass), mittel, (halbe - 2) * mass, (halbe - 2) * mass);
        var inhalt = _blinkt ? "!" : Limit.ToString("F0", CultureInfo.CurrentCulture);
        var zeichen = Text(inhalt, 17 * mass, _blinkt ? Schildrand : Schildschrift, Schwer);
        malen.DrawText(zeichen, new Point(mittel.X - zeichen.Width / 2, mittel.Y - zeichen.Height / 2));
    }
}
