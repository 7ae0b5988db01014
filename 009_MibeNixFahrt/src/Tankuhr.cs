using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MibeNix.Fahrt;

/// <summary>
/// Tankanzeige als Zeigerinstrument. Der Bogen zeigt den Reservebereich in Rot und den Füllstand in
/// einer Farbe, die mit sinkendem Inhalt von Akzent über Warnung zu Gefahr wechselt. Darunter stehen
/// Inhalt und Fassungsvermögen in Litern.
/// </summary>
public sealed class Tankuhr : Zeigerinstrument
{
    public static readonly DependencyProperty LiterProperty =
        Melde<double>(nameof(Liter), 0, typeof(Tankuhr));

    public static readonly DependencyProperty GroesseProperty =
        Melde<double>(nameof(Groesse), 0, typeof(Tankuhr));

    public static readonly DependencyProperty BeginnProperty =
        Melde<double>(nameof(Beginn), -70, typeof(Tankuhr));

    public static readonly DependencyProperty EndeProperty =
        Melde<double>(nameof(Ende), 70, typeof(Tankuhr));

    /// <summary>Anteil der Reserve am Fassungsvermögen.</summary>
    public const double Reserveanteil = 0.125;

    /// <summary>Unterhalb dieses Anteils wird die Füllfarbe zur Warnfarbe.</summary>
    public const double Knappanteil = 0.35;

    /// <summary>Der Inhalt in Litern.</summary>
    public double Liter
    {
        get => (double)GetValue(LiterProperty);
        set => SetValue(LiterProperty, value);
    }

    /// <summary>Das Fassungsvermögen.</summary>
    public double Groesse
    {
        get => (double)GetValue(GroesseProperty);
        set => SetValue(GroesseProperty, value);
    }

    /// <summary>Winkel der Leere-Marke — von oben aus, rechtsherum positiv.</summary>
    public double Beginn
    {
        get => (double)GetValue(BeginnProperty);
        set => SetValue(BeginnProperty, value);
    }

    /// <summary>Winkel der Voll-Marke.</summary>
    public double Ende
    {
        get => (double)GetValue(EndeProperty);
        set => SetValue(EndeProperty, value);
    }

    /// <summary>
    /// A capacity of 0 or less shows an empty tank instead of dividing by zero.
    /// </summary>
    private double Anteil => Groesse > 0 ? Math.Clamp(Liter / Groesse, 0, 1) : 0;

    private double Winkel(double anteil) => Beginn + (Ende - Beginn) * anteil;

    /// <summary>
    /// The reserve boundary is inclusive and the warning boundary exclusive. For a 60 l tank, 7.5 l
    /// or less is danger, below 21 l is warning, and 21 l is accent.
    /// </summary>
    private Brush Fuellfarbe => Anteil <= Reserveanteil ? Gefahr : Anteil < Knappanteil ? Warnung : Akzent;

    // Blattmaße; der Mittelpunkt liegt 150 Einheiten unter der Oberkante.
    private const double Blattbreite = 300, Blatthoehe = 236;

