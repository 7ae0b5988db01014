/*
 * Paints a round gauge entirely in Render, scaled uniformly from a 420 by 320 design sheet to the
 * current bounds. Every value becomes an angle through Winkel, linearly between Beginn and Ende.
 * The glow, band, arcs, ticks, limit mark and needle are painted in that order, so later layers
 * cover earlier ones. Two dispatcher timers run only while the control is in the visual tree. They
 * set a flag that briefly swaps the limit sign's number for an exclamation mark while the rounded
 * value exceeds the rounded limit.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Der runde Tacho eines Fahrzeugs: Skala von Beginn bis Ende, Zeigerbogen und
/// Nadel, cyanfarbenes Leuchten hinter der Skala, rote Färbung über einer
/// Geschwindigkeitsgrenze und ein blinkendes Geschwindigkeitsschild. Darunter
/// stehen die große Zahl, die Einheit und der Tachostand.
/// </summary>
public sealed class Rundinstrument : Zeigerinstrument
{
    /// <summary>
    /// These are design units. Every offset and size in Render is written in sheet units and
    /// multiplied by the scale factor.
    /// </summary>
    private const double Blattbreite = 420;
    private const double Blatthoehe = 320;

    public static readonly StyledProperty<double> WertProperty =
        Melde<Rundinstrument, double>(nameof(Wert), 0);

    public static readonly StyledProperty<double> HoechstwertProperty =
        Melde<Rundinstrument, double>(nameof(Hoechstwert), 160);

    public static readonly StyledProperty<double> SchrittProperty =
        Melde<Rundinstrument, double>(nameof(Schritt), 20);

    public static readonly StyledProperty<string> EinheitProperty =
        Melde<Rundinstrument, string>(nameof(Einheit), "KM/H");

    public static readonly StyledProperty<double> LimitProperty =
        Melde<Rundinstrument, double>(nameof(Limit), 0);

    /// <summary>
    /// With the default end of 120, the scale sweeps 240 degrees.
    /// </summary>
    public static readonly StyledProperty<double> BeginnProperty =
        Melde<Rundinstrument, double>(nameof(Beginn), -120);

    public static readonly StyledProperty<double> EndeProperty =
        Melde<Rundinstrument, double>(nameof(Ende), 120);

    public static readonly StyledProperty<string> TachostandProperty =
        Melde<Rundinstrument, string>(nameof(Tachostand), "");

    public static readonly StyledProperty<bool> ZeigeSchildProperty =
        Melde<Rundinstrument, bool>(nameof(ZeigeSchild), true);

    /// <summary>Der angezeigte Wert; der Zeiger und die große Zahl folgen ihm.</summary>
    public double Wert
    {
        get => GetValue(WertProperty);
        set => SetValue(WertProperty, value);
    }

    /// <summary>Der höchste Wert der Skala.</summary>
    public double Hoechstwert
    {
        get => GetValue(HoechstwertProperty);
        set => SetValue(HoechstwertProperty, value);
    }

    /// <summary>Der Abstand zwischen zwei bezifferten Skalenteilen.</summary>
    public double Schritt
    {
        get => GetValue(SchrittProperty);
        set => SetValue(SchrittProperty, value);
    }

    /// <summary>Die Einheitsbezeichnung unter der großen Zahl.</summary>
    public string Einheit
    {
        get => GetValue(EinheitProperty);
        set => SetValue(EinheitProperty, value);
    }

    /// <summary>Die Geschwindigkeitsgrenze; 0 schaltet Rotfärbung und Zeichen ab.</summary>
    public double Limit
    {
        get => GetValue(LimitProperty);
        set => SetValue(LimitProperty, value);
    }

    /// <summary>Der von der Zeigermitte aus gemessene Beginn der Skala, im Zeigerwinkel.</summary>
    public double Beginn
    {
        get => GetValue(BeginnProperty);
        set => SetValue(BeginnProperty, value);
    }

    /// <summary>Das Ende der Skala, im Zeigerwinkel.</summary>
    public double Ende
    {
        get => GetValue(EndeProperty);
        set => SetValue(EndeProperty, value);
    }

    /// <summary>Der Kilometerstand unten links im Blatt; leer verbirgt seine Schrift.</summary>
    public string Tachostand
    {
        get => GetValue(TachostandProperty);
        set => SetValue(TachostandProperty, value);
    }

    /// <summary>Ob das Geschwindigkeitszeichen im Blatt sichtbar ist.</summary>
    public bool ZeigeSchild
    {
        get => GetValue(ZeigeSchildProperty);
        set => SetValue(ZeigeSchildProperty, value);
    }

    /// <summary>
    /// Every 3 seconds the first timer may start a blink, and the second timer ends it after 500 ms
    /// and stops itself. The sign therefore shows its alternate text for half a second in each
    /// cycle.
    /// </summary>
    private readonly DispatcherTimer _blinkAn = new() { Interval = TimeSpan.FromSeconds(3) };
    private readonly DispatcherTimer _blinkAus = new() { Interval = TimeSpan.FromMilliseconds(500) };

    private bool _blinkt;

    public Rundinstrument()
    {
        // The limit is checked at each tick, so blinking stops by itself once the value drops
        // back, while the timer keeps running.
        _blinkAn.Tick += (_, _) =>
        {
            if (!UeberLimit)
            {
                return;
            }

            _blinkt = true;
            _blinkAus.Start();
            InvalidateVisual();
        };
        _blinkAus.Tick += (_, _) =>
        {
            _blinkAus.Stop();
            _blinkt = false;
            InvalidateVisual();
        };
    }

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        // Both timers are stopped again on detach, so a removed instrument neither ticks nor
        // repaints.
        _blinkAn.Start();
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        _blinkAn.Stop();
        _blinkAus.Stop();
    }

    /// <summary>
    /// Both sides are rounded, like the displayed number. Wert 80.4 against Limit 80 gives 80 &gt;
    /// 80, which is false, while 80.6 rounds to 81 and counts as over.
    /// </summary>
    private bool UeberLimit => Limit > 0 && Math.Round(Wert) > Math.Round(Limit);

    /// <summary>
    /// The value is clamped to 0..Hoechstwert before scaling, so with the defaults a value of 80
    /// out of 160 gives -120 + 240 * 0.5 = 0. A non-positive maximum returns Beginn instead of
    /// dividing by it.
    /// </summary>
    private double Winkel(double wert) =>
        Hoechstwert <= 0 ? Beginn : Beginn + (Ende - Beginn) * Math.Clamp(wert / Hoechstwert, 0, 1);

    private static readonly IBrush Schildgrund = Brushes.White;
    private static readonly IBrush Schildrand = new ImmutableSolidColorBrush(Color.FromRgb(0xD5, 0x2B, 0x1E));
    private static readonly IBrush Schildschrift = new ImmutableSolidColorBrush(Color.FromRgb(0x11, 0x11, 0x11));

    public override void Render(DrawingContext malen)
    {
        var breite = Bounds.Width;
        var hoehe = Bounds.Height;
        if (breite <= 0 || hoehe <= 0 || Hoechstwert <= 0)
        {
            return;
        }

        // The smaller ratio keeps the whole sheet visible. For example, bounds of 210 by 200 give
        // min(0.5, 0.625) = 0.5.
        var skala = Math.Min(breite / Blattbreite, hoehe / Blatthoehe);
        if (skala <= 0)
        {
            return;
        }

        // Centres the scaled sheet vertically and places the pivot 190 units below its top. With
        // scale 0.5 and height 200, that is (200 - 160) / 2 + 95 = 115.
        var mitte = new Point(breite / 2, (hoehe - Blatthoehe * skala) / 2 + 190 * skala);
        var radius = 150 * skala;
        // The clamped copies are used only for geometry, so the arcs and ticks stay on the scale.
        // The big number prints the raw Wert, so a value of 175 on a 160 scale puts the needle at
        // the end but shows 175.
        var wert = Math.Clamp(Wert, 0, Hoechstwert);
        var limit = Math.Clamp(Limit, 0, Hoechstwert);
        var cyan = Ton("PsColorCyan", Color.FromRgb(50, 200, 200));

        // Der Neonschimmer hinter dem Skalenteil.
        var schimmer = new RadialGradientBrush
        {
            Center = new RelativePoint(0.5, 0.6, RelativeUnit.Relative),
            GradientOrigin = new RelativePoint(0.5, 0.6, RelativeUnit.Relative),
            RadiusX = new RelativeScalar(0.6, RelativeUnit.Relative),
            RadiusY = new RelativeScalar(0.6, RelativeUnit.Relative),
            GradientStops =
            {
                new GradientStop(Color.FromArgb(51, cyan.R, cyan.G, cyan.B), 0),
                new GradientStop(Color.FromArgb(0, cyan.R, cyan.G, cyan.B), 1)
            }
        };
        // The glow disk reaches 10 units beyond the scale radius and fades from alpha 51 at its
        // centre to fully transparent at its edge.
        malen.DrawEllipse(schimmer, null, mitte, radius + 10 * skala, radius + 10 * skala);

        // Das blaue Leuchtband.
        MaleBand(malen, mitte, radius, Beginn, Ende, 44 * skala, skala);

        // Der Zeigerbogen im Akzentton; über der Grenze in blassem Rot, die
        // Strecke zwischen Grenze und Wert in Rot. Die Stärke folgt der
        // Skalierung.
        var bogen = 8 * skala;
        // A value of zero would span no angle, so no accent arc is drawn.
        if (wert > 0)
        {
            malen.DrawGeometry(null, Rund(Akzent, bogen), Bogen(mitte, radius, Beginn, Winkel(wert)));
        }

        // Limit decides whether the zone is drawn, but its position uses the clamped limit. A
        // limit at or above the maximum leaves no span up to Ende, so the zone is skipped.
        if (Limit > 0 && limit < Hoechstwert)
        {
            malen.DrawGeometry(null, Rund(Verduennt(Gefahr, 0.55), bogen), Bogen(mitte, radius, Winkel(limit), Ende));

            if (wert > limit)
            {
                // Painted after the accent arc, so this red stretch covers it between the limit
                // and the value.
                malen.DrawGeometry(null, Rund(Gefahr, bogen), Bogen(mitte, radius, Winkel(limit), Winkel(wert)));
            }
        }

        // Ticks and labels are drawn after the arcs, so they stay visible on top of them.
        MaleSkala(malen, mitte, radius, skala, limit);

        if (Limit > 0)
        {
            MaleLimitmarke(malen, mitte, radius, skala, limit);
        }

        // The needle is 4 units shorter than the scale radius and is drawn after the ticks, so it
        // lies over them.
        MaleNadel(malen, mitte, radius - 4 * skala, Winkel(wert), Akzent, skala);

        // Die große Zahl und die Einheit mittig unter der Zeigermitte.
        Grundlinie(
            malen,
            Text(Math.Round(Wert).ToString("F0", CultureInfo.CurrentCulture), 66 * skala, Haupt, Schwer),
            mitte.X,
            mitte.Y + 82 * skala);
        Grundlinie(malen, Text(Einheit, 12 * skala, Ruhig, Normal), mitte.X, mitte.Y + 104 * skala);

        if (Limit > 0 && ZeigeSchild)
        {
            MaleSchild(malen, mitte, skala);
        }

        // Der Tachostand unten links.
        if (Tachostand.Length > 0)
        {
            var schrift = Text(Tachostand, 12 * skala, Ruhig, Normal);
            // Subtracting the baseline puts the text's baseline, rather than its top edge, 102
            // units below the pivot.
            malen.DrawText(schrift, new Point(mitte.X - 120 * skala, mitte.Y + 102 * skala - schrift.Baseline));
        }
    }

    /// <summary>
    /// Die bezifferten Skalenteile im ruhigen Ton, über der Grenze rot, die
    /// unbezifferten je in der Mitte zwischen zwei bezifferten.
    /// </summary>
    private void MaleSkala(DrawingContext malen, Point mitte, double radius, double mass, double limit)
    {
        // This guard is required: a step of zero or less makes the half-step increment
        // non-positive, and the loop below would never end.
        if (Schritt <= 0)
        {
            return;
        }

        var kleiner = Schritt / 2;
        var rot = Verduennt(Gefahr, 0.75);

        // The loop walks in half steps, with 0.001 of slack so the last tick at the maximum
        // survives floating drift. The defaults give 0, 10, … 160, which is 17 ticks, 9 of them
        // labelled.
        for (var wert = 0.0; wert <= Hoechstwert + 0.001; wert += kleiner)
        {
            var bezeichnet = Math.Abs(wert % Schritt) < 0.001;
            var winkel = Winkel(wert);

            // Labelled ticks run from 14 to 2 units outside the radius. Unlabelled ones run only
            // from 14 to 8 units, and are thinner and paler.
            MaleStrich(
                malen, mitte,
                radius + 14 * mass, radius + (bezeichnet ? 2 : 8) * mass,
                winkel, bezeichnet ? Ruhig : Verduennt(Ruhig, 0.45), (bezeichnet ? 2.5 : 1.5) * mass);

            if (bezeichnet)
            {
                var schrift = Text(
                    wert.ToString("F0", CultureInfo.CurrentCulture),
                    15 * mass, Limit > 0 && wert > limit ? rot : Ruhig, Fett);
                // Each label sits 36 units inside the radius and is centred on that point by half
                // its width and height.
                var stelle = Punkt(mitte, radius - 36 * mass, winkel);
                malen.DrawText(schrift, new Point(stelle.X - schrift.Width / 2, stelle.Y - schrift.Height / 2));
            }
        }
    }

    /// <summary>Die rote Grenzmarke außen an der Skala, beim Winkel der Grenze.</summary>
    private void MaleLimitmarke(DrawingContext malen, Point mitte, double radius, double mass, double limit)
    {
        var winkel = Winkel(limit);
        // The point 36 units outside the radius is the middle of the triangle's outer edge. Two
        // corners lie 6 units from it, at the angle plus and minus 90. The third corner is at
        // radius plus 25, on the side toward the pivot.
        var spitze = Punkt(mitte, radius + 36 * mass, winkel);

        var dreieck = new PathFigure
        {
            StartPoint = Punkt(spitze, 6 * mass, winkel - 90),
            IsClosed = true,
            IsFilled = true,
            Segments = new PathSegments
            {
                new LineSegment { Point = Punkt(spitze, 6 * mass, winkel + 90) },
                new LineSegment { Point = Punkt(mitte, radius + 25 * mass, winkel) }
            }
        };

        malen.DrawGeometry(Gefahr, null, new PathGeometry { Figures = new PathFigures { dreieck } });
    }

    /// <summary>Das Geschwindigkeitszeichen, das alle drei Sekunden kurz blinkt, solange der Wert über der Grenze liegt.</summary>
    private void MaleSchild(DrawingContext malen, Point mitte, double mass)
    {
        var radius = 18 * mass;
        var schildmitte = new Point(mitte.X + 118 * mass, mitte.Y + 96 * mass);

        // A pen of 4 on a circle of radius minus 2 puts the red ring's outer edge exactly on the
        // white disk's edge: 16 + 4 / 2 = 18 units.
        malen.DrawEllipse(Schildgrund, null, schildmitte, radius, radius);
        malen.DrawEllipse(
            null, new Pen(Schildrand, 4 * mass),
            schildmitte, radius - 2 * mass, radius - 2 * mass);

        // The unclamped Limit is printed, so a limit beyond the scale still shows its own number.
        var wort = _blinkt ? "!" : Limit.ToString("F0", CultureInfo.CurrentCulture);
        var ziffer = Text(wort, 17 * mass, _blinkt ? Schildrand : Schildschrift, Schwer);
        malen.DrawText(ziffer, new Point(schildmitte.X - ziffer.Width / 2, schildmitte.Y - ziffer.Height / 2));
    }
}
