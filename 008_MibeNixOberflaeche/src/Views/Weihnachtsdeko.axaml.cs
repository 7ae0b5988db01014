/*
 * Builds a non-interactive winter scene in code. It has a snow band with two end pieces, a snowman
 * and a tree drawn as flip-book frames, a gifts picture, two layers of falling flakes and an empty
 * Canvas. Images and masks come from resources through Ressource. The motion comes from styles
 * that match only images below a Grid carrying the class laeuft. The constructor hands the stage
 * Grid and the Canvas to an Arena, which is started when the control enters the visual tree and
 * stopped when it leaves.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using MibeNix.Oberflaeche.Helfer;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MibeNix.Oberflaeche.Views;

public partial class Weihnachtsdeko : UserControl
{
    /// <summary>
    /// Stays null when the Canvas is not found, and then the attach and detach handlers do nothing.
    /// </summary>
    private Arena? _arena;

    /// <summary>
    /// Winterliche Dekoration: Schneeband, Schneemann, Tannen, Geschenke und fallende Flocken.
    /// </summary>
    public Weihnachtsdeko()
    {
        InitializeComponent();
        IsHitTestVisible = false;
        Focusable = false;

        // The lookup succeeds only because InitializeComponent registered both names in this
        // control's NameScope and completed it.
        if (this.FindControl<Canvas>("Geschenkflaeche") is { } geschenkflaeche)
        {
            _arena = new Arena(this.FindControl<Grid>("Buehne")!, geschenkflaeche);
        }
    }

    /// <summary>Startet die Arena, sobald die Deko angezeigt wird.</summary>
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        if (_arena is null)
        {
            return;
        }

        try
        {
            // Runs before Starten on every attach, not only the first one.
            _arena.GeschenkflaecheRaeumen();
            _arena.Starten(Dispatcher.UIThread);
            LoggerService.Schreiben("Weihnachtsdeko gestartet.");
        }
        catch (Exception ex)
        {
            //Deko-Fehler duerfen die App nicht reissen.
            LoggerService.Schreiben($"Weihnachtsdeko: Start fehlgeschlagen: {ex.Message}", true);
        }
    }

    /// <summary>Haelt die Arena an, wenn die Deko entfernt wird.</summary>
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);

        try
        {
            _arena?.Stoppen();
        }
        catch (Exception ex)
        {
            LoggerService.Schreiben($"Weihnachtsdeko: Stopp fehlgeschlagen: {ex.Message}");
        }
    }

    /// <summary>Baut Stile, Animationen und die Buehne auf.</summary>
    private void InitializeComponent()
    {
        var namen = new NameScope();
        NameScope.SetNameScope(this, namen);

        Styles.Add(Flockenstil("flocke1", 20000, 3200, 5d));
        Styles.Add(Flockenstil("flocke2", 23000, 4100, 8d));
        Styles.Add(Flockenstil("flocke3", 26000, 5000, 11d));
        Styles.Add(Flockenstil("flocke4", 29000, 3600, 14d));
        Styles.Add(Flockenstil("flocke5", 22000, 4500, 7d));
        Styles.Add(Flockenstil("flocke6", 27000, 3800, 10d));

        Styles.Add(Deckkraftstil(x => x.OfType<Image>().Class("schneemann"), 0d));
        Styles.Add(Deckkraftstil(x => x.OfType<Image>().Class("schneemann").Class("s01"), 1d));
        Styles.Add(Wechselstil("schneemann", "s01", 1000, ("0%", 1d), ("8.133%", 1d), ("8.333%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s02", 1000, ("0%", 0d), ("8.133%", 0d), ("8.333%", 1d), ("16.467%", 1d), ("16.667%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s03", 1000, ("0%", 0d), ("16.467%", 0d), ("16.667%", 1d), ("24.8%", 1d), ("25%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s04", 1000, ("0%", 0d), ("24.8%", 0d), ("25%", 1d), ("33.133%", 1d), ("33.333%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s05", 1000, ("0%", 0d), ("33.133%", 0d), ("33.333%", 1d), ("41.467%", 1d), ("41.667%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s06", 1000, ("0%", 0d), ("41.467%", 0d), ("41.667%", 1d), ("49.8%", 1d), ("50%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s07", 1000, ("0%", 0d), ("49.8%", 0d), ("50%", 1d), ("58.133%", 1d), ("58.333%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s08", 1000, ("0%", 0d), ("58.133%", 0d), ("58.333%", 1d), ("66.467%", 1d), ("66.667%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s09", 1000, ("0%", 0d), ("66.467%", 0d), ("66.667%", 1d), ("74.8%", 1d), ("75%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s10", 1000, ("0%", 0d), ("74.8%", 0d), ("75%", 1d), ("83.133%", 1d), ("83.333%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s11", 1000, ("0%", 0d), ("83.133%", 0d), ("83.333%", 1d), ("91.467%", 1d), ("91.667%", 0d)));
        Styles.Add(Wechselstil("schneemann", "s12", 1000, ("0%", 0d), ("91.467%", 0d), ("91.667%", 1d), ("100%", 1d)));

        Styles.Add(Deckkraftstil(x => x.OfType<Image>().Class("tanne"), 0d));
        Styles.Add(Deckkraftstil(x => x.OfType<Image>().Class("tanne").Class("t01"), 1d));
        Styles.Add(Wechselstil("tanne", "t01", 1500, ("0%", 1d), ("16.467%", 1d), ("16.667%", 0d), ("49.8%", 0d), ("50%", 1d), ("66.467%", 1d), ("66.667%", 0d)));
        Styles.Add(Wechselstil("tanne", "t02", 1500, ("0%", 0d), ("16.467%", 0d), ("16.667%", 1d), ("33.133%", 1d), ("33.333%", 0d), ("66.467%", 0d), ("66.667%", 1d), ("83.133%", 1d), ("83.333%", 0d)));
        Styles.Add(Wechselstil("tanne", "t03", 1500, ("0%", 0d), ("33.133%", 0d), ("33.333%", 1d), ("49.8%", 1d), ("50%", 0d), ("83.133%", 0d), ("83.333%", 1d), ("100%", 1d)));

        var buehne = new Grid { Name = "Buehne" };
        namen.Register("Buehne", buehne);

        Content = new Border
        {
            CornerRadius = new CornerRadius(0, 0, 8, 8),
            ClipToBounds = true,
            Child = buehne,
        };

        buehne.Children.Add(new Rectangle
        {
            Height = 43,
            VerticalAlignment = VerticalAlignment.Bottom,
            RadiusX = 16,
            RadiusY = 16,
            Margin = new Thickness(0, 0, 0, -30),
            OpacityMask = Ressource("PsBrushSchneeEnden") as IBrush,
            Fill = Schneebandpinsel("0,0,220,43"),
        });
        buehne.Children.Add(Schneeende(72, HorizontalAlignment.Left, 380, -25, "PsBrushSchneeEndeLinks", "PsBrushSchneeMaskeLinks", "0,0,368.4,72"));
        buehne.Children.Add(Schneeende(49, HorizontalAlignment.Right, 370, -30, "PsBrushSchneeEndeRechts", "PsBrushSchneeMaskeRechts", "0,0,250.7,49"));

        var schneemaenner = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(14, 0, 0, 4),
        };
        for (var nummer = 1; nummer <= 12; nummer++)
        {
            schneemaenner.Children.Add(Figur("schneemann", $"s{nummer:00}", 96, $"PsBildSchneemann{nummer:00}"));
        }
        buehne.Children.Add(schneemaenner);

        var tannen = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(128, 0, 0, 2),
        };
        for (var nummer = 1; nummer <= 3; nummer++)
        {
            tannen.Children.Add(Figur("tanne", $"t{nummer:00}", 104, $"PsBildTanne{nummer:00}"));
        }
        buehne.Children.Add(tannen);

        buehne.Children.Add(new Image
        {
            Height = 44,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(204, 0, 0, 4),
            Source = Ressource("PsBildWeihnachtsgeschenke") as IImage,
        });

        var randflocken = new Grid { Opacity = 0.85 };
        randflocken.Children.Add(Flocke("flocke1", 17, HorizontalAlignment.Left, new Thickness(11, -30, 0, 0)));
        randflocken.Children.Add(Flocke("flocke2", 11, HorizontalAlignment.Right, new Thickness(0, -150, 2, 0)));
        randflocken.Children.Add(Flocke("flocke3", 12, HorizontalAlignment.Left, new Thickness(24, -70, 0, 0)));
        randflocken.Children.Add(Flocke("flocke4", 12, HorizontalAlignment.Right, new Thickness(0, -200, 4, 0)));
        randflocken.Children.Add(Flocke("flocke5", 14, HorizontalAlignment.Left, new Thickness(16, -110, 0, 0)));
        randflocken.Children.Add(Flocke("flocke6", 16, HorizontalAlignment.Right, new Thickness(0, -240, 11, 0)));
        randflocken.Children.Add(Flocke("flocke1", 12, HorizontalAlignment.Left, new Thickness(23, -50, 0, 0)));
        randflocken.Children.Add(Flocke("flocke2", 12, HorizontalAlignment.Right, new Thickness(0, -180, 5, 0)));
        randflocken.Children.Add(Flocke("flocke3", 15, HorizontalAlignment.Left, new Thickness(5, -90, 0, 0)));
        randflocken.Children.Add(Flocke("flocke4", 12, HorizontalAlignment.Right, new Thickness(0, -220, 19, 0)));
        randflocken.Children.Add(Flocke("flocke5", 13, HorizontalAlignment.Left, new Thickness(21, -130, 0, 0)));
        randflocken.Children.Add(Flocke("flocke6", 11, HorizontalAlignment.Right, new Thickness(0, -170, 15, 0)));
        buehne.Children.Add(randflocken);

        var mittelflocken = new Grid
        {
            Margin = new Thickness(120, 0, 120, 0),
            Opacity = 0.28,
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*,*"),
        };
        mittelflocken.Children.Add(Flocke("flocke1", 12, HorizontalAlignment.Left, new Thickness(9, -20, 0, 0), 1));
        mittelflocken.Children.Add(Flocke("flocke2", 10, HorizontalAlignment.Left, new Thickness(120, -160, 0, 0), 3));
        mittelflocken.Children.Add(Flocke("flocke3", 10, HorizontalAlignment.Left, new Thickness(192, -60, 0, 0), 2));
        mittelflocken.Children.Add(Flocke("flocke4", 10, HorizontalAlignment.Left, new Thickness(44, -210, 0, 0), 0));
        mittelflocken.Children.Add(Flocke("flocke5", 13, HorizontalAlignment.Left, new Thickness(26, -100, 0, 0), 3));
        mittelflocken.Children.Add(Flocke("flocke6", 11, HorizontalAlignment.Left, new Thickness(107, -190, 0, 0), 0));
        buehne.Children.Add(mittelflocken);

        var geschenkflaeche = new Canvas { Name = "Geschenkflaeche" };
        namen.Register("Geschenkflaeche", geschenkflaeche);
        buehne.Children.Add(geschenkflaeche);

        namen.Complete();
    }

    /// <summary>
    /// Searches this control's resources first, then the application's. A missing key throws, so a
    /// missing image makes construction fail, while a value of the wrong type becomes null through
    /// the callers' as casts.
    /// </summary>
    private object? Ressource(string schluessel)
    {
        if (this.TryFindResource(schluessel, out var wert))
        {
            return wert;
        }

        if (Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out wert))
        {
            return wert;
        }

        throw new KeyNotFoundException($"Ressource '{schluessel}' nicht gefunden.");
    }

    /// <summary>
    /// Uses one tile of the band image at the given rectangle, repeated and mirrored horizontally,
    /// so neighbouring tiles join edge to edge.
    /// </summary>
    private ImageBrush Schneebandpinsel(string zielbereich) => new ImageBrush
    {
        Source = Ressource("PsBildSchneeband") as IImageBrushSource,
        TileMode = TileMode.FlipX,
        Stretch = Stretch.Fill,
        DestinationRect = RelativeRect.Parse(zielbereich),
    };

    /// <summary>
    /// Applies the outer mask to the Border and the inner mask to the rounded rectangle inside it,
    /// so the band end is faded by both.
    /// </summary>
    private Border Schneeende(double hoehe, HorizontalAlignment seite, double breite, double untenRand, string maskeAussen, string maskeInnen, string zielbereich) => new Border
    {
        Height = hoehe,
        VerticalAlignment = VerticalAlignment.Bottom,
        HorizontalAlignment = seite,
        Width = breite,
        Margin = new Thickness(0, 0, 0, untenRand),
        OpacityMask = Ressource(maskeAussen) as IBrush,
        Child = new Rectangle
        {
            RadiusX = 16,
            RadiusY = 16,
            OpacityMask = Ressource(maskeInnen) as IBrush,
            Fill = Schneebandpinsel(zielbereich),
        },
    };

    /// <summary>
    /// The figure class and the frame class together are what the selectors in Deckkraftstil and
    /// Wechselstil match.
    /// </summary>
    private Image Figur(string figur, string klasse, double hoehe, string bild)
    {
        var image = new Image { Height = hoehe };
        image.Classes.Add(figur);
        image.Classes.Add(klasse);
        image.Source = Ressource(bild) as IImage;
        return image;
    }

    private Image Flocke(string klasse, double groesse, HorizontalAlignment seite, Thickness rand, int? spalte = null)
    {
        var flocke = new Image();
        flocke.Classes.Add(klasse);
        // Without a column the flake stays in column 0, which is the only column of a Grid without
        // column definitions.
        if (spalte is { } nummer)
        {
            Grid.SetColumn(flocke, nummer);
        }
        flocke.Width = groesse;
        flocke.Height = groesse;
        flocke.HorizontalAlignment = seite;
        flocke.VerticalAlignment = VerticalAlignment.Top;
        flocke.Margin = rand;
        flocke.Source = Ressource("PsBildSchneeflocke") as IImage;
        // Each flake gets its own TranslateTransform, which the X and Y setters in Flockenstil's
        // animations drive.
        flocke.RenderTransform = new TranslateTransform();
        return flocke;
    }

    private static KeyFrame Schluesselbild(string cue, params Setter[] setter)
    {
        // Invariant culture keeps cues such as 8.133% parseable under locales with a decimal
        // comma.
        var bild = new KeyFrame { Cue = Cue.Parse(cue, CultureInfo.InvariantCulture) };
        foreach (var s in setter)
        {
            bild.Setters.Add(s);
        }
        return bild;
    }

    /// <summary>
    /// For example, flocke1 falls 1000 px in 20 s. It fades in over the first 1.6 s, stays opaque
    /// until 16 s, then fades out. At the same time it sways between −5 and +5 px, taking 3.2 s
    /// each way with sine easing.
    /// </summary>
    private static Style Flockenstil(string klasse, int fallMs, int driftMs, double ausschlag)
    {
        var stil = new Style(x => x.OfType<Grid>().Class("laeuft").Descendant().OfType<Image>().Class(klasse));

        stil.Animations.Add(new Animation
        {
            Duration = TimeSpan.FromMilliseconds(fallMs),
            IterationCount = IterationCount.Infinite,
            Children =
            {
                Schluesselbild("0%", new Setter(TranslateTransform.YProperty, 0d), new Setter(Visual.OpacityProperty, 0d)),
                Schluesselbild("8%", new Setter(Visual.OpacityProperty, 1d)),
                Schluesselbild("80%", new Setter(Visual.OpacityProperty, 1d)),
                Schluesselbild("100%", new Setter(TranslateTransform.YProperty, 1000d), new Setter(Visual.OpacityProperty, 0d)),
            },
        });

        stil.Animations.Add(new Animation
        {
            Duration = TimeSpan.FromMilliseconds(driftMs),
            IterationCount = IterationCount.Infinite,
            PlaybackDirection = PlaybackDirection.Alternate,
            Easing = new SineEaseInOut(),
            Children =
            {
                Schluesselbild("0%", new Setter(TranslateTransform.XProperty, -ausschlag)),
                Schluesselbild("100%", new Setter(TranslateTransform.XProperty, ausschlag)),
            },
        });

        return stil;
    }

    /// <summary>
    /// Sets base opacity through a style: all frames at 0, then frame one at 1. Because that style
    /// is added later, the figure shows its first frame while no animation runs.
    /// </summary>
    private static Style Deckkraftstil(Func<Selector?, Selector> auswahl, double deckkraft)
    {
        var stil = new Style(auswahl);
        stil.Setters.Add(new Setter(Visual.OpacityProperty, deckkraft));
        return stil;
    }

    /// <summary>
    /// Fakes hard cuts between frames. Each frame holds its opacity and then switches within 0.2 %
    /// of the cycle, because values between keyframes are interpolated. The snowman cycle is 1000
    /// ms in 12 slots of 8.333 %, so s02 is visible from about 83 ms to 165 ms. The tree cycle is
    /// 1500 ms in six 250 ms slots, shown in the order t01, t02, t03, t01, t02, t03.
    /// </summary>
    private static Style Wechselstil(string figur, string klasse, int dauerMs, params (string Cue, double Deckkraft)[] bilder)
    {
        var animation = new Animation
        {
            Duration = TimeSpan.FromMilliseconds(dauerMs),
            IterationCount = IterationCount.Infinite,
        };
        foreach (var (cue, deckkraft) in bilder)
        {
            animation.Children.Add(Schluesselbild(cue, new Setter(Visual.OpacityProperty, deckkraft)));
        }

        var stil = new Style(x => x.OfType<Grid>().Class("laeuft").Descendant().OfType<Image>().Class(figur).Class(klasse));
        stil.Animations.Add(animation);
        return stil;
    }
}