    protected override void OnRender(DrawingContext malen)
    {
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        var skala = Math.Min(ActualWidth / Blattbreite, ActualHeight / Blatthoehe);
        if (skala <= 0) return;

        var mitte = new Point(ActualWidth / 2, (ActualHeight - Blatthoehe * skala) / 2 + 150 * skala);
        var radius = 112 * skala;
        // Read once so that the arc, icon and needle use the same colour within one render.
        var fuellfarbe = Fuellfarbe;
        var zeigerdicke = 7 * skala;

        // Band des Bogens, darin der Reservebereich in Rot.
        MaleBand(malen, mitte, radius, Beginn, Ende, 36 * skala, skala);
        // The reserve zone is always drawn, whatever the fill. With the default -70..70 it spans
        // -70° to -52.5°.
        malen.DrawGeometry(null, Rund(Verduennt(Gefahr, 0.55), zeigerdicke), Bogen(mitte, radius, Beginn, Winkel(Reserveanteil)));

        // Füllbogen in der Füllfarbe.
        if (Anteil > 0) malen.DrawGeometry(null, Rund(fuellfarbe, zeigerdicke), Bogen(mitte, radius, Beginn, Winkel(Anteil)));

        // Markierungen mit Beschriftung.
        foreach (var (anteil, bezeichnung) in Marken)
        {
            var winkel = Winkel(anteil);
            MaleStrich(malen, mitte, radius + 12 * skala, radius + 2 * skala, winkel, Ruhig, 2.5 * skala);
            // Exact comparison is fine here: the "E" entry is the literal 0.
            var zeichen = Text(bezeichnung, 15 * skala, anteil == 0 ? Verduennt(Gefahr, 0.75) : Ruhig, Schwer);
            var lage = Punkt(mitte, radius - 32 * skala, winkel);
            malen.DrawText(zeichen, new Point(lage.X - zeichen.Width / 2, lage.Y - zeichen.Height / 2));
        }

        // Kleine Teilstriche zwischen den Marken.
        for (var anteil = Reserveanteil; anteil < 1; anteil += 0.25)
            MaleStrich(malen, mitte, radius + 8 * skala, radius + 2 * skala, Winkel(anteil), Verduennt(Ruhig, 0.45), 1.5 * skala);

        // Zapfsäulen-Symbol in der Füllfarbe.
        MaleZapfsaeule(malen, mitte, skala, fuellfarbe);

        // Zeiger, darunter Inhalt und Fassungsvermögen.
        MaleNadel(malen, mitte, radius - 6 * skala, Winkel(Anteil), fuellfarbe, skala);
        Grundlinie(malen, Text("INHALT", 11 * skala, Ruhig, Normal), mitte.X, mitte.Y + 42 * skala);

        // N0 rounds to whole litres and adds group separators of the current culture.
        var liter = Text(Liter.ToString("N0", CultureInfo.CurrentCulture) + " l", 34 * skala, Haupt, Schwer);
        var groesse = Text("/ " + Groesse.ToString("N0", CultureInfo.CurrentCulture) + " l", 22 * skala, Ruhig, Fett);
        var abstand = 6 * skala;
        // Centres the amount, gap and capacity together as one line on a shared baseline.
        var x = mitte.X - (liter.Width + abstand + groesse.Width) / 2;
        var grundlinie = mitte.Y + 72 * skala;
        malen.DrawText(liter, new Point(x, grundlinie - liter.Baseline));
        malen.DrawText(groesse, new Point(x + liter.Width + abstand, grundlinie - groesse.Baseline));
    }

    private static readonly (double Anteil, string Bezeichnung)[] Marken =
    {
        (0, "E"), (0.25, "¼"), (0.5, "½"), (0.75, "¾"), (1, "F")
    };

    /// <summary>Zeichnet die Geometrie-Ressource <c>PsIconTank</c> als Umriss, auf 20 Einheiten
    /// eingepasst und über dem Mittelpunkt zentriert.</summary>
    private void MaleZapfsaeule(DrawingContext malen, Point mitte, double mass, Brush farbe)
    {
        // Without the resource no icon is drawn; there is no fallback shape.
        if (TryFindResource("PsIconTank") is not Geometry pfad) return;
        var rahmen = pfad.Bounds;
        // A degenerate box would make the scale factor infinite.
        if (rahmen.IsEmpty || rahmen.Width <= 0 || rahmen.Height <= 0) return;
        // Fits the larger side to 20 units. A 40×32 geometry at scale 1 gets the factor 0.5.
        var anteil = 20 * mass / Math.Max(rahmen.Width, rahmen.Height);
        // Subtracting the box origin makes the icon independent of where the geometry was
        // authored. Its top edge ends up 64 units above the centre.
        var bild = new TranslateTransform(mitte.X - rahmen.Width * anteil / 2 - rahmen.X * anteil,
                                          mitte.Y - 64 * mass - rahmen.Y * anteil);
        var umformung = new TransformGroup();
        // Scaling comes first and translation second, so the offsets above are in screen units.
        umformung.Children.Add(new ScaleTransform(anteil, anteil));
        umformung.Children.Add(bild);
        malen.PushTransform(umformung);
        // The pen is scaled by the pushed transform too; dividing by the factor keeps the stroke
        // at 2 units on screen.
        malen.DrawGeometry(null, new Pen(farbe, 2 / anteil * mass)
        {
            LineJoin = PenLineJoin.Round,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        }, pfad);
        // Matches the single PushTransform; without it the transform would carry over into later
        // drawing.
        malen.Pop();
    }
}
