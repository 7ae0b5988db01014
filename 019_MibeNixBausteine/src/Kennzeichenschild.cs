/*
 * Draws a vehicle number plate as a WPF control, using only elements built in code and no images.
 * Each change to Kennzeichen, Land, Schildhoehe, IstEingabe or NurBand runs Baue. Baue replaces
 * Content with a fresh tree: an optional country band, an optional right stripe and the lettering,
 * set in a card with a gradient and a separate shadow layer. Colours and band layout come from the
 * Schildvorlage looked up by the upper-cased country code. In input mode the lettering is a
 * TextBox whose edits are written back into Kennzeichen; the _tippt flag suppresses the rebuild
 * meanwhile, so the box keeps focus and caret. On German plates a hyphen or colon in the text is
 * shown as two round stickers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MibeNix.Contracts.Karte;
using Path = System.Windows.Shapes.Path;

namespace MibeNix.Bausteine;

public sealed class Kennzeichenschild : UserControl
{
    /// <summary>
    /// Reference year for the colour cycle: in this year the first entry of Jahresfarben is used.
    /// </summary>
    private const int Farbjahr = 2025;
    // Die Plakettenfarbe wechselt mit jedem Jahr durch eine feste Reihe.
    private static readonly Color[] Jahresfarben =
    [
        Color.FromRgb(0xDD, 0x79, 0x07),
        Color.FromRgb(0x10, 0x61, 0xA0),
        Color.FromRgb(0xDD, 0xCD, 0x5A),
        Color.FromRgb(0x8E, 0x40, 0x2A),
        Color.FromRgb(0xD5, 0xA0, 0xA8),
        Color.FromRgb(0x57, 0xA6, 0x39),
    ];

    private static Color Pruefplakettenfarbe
    {
        get
        {
            // Adding the length and taking the modulo a second time keeps the index in 0..5 also
            // for years before Farbjahr, where C# % alone would give a negative number. One year
            // earlier gives (-1 % 6 + 6) % 6 = 5, the last colour; two years later gives index 2.
            // The year is read on every access, so a rebuild after the turn of the year picks the
            // next colour.
            var schritt = ((DateTime.Now.Year - Farbjahr) % Jahresfarben.Length + Jahresfarben.Length) % Jahresfarben.Length;
            return Jahresfarben[schritt];
        }
    }

    /// <summary>
    /// It is two-way by default so that a binding on Kennzeichen receives what is typed in input
    /// mode. Changes go through AufKennzeichen rather than straight to Baue, so the rebuild can be
    /// skipped while typing.
    /// </summary>
    public static readonly DependencyProperty KennzeichenProperty =
        DependencyProperty.Register("Kennzeichen", typeof(string), typeof(Kennzeichenschild),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (wer, _) => ((Kennzeichenschild)wer).AufKennzeichen()));

    // Tippt der Mensch gerade in das Schild, baut sich der Eingabebereich nicht
    // neu auf, sonst würden Cursor und Plakettenumbruch unter ihm springen.
    private bool _tippt;

    /// <summary>
    /// Like Land, Schildhoehe and NurBand, every change rebuilds the whole plate at once.
    /// </summary>
    public static readonly DependencyProperty IstEingabeProperty =
        DependencyProperty.Register("IstEingabe", typeof(bool), typeof(Kennzeichenschild),
            new FrameworkPropertyMetadata(false, (wer, _) => ((Kennzeichenschild)wer).Baue()));

    public bool IstEingabe
    {
        get => (bool)GetValue(IstEingabeProperty);
        set => SetValue(IstEingabeProperty, value);
    }

    // Zeigt nur das Landesband, ohne Ziffern.
    public static readonly DependencyProperty NurBandProperty =
        DependencyProperty.Register("NurBand", typeof(bool), typeof(Kennzeichenschild),
            new FrameworkPropertyMetadata(false, (wer, _) => ((Kennzeichenschild)wer).Baue()));

    public bool NurBand
    {
        get => (bool)GetValue(NurBandProperty);
        set => SetValue(NurBandProperty, value);
    }

    private void AufKennzeichen()
    {
        // A change that comes from the TextBox's own TextChanged handler returns here, because
        // rebuilding would replace the very TextBox being typed in. Changes from bindings or code
        // still rebuild.
        if (_tippt) return;
        Baue();
    }

    public static readonly DependencyProperty LandProperty =
        DependencyProperty.Register("Land", typeof(string), typeof(Kennzeichenschild),
            new FrameworkPropertyMetadata("DE", (wer, _) => ((Kennzeichenschild)wer).Baue()));

    /// <summary>
    /// Plate height in device-independent units. All widths, fonts, margins and radii below scale
    /// from it, and Baue raises anything under 16, zero and negatives included, to 16.
    /// </summary>
    public static readonly DependencyProperty SchildhoeheProperty =
        DependencyProperty.Register("Schildhoehe", typeof(double), typeof(Kennzeichenschild),
            new FrameworkPropertyMetadata(26.0, (wer, _) => ((Kennzeichenschild)wer).Baue()));

    public string Kennzeichen
    {
        get => (string)GetValue(KennzeichenProperty);
        set => SetValue(KennzeichenProperty, value);
    }

    public string Land
    {
        get => (string)GetValue(LandProperty);
        set => SetValue(LandProperty, value);
    }

    public double Schildhoehe
    {
        get => (double)GetValue(SchildhoeheProperty);
        set => SetValue(SchildhoeheProperty, value);
    }

    public Kennzeichenschild()
    {
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Center;
        // WPF does not run property-changed callbacks for default values, so without this call the
        // control would stay empty until the first property change.
        Baue();
    }

    /// <summary>
    /// Null, empty and the value "no_flag" all yield an empty code. Anything else is upper-cased
    /// invariantly, so "de" counts as German just like "DE".
    /// </summary>
    private string Kuerzel => Land is { Length: > 0 } kuerzel and not "no_flag"
        ? kuerzel.ToUpperInvariant()
        : "";

    /// <summary>
    /// It is looked up anew on every access, so Grundton, Randton and Schriftton each query
    /// Schildvorlagen.Fuer again.
    /// </summary>
    private Schildvorlage Vorlage => Schildvorlagen.Fuer(Kuerzel);

    // Nur das deutsche Schild trägt Plaketten zwischen den Kennzahlen.
    private bool IstDeutsch => Kuerzel == "DE";

    /// <summary>
    /// Parses strings with the WPF ColorConverter, such as "#RRGGBB" or a known colour name; a
    /// string it cannot parse throws.
    /// </summary>
    private static Color Ton(string hex) => (Color)ColorConverter.ConvertFromString(hex)!;

    private Color Grundton => Ton(Vorlage.Grund);
    private Color Randton => Ton(Vorlage.Rand);
    private Color Schriftton => Ton(Vorlage.Schrift);

    private void Baue()
    {
        // Scales each channel by 0.94 and truncates, so 200 becomes 188 and 255 becomes 239.
        Color Abgedunkelt(Color farbe) => Color.FromRgb(
            (byte)(farbe.R * 0.94), (byte)(farbe.G * 0.94), (byte)(farbe.B * 0.94));

        var hoehe = Math.Max(16, Schildhoehe);
        var vorlage = Vorlage;

        // NurBand mode skips the card, the shadow and the lettering, and shows only the narrow
        // mark from Bandmarke.
        if (NurBand)
        {
            Content = Bandmarke(hoehe, vorlage);
            return;
        }

        // With LastChildFill the last added child takes the remaining width. The band and the
        // stripe must therefore be added before Beschriftung; otherwise the lettering would dock
        // left and the stripe would fill.
        var feld = new DockPanel { LastChildFill = true };
        if (vorlage.HatBand)
        {
            var band = Landesfeld(hoehe, vorlage);
            DockPanel.SetDock(band, vorlage.Seite == Bandseite.Rechts ? Dock.Right : Dock.Left);
            feld.Children.Add(band);
        }
        // The stripe docks right after the band. If the band is also on the right, the band ends
        // up outermost because it was added first.
        if (vorlage.HatRechtsstreifen)
        {
            var streifen = new Border
            {
                Width = hoehe * 0.26,
                Background = new SolidColorBrush(Ton(vorlage.Rechtsstreifen))
            };
            DockPanel.SetDock(streifen, Dock.Right);
            feld.Children.Add(streifen);
        }
        feld.Children.Add(Beschriftung(hoehe));

        // Vertical gradient: the template's base colour at top and bottom, with the darkened
        // colour from Abgedunkelt at 55 percent of the height.
        var verlauf = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(0, 1),
            GradientStops =
            [
                new GradientStop(Grundton, 0),
                new GradientStop(Abgedunkelt(Grundton), 0.55),
                new GradientStop(Grundton, 1)
            ]
        };
        // Once frozen, the brush can no longer be modified. The same instance serves as Background
        // for both karte and schatten.
        verlauf.Freeze();

        // The inner frame carries the coloured rim, inset 5 percent of the height from the card
        // edge. Its thickness never drops below 1: at height 16 the product 0.72 becomes 1, and at
        // the default 26 it is 1.17.
        var karteninnen = new Border()
        {
            CornerRadius = new CornerRadius(hoehe * 0.09),
            BorderBrush = new SolidColorBrush(Randton),
            BorderThickness = new Thickness(Math.Max(1, hoehe * 0.045)),
            Margin = new Thickness(hoehe * 0.05),
            Child = feld
        };
        // The card clips its children to its layout rectangle. MinWidth is 2.2 times the height,
        // so 57.2 at the default 26.
        var karte = new Border()
        {
            Height = hoehe,
            MinWidth = hoehe * 2.2,
            CornerRadius = new CornerRadius(hoehe * 0.13),
            Background = verlauf,
            ClipToBounds = true,
            Child = karteninnen
        };
        // The shadow lives on a separate border of the same size and shape. Being first in the
        // Grid, it is drawn beneath karte, and Direction 270 casts it downward.
        var schatten = new Border()
        {
            Height = hoehe,
            MinWidth = hoehe * 2.2,
            CornerRadius = new CornerRadius(hoehe * 0.13),
            Background = verlauf,
            Effect = new DropShadowEffect
            {
                BlurRadius = hoehe * 0.22,
                ShadowDepth = hoehe * 0.06,
                Direction = 270,
                Opacity = 0.45,
                Color = Colors.Black,
                RenderingBias = RenderingBias.Quality
            }
        };

        // Replacing Content discards the previous tree, including any TextBox; that is why
        // AufKennzeichen avoids getting here while typing.
        Content = new Grid { Children = { schatten, karte } };
    }

    // Das schmale Landesband ohne Ziffern.
    private Border Bandmarke(double hoehe, Schildvorlage vorlage)
    {
        // With a band, the mark shows the band itself; without one it shows only the code letters,
        // in the font colour on the base colour.
        var inhalt = vorlage.HatBand
            ? (FrameworkElement)Landesfeld(hoehe, vorlage)
            : new TextBlock
            {
                Text = Kuerzel,
                FontSize = hoehe * 0.30,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Schriftton),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        // Overrides the width of 0.36 times the height that Landesfeld sets, so the band fills the
        // whole mark.
        inhalt.Width = hoehe * 0.72;
        return new Border
        {
            Height = hoehe,
            Width = hoehe * 0.72,
            CornerRadius = new CornerRadius(hoehe * 0.13),
            Background = new SolidColorBrush(vorlage.HatBand ? Ton(vorlage.Bandgrund) : Grundton),
            BorderThickness = new Thickness(Math.Max(1, hoehe * 0.04)),
            BorderBrush = new SolidColorBrush(Randton),
            ClipToBounds = true,
            Child = inhalt
        };
    }

    // Das Landesband: oben das Symbol des Landes, darunter das
    // Nationalitätszeichen in der Schriftfarbe des Bands.
    private Border Landesfeld(double hoehe, Schildvorlage vorlage)
    {
        var gitter = new Grid();
        // The stars split the band height 1.35 : 1, giving the image row about 57 percent.
        gitter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.35, GridUnitType.Star) }); // Bildfeld
        gitter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });    // Zeichen
        // Bandart values other than Sternenkreis and Flagge, NurZeichen included, get an empty
        // Border as their image.
        UIElement bild = vorlage.Band switch
        {
            Bandart.Sternenkreis => Sternenkreis(hoehe * 0.26),
            Bandart.Flagge => Flagge(vorlage.Flaggenland, hoehe * 0.28),
            _ => new Border()
        };
        Grid.SetRow(bild, 0);
        gitter.Children.Add(bild);

        var zeichen = Kennzeichenmuster.Nationalitaetszeichen(Kuerzel);
        var nationalitaet = new TextBlock
        {
            Text = zeichen,
            FontSize = hoehe * (zeichen.Length >= 3 ? 0.23 : 0.30),
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Ton(vorlage.Bandschrift)),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // For NurZeichen the sign spans both rows and is centred over the full band height, since
        // row 0 holds only an empty Border.
        Grid.SetRow(nationalitaet, vorlage.Band == Bandart.NurZeichen ? 0 : 1);
        if (vorlage.Band == Bandart.NurZeichen) Grid.SetRowSpan(nationalitaet, 2);
        gitter.Children.Add(nationalitaet);

        return new Border
        {
            Width = hoehe * 0.36,
            Background = new SolidColorBrush(Ton(vorlage.Bandgrund)),
            Child = gitter
        };
    }

    // Einige Flaggen, in den Landesfarben gemalt, damit keine Bilder geladen
    // werden müssen.
    private static UIElement Flagge(string land, double groesse)
    {
        // By default the flag is groesse wide and 0.72 times groesse high. Codes not listed below
        // return an empty Border, so their band shows no image.
        var flagge = new Grid { Width = groesse, Height = groesse * 0.72, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        switch (land)
        {
            case "CH":
                // The Swiss flag is square, with sides of 80 percent of groesse.
                flagge.Width = groesse * 0.80;
                flagge.Height = groesse * 0.80;
                flagge.Background = new SolidColorBrush(Color.FromRgb(0xD5, 0x2B, 0x1E));
                flagge.Children.Add(Kreuz(Colors.White, groesse * 0.22, mittig: true));
                break;
            // Each Nordic cross is two Kreuz layers: the wider white one first, then the narrower
            // coloured one, which is drawn over it because it is added later.
            case "NO":
                flagge.Background = new SolidColorBrush(Color.FromRgb(0xBA, 0x0C, 0x2F));
                flagge.Children.Add(Kreuz(Colors.White, groesse * 0.30, mittig: false));
                flagge.Children.Add(Kreuz(Color.FromRgb(0x00, 0x20, 0x68), groesse * 0.16, mittig: false));
                break;
            case "IS":
                flagge.Background = new SolidColorBrush(Color.FromRgb(0x00, 0x35, 0x97));
                flagge.Children.Add(Kreuz(Colors.White, groesse * 0.30, mittig: false));
                flagge.Children.Add(Kreuz(Color.FromRgb(0xD7, 0x28, 0x28), groesse * 0.16, mittig: false));
                break;
            case "BY":
                // Belarus wie auf der Straße: roter Streifen oben, grüner unten.
                flagge.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                flagge.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // rot gets no row and so stays in row 0, which takes two thirds of the height;
                // gruen takes the remaining third.
                var rot = new Border { Background = new SolidColorBrush(Color.FromRgb(0xCE, 0x11, 0x26)) };
                var gruen = new Border { Background = new SolidColorBrush(Color.FromRgb(0x00, 0x9A, 0x3E)) };
                Grid.SetRow(gruen, 1);
                flagge.Children.Add(rot);
                flagge.Children.Add(gruen);
                break;
            default:
                // Any other code discards the Grid built above.
                return new Border();
        }
        return flagge;
    }

    /// <summary>
    /// The horizontal bar spans the full width and is centred vertically. With mittig, both bars
    /// are centred and shortened by 0.9 times the thickness at each end. Otherwise the vertical bar
    /// runs the full height with its left edge at 1.1 times the thickness, so a thickness of 3 puts
    /// it at 3.3.
    /// </summary>
    private static Grid Kreuz(Color farbe, double staerke, bool mittig)
    {
        var kreuz = new Grid();
        kreuz.Children.Add(new Border { Height = staerke, Background = new SolidColorBrush(farbe), VerticalAlignment = VerticalAlignment.Center, Margin = mittig ? new Thickness(staerke * 0.9, 0, staerke * 0.9, 0) : new Thickness() });
        kreuz.Children.Add(new Border { Width = staerke, Background = new SolidColorBrush(farbe), HorizontalAlignment = mittig ? HorizontalAlignment.Center : HorizontalAlignment.Left, Margin = mittig ? new Thickness(0, staerke * 0.9, 0, staerke * 0.9) : new Thickness(staerke * 1.1, 0, 0, 0) });
        return kreuz;
    }

    // Der Sternenkreis des EU-Schilds: zwölf goldene fünfzackige Sterne im Kreis.
    private static readonly Color Eublau = Color.FromRgb(0x00, 0x33, 0x99);
    private static readonly Color Eugold = Color.FromRgb(0xFF, 0xCC, 0x00);

    private static Path Sternenkreis(double durchmesser)
    {
        // Star centres sit on a circle of radius bahn = r − sternRadius, which keeps every tip
        // inside the square. For a diameter of 10: r = 5, star radius 1.1, bahn 3.9, so the top
        // star's centre is at (5, 1.1) and its tip touches y = 0.
        var r = durchmesser / 2;
        var sternRadius = durchmesser * 0.11;
        var bahn = r - sternRadius;
        var figur = new GeometryGroup { FillRule = FillRule.Nonzero };
        for (var i = 0; i < 12; i++)
        {
            var winkel = i * Math.PI / 6;    // zwölf Sterne im Ring, oben beginnend
            // Because x adds the sine and y subtracts the cosine, i = 0 is at the top and rising i
            // moves clockwise on screen, where y grows downward. For example, i = 3 lands at (r +
            // bahn, r), on the right.
            figur.Children.Add(Sternform(r + bahn * Math.Sin(winkel), r - bahn * Math.Cos(winkel), sternRadius));
        }
        figur.Freeze();
        var pfad = new Path { Data = figur, Fill = new SolidColorBrush(Eugold) };
        pfad.Width = durchmesser;
        pfad.Height = durchmesser;
        pfad.HorizontalAlignment = HorizontalAlignment.Center;
        pfad.VerticalAlignment = VerticalAlignment.Center;
        return pfad;
    }

    private static PathGeometry Sternform(double x, double y, double radius)
    {
        var ecken = new PointCollection();
        // Ten corners alternate between the outer radius and an inner radius of 0.382 times it, 36
        // degrees apart. Starting at −90 degrees puts the first outer tip straight above the
        // centre.
        for (var i = 0; i < 10; i++)
        {
            var weite = i % 2 == 0 ? radius : radius * 0.382;
            var winkel = i * Math.PI / 5 - Math.PI / 2;
            ecken.Add(new Point(x + weite * Math.Cos(winkel), y + weite * Math.Sin(winkel)));
        }
        var umriss = new PathFigure { StartPoint = ecken[0], IsClosed = true, IsFilled = true };
        // The first corner becomes StartPoint and is removed before the other nine form the
        // PolyLineSegment; IsClosed adds the last edge back to it. The segment is created
        // unstroked, so the star is fill only.
        ecken.RemoveAt(0);
        umriss.Segments.Add(new PolyLineSegment(ecken, false));
        var geometrie = new PathGeometry();
        geometrie.Figures.Add(umriss);
        return geometrie;
    }

    // Am deutschen Schild nehmen Plaketten denselben Platz zwischen Kreisnummer
    // und Zulassungsnummer ein wie am Original.
    private UIElement Beschriftung(double hoehe)
    {
        // The index of the first hyphen or colon, or -1 if there is none. Any later separators
        // remain in the right-hand text.
        var trenner = (Kennzeichen ?? "").IndexOfAny(['-', ':']);
        var inhalt = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(hoehe * 0.2, 0, hoehe * 0.2, 0)
        };

        // Am eigenen Schild tippt der Mensch sein Kennzeichen ein, Bindestrich
        // oder Doppelpunkt setzt die Plaketten.
        if (IstEingabe)
        {
            // Input mode takes precedence, so no stickers are shown while editing, even on a
            // German plate.
            inhalt.Children.Add(Eingabefeld(hoehe));
            return inhalt;
        }

        // Am deutschen Schild stehen die Plaketten zwischen Kreisnummer und
        // Zulassungsnummer.
        if (IstDeutsch && trenner > 0)
        {
            // Requires trenner > 0, so a leading separator such as "-123" falls to the unsplit
            // branch. Example: "HH-PS 1234" gives trenner 2 and is shown as "HH", the stickers,
            // then "PS 1234", with outer spaces trimmed.
            inhalt.Children.Add(Schrift((Kennzeichen ?? "")[..trenner].Trim(), hoehe));
            inhalt.Children.Add(Plaketten(hoehe));
            inhalt.Children.Add(Schrift((Kennzeichen ?? "")[(trenner + 1)..].Trim(), hoehe));
        }
        else
        {
            // Other countries, and German text without a separator, show the text as entered,
            // separators included.
            inhalt.Children.Add(Schrift(Kennzeichen ?? "", hoehe));
        }
        return inhalt;
    }

    // Zwei Plaketten am deutschen Schild: oben die Prüfplakette mit der
    // Jahreszahl, darunter die Zulassungsplakette.
    private static StackPanel Plaketten(double hoehe)
    {
        // The test sticker (0.34 times the height) is stacked above the registration sticker (0.30
        // times), 0.05 apart, with side margins of 0.12 times the height.
        var plaketten = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(hoehe * 0.12, 0, hoehe * 0.12, 0)
        };
        plaketten.Children.Add(Pruefplakette(hoehe * 0.34));
        plaketten.Children.Add(Zulassungsplakette(hoehe * 0.30, hoehe * 0.05));
        return plaketten;
    }

    private TextBox Eingabefeld(double hoehe)
    {
        // Styled like the printed lettering: same font size and family as Schrift, transparent,
        // with no border or padding. MaxLength limits typed input to 16 characters.
        var feld = new TextBox
        {
            Text = Kennzeichen ?? "",
            MinWidth = hoehe * 4.2,
            MaxLength = 16,
            CharacterCasing = CharacterCasing.Upper,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            FontSize = hoehe * 0.6,
            FontWeight = FontWeights.Bold,
            FontFamily = new FontFamily("Arial Narrow, Segoe UI Semibold, Segoe UI"),
            Foreground = new SolidColorBrush(Schriftton),
            CaretBrush = new SolidColorBrush(Schriftton),
            SelectionBrush = new SolidColorBrush(Eublau),
            SelectionOpacity = 0.3,
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Bindestrich oder Doppelpunkt setzt die Plaketten, zum Beispiel HH-PS 1234"
        };
        // Jeder Tastendruck wird sofort ins Kennzeichen zurückgeschrieben, ohne
        // dass sich das Schild dabei neu aufbaut.
        feld.TextChanged += (_, _) =>
        {
            // The assignment raises the Kennzeichen callback synchronously inside this handler,
            // where AufKennzeichen sees the flag and skips the rebuild. Clearing the flag
            // afterwards lets outside changes rebuild again.
            _tippt = true;
            Kennzeichen = feld.Text;
            _tippt = false;
        };
        return feld;
    }

    /// <summary>
    /// The font family is a WPF fallback list: Arial Narrow first, then the Segoe faces when it is
    /// missing.
    /// </summary>
    private TextBlock Schrift(string text, double hoehe) => new()
    {
        Text = text,
        FontSize = hoehe * 0.6,
        FontWeight = FontWeights.Bold,
        FontFamily = new FontFamily("Arial Narrow, Segoe UI Semibold, Segoe UI"),
        Foreground = new SolidColorBrush(Schriftton),
        VerticalAlignment = VerticalAlignment.Center
    };

    private static Grid Pruefplakette(double groesse)
    {
        var plakette = new Grid { Width = groesse, Height = groesse };
        plakette.Children.Add(new Ellipse
        {
            Fill = new SolidColorBrush(Pruefplakettenfarbe),
            Stroke = Brushes.Black,
            StrokeThickness = 0.5
        });
        // Since the sticker is 0.34 times the plate height, 11 corresponds to a height of about
        // 32.4. At the default 26 the sticker is 8.84 and shows no digits.
        if (groesse >= 11) // im engsten Maßstab ist die Ziffer nicht mehr zu lesen
        {
            plakette.Children.Add(new TextBlock
            {
                Text = (DateTime.Now.Year % 100).ToString("00"),
                FontSize = groesse * 0.48,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });
        }
        return plakette;
    }

    // Gold mit schwarzem Mittelkreis.
    private static Grid Zulassungsplakette(double groesse, double abstand)
    {
        // The top margin separates it from the test sticker above.
        var plakette = new Grid { Width = groesse, Height = groesse, Margin = new Thickness(0, abstand, 0, 0) };
        plakette.Children.Add(new Ellipse
        {
            Fill = new SolidColorBrush(Color.FromRgb(0xE8, 0xB4, 0x0B)),
            Stroke = Brushes.Black,
            StrokeThickness = 0.5
        });
        // Inset by 0.24 times groesse on each side, the dark centre has a diameter of 0.52 times
        // groesse.
        plakette.Children.Add(new Ellipse
        {
            Fill = new SolidColorBrush(Color.FromRgb(0x1A, 0x1A, 0x1A)),
            Margin = new Thickness(groesse * 0.24)
        });
        return plakette;
    }
}
