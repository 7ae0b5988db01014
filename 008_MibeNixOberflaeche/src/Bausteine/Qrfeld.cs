/*
 * Draws a QR code as a styled vector control: the module grid comes from Qrbild.Raster and is
 * cached in _raster until Inhalt changes. Render lays the grid into a square with a two-module
 * margin and draws set modules as dots. It then draws three-layer finder squares at the positions
 * from Qrbild.Ecken and a rounded logo plate over Qrbild.Logofeld. Changing any of the four
 * properties triggers a redraw.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>Ein QR-Code als vektorbasiertes Bausteinfeld.</summary>
public sealed class Qrfeld : Control
{
    public static readonly StyledProperty<string?> InhaltProperty =
        AvaloniaProperty.Register<Qrfeld, string?>(nameof(Inhalt));

    public static readonly StyledProperty<IImage?> LogoProperty =
        AvaloniaProperty.Register<Qrfeld, IImage?>(nameof(Logo));

    public static readonly StyledProperty<IBrush?> PunktfarbeProperty =
        AvaloniaProperty.Register<Qrfeld, IBrush?>(nameof(Punktfarbe), new SolidColorBrush(Color.Parse("#0A1A23")));

    public static readonly StyledProperty<IBrush?> EckenfarbeProperty =
        AvaloniaProperty.Register<Qrfeld, IBrush?>(nameof(Eckenfarbe), new SolidColorBrush(Color.Parse("#1B8A99")));

    /// <summary>
    /// Cached module grid for the current Inhalt, null until the next Render computes it.
    /// </summary>
    private bool[,]? _raster;

    static Qrfeld()
    {
        AffectsRender<Qrfeld>(InhaltProperty, LogoProperty, PunktfarbeProperty, EckenfarbeProperty);
        // Only Inhalt changes the grid, so only it drops the cache; colour and logo changes just
        // redraw.
        InhaltProperty.Changed.AddClassHandler<Qrfeld>((feld, _) => feld._raster = null);
    }

    public string? Inhalt
    {
        get => GetValue(InhaltProperty);
        set => SetValue(InhaltProperty, value);
    }

    public IImage? Logo
    {
        get => GetValue(LogoProperty);
        set => SetValue(LogoProperty, value);
    }

    public IBrush? Punktfarbe
    {
        get => GetValue(PunktfarbeProperty);
        set => SetValue(PunktfarbeProperty, value);
    }

    public IBrush? Eckenfarbe
    {
        get => GetValue(EckenfarbeProperty);
        set => SetValue(EckenfarbeProperty, value);
    }

    public override void Render(DrawingContext ctx)
    {
        var inhalt = Inhalt;
        if (string.IsNullOrEmpty(inhalt))
            return;

        var raster = _raster ??= Qrbild.Raster(inhalt);
        var anzahl = raster.GetLength(0);
        var seite = Math.Min(Bounds.Width, Bounds.Height);
        // Four extra modules leave a two-module margin on each side, e.g. 21 modules in a
        // 250-pixel side give punkt = 250 / 25 = 10 and rand = 20.
        var punkt = seite / (anzahl + 4);
        var rand = 2 * punkt;

        // White rounded background covering the whole square, margin included.
        ctx.DrawRectangle(Brushes.White, null, new Rect(0, 0, seite, seite),
            punkt * 1.5, punkt * 1.5);

        for (var spalte = 0; spalte < anzahl; spalte++)
            for (var zeile = 0; zeile < anzahl; zeile++)
            {
                // Cells for which InEcke or ImLogo is true are skipped here and drawn by the
                // blocks below.
                if (!raster[spalte, zeile] || Qrbild.InEcke(anzahl, zeile, spalte) || Qrbild.ImLogo(anzahl, zeile, spalte))
                    continue;
                var mitte = new Point(rand + (zeile + 0.5) * punkt, rand + (spalte + 0.5) * punkt);
                ctx.DrawEllipse(Punktfarbe, null, mitte, punkt * 0.46, punkt * 0.46);
            }

        foreach (var (spalte, zeile) in Qrbild.Ecken(anzahl))
        {
            // Each finder spans 7 modules; Deflate by one and two modules leaves 5- and 3-module
            // inner squares, giving outer ring, white gap and centre.
            var ecke = new Rect(rand + spalte * punkt, rand + zeile * punkt, 7 * punkt, 7 * punkt);
            ctx.DrawRectangle(Eckenfarbe, null, ecke, punkt * 2, punkt * 2);
            ctx.DrawRectangle(Brushes.White, null, ecke.Deflate(punkt), punkt * 1.4, punkt * 1.4);
            ctx.DrawRectangle(Punktfarbe, null, ecke.Deflate(punkt * 2), punkt, punkt);
        }

        var (von, bis) = Qrbild.Logofeld(anzahl);
        // The plate is shrunk 0.6 modules per side, and the image is inset a further 12% of the
        // plate width per side.
        var logo = new Rect(rand + von * punkt, rand + von * punkt, (bis - von) * punkt, (bis - von) * punkt)
            .Deflate(punkt * 0.6);
        ctx.DrawRectangle(Punktfarbe, null, logo, punkt * 1.5, punkt * 1.5);
        if (Logo is { } bild)
            ctx.DrawImage(bild, logo.Deflate(logo.Width * 0.12));
    }
}
