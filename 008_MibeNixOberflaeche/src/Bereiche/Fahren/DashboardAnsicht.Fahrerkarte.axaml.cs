/*
 * Builds one driver card entirely in code: a rounded Border that rebinds its DataContext to the
 * telemetry, a toggle header row, and a details grid with load, route and damage columns. The
 * header's checked state is the switch everything else follows: it is written two-way to Offen on
 * the item held by the surrounding ContentPresenter, and both the details grid and the chevron's
 * "offen" class read it straight from the button. Brushes and fonts come from this control's
 * resources through Pinsel and Schrift. The column headings are localised through Ueberschrift,
 * which is why the caller's service provider is passed down.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Das Fahrer-Dashboard: je Fahrer eine aufklappbare Karte mit Kopfzeile sowie Ladung, Route und Schaden.
/// </summary>
public partial class DashboardAnsicht : UserControl
{
    /// <summary>Baut die Karte eines Fahrers; ihr Inhalt liest die Telemetrie der Fahrerkarte.</summary>
    private Control BaueFahrerkarte(IServiceProvider dienste)
    {
        // ClipToBounds makes the 12 px rounded corners cut off child content too, not just the
        // border and background.
        var karte = new Border
        {
            Margin = new Thickness(0, 0, 0, 9),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            ClipToBounds = true,
            Background = Pinsel("PsBrushSurface"),
        };
        // From here on every binding without its own source reads from the telemetry object, not
        // the driver card around it. This includes Rollenfarbe on the next line.
        karte.Bind(StyledElement.DataContextProperty, new Binding("Stand"));
        // When Rollenfarbe is null, or the converter resource is missing or fails, the border falls back
        // to the normal border brush.
        karte.Bind(Border.BorderBrushProperty, new Binding("Rollenfarbe")
        {
            Converter = this.FindResource("PsRollenrand") as IValueConverter,
            FallbackValue = Pinsel("PsBrushBorder"),
            TargetNullValue = Pinsel("PsBrushBorder"),
        });

        // Header on top, details below; while the details are hidden, the stack shrinks to the
        // header alone.
        var stapel = new StackPanel();
        karte.Child = stapel;

        // Kopfzeile: Kuerzel, Beta-Marke, Name, Fahrzeug und Zustand
        var kopf = new ToggleButton { Name = "Kopf" };
        // Because the card's DataContext is now the telemetry, this path climbs to the nearest
        // ContentPresenter and reads Offen from its DataContext, the item itself. TwoWay lets a
        // click on the header write the new open state back to that item.
        kopf.Bind(ToggleButton.IsCheckedProperty, new Binding("DataContext.Offen")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ContentPresenter) },
            Mode = BindingMode.TwoWay,
        });
        kopf.Classes.Add("fahrerkopf");
        // While ZeigeMesswerte is false the header cannot be clicked, and the chevron is hidden
        // too, so the card offers no way to expand.
        kopf.Bind(InputElement.IsEnabledProperty, new Binding("ZeigeMesswerte"));
        stapel.Children.Add(kopf);

        // Columns in order: short code, beta mark, name, vehicle, state. Only the name column is
        // star-sized, so it takes whatever width the four Auto columns leave.
        var kopfzeile = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto") };
        kopf.Content = kopfzeile;

        var kuerzel = new Border
        {
            Margin = new Thickness(0, 0, 8, 0),
            Padding = new Thickness(6, 2),
            CornerRadius = new CornerRadius(4),
            VerticalAlignment = VerticalAlignment.Center,
            Background = Pinsel("PsBrushInputBg"),
            BorderThickness = new Thickness(1),
            BorderBrush = Pinsel("PsBrushBorder"),
        };
        kuerzel.Classes.Add("kuerzel");
        // Adds the "partner" style class only while IstPartner is true, so styles can set the
        // short-code box apart for partners.
        kuerzel.BindClass("partner", new Binding("IstPartner"), null);
        kuerzel.Bind(Visual.IsVisibleProperty, new Binding("ZeigeKuerzel"));
        var kuerzelText = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            Foreground = Pinsel("PsBrushTextMuted"),
        };
        kuerzelText.Bind(TextBlock.TextProperty, new Binding("Kuerzel"));
        kuerzel.Child = kuerzelText;
        kopfzeile.Children.Add(kuerzel);

        var beta = new Border
        {
            Margin = new Thickness(0, 0, 8, 0),
            Padding = new Thickness(6, 2),
            CornerRadius = new CornerRadius(4),
            VerticalAlignment = VerticalAlignment.Center,
            Background = new ImmutableSolidColorBrush(0x2632C8C8),
            Child = new TextBlock
            {
                Text = "BETA",
                FontFamily = Schrift("PsFont"),
                FontSize = 10.5,
                FontWeight = FontWeight.Bold,
                Foreground = Pinsel("PsBrushAccent"),
            },
        };
        // Column 1, directly after the short-code box. It is shown only for beta testers.
        Grid.SetColumn(beta, 1);
        beta.Bind(Visual.IsVisibleProperty, new Binding("IstBetaTester"));
        kopfzeile.Children.Add(beta);

        // Text and Schmuck are bound separately, so the decoration follows the telemetry
        // independently of the name.
        var name = new Schmuckname
        {
            FontFamily = Schrift("PsFontDisplay"),
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Pinsel("PsBrushTextPrimary"),
        };
        Grid.SetColumn(name, 2);
        name.Bind(Schmuckname.TextProperty, new Binding("Name"));
        name.Bind(Schmuckname.SchmuckProperty, new Binding("Schmuck"));
        kopfzeile.Children.Add(name);

        // Vehicle block in column 3, with 10 px on each side to keep it apart from the name and
        // the state.
        var fahrzeug = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(10, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(fahrzeug, 3);
        fahrzeug.Bind(Visual.IsVisibleProperty, new Binding("ZeigtFahrzeug"));
        kopfzeile.Children.Add(fahrzeug);

        var kennzeichen = new Border
        {
            Padding = new Thickness(7, 3),
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(0, 0, 6, 0),
            Background = Pinsel("PsBrushInputBg"),
            BorderThickness = new Thickness(1),
            BorderBrush = Pinsel("PsBrushBorder"),
        };
        // Only the plate box has a visibility binding. The model box below shows whenever the
        // vehicle block itself is visible.
        kennzeichen.Bind(Visual.IsVisibleProperty, new Binding("HatKennzeichen"));
        var kennzeichenText = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 11,
            Foreground = Pinsel("PsBrushAccent"),
        };
        kennzeichenText.Bind(TextBlock.TextProperty, new Binding("Kennzeichen"));
        kennzeichen.Child = kennzeichenText;
        fahrzeug.Children.Add(kennzeichen);

        var modell = new Border
        {
            Padding = new Thickness(7, 3),
            CornerRadius = new CornerRadius(4),
            Background = Pinsel("PsBrushInputBg"),
            BorderThickness = new Thickness(1),
            BorderBrush = Pinsel("PsBrushBorder"),
        };
        var modellText = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 11,
            Foreground = Pinsel("PsBrushTextQuiet"),
        };
        modellText.Bind(TextBlock.TextProperty, new Binding("Lkw"));
        modell.Child = modellText;
        fahrzeug.Children.Add(modell);

        var zustandLeiste = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(zustandLeiste, 4);
        kopfzeile.Children.Add(zustandLeiste);

        var zustand = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Right,
        };
        zustand.Classes.Add("zustand");
        // Each class is set only while Zustand equals its parameter, so at most one of "Verbunden"
        // and "Pause" is active at a time. "nurApp" follows NurApp independently and can be
        // combined with either.
        zustand.BindClass("Verbunden", new Binding("Zustand") { Converter = Gleich.Wert, ConverterParameter = "Verbunden" }, null);
        zustand.BindClass("Pause", new Binding("Zustand") { Converter = Gleich.Wert, ConverterParameter = "Pause" }, null);
        zustand.BindClass("nurApp", new Binding("NurApp"), null);
        zustand.Bind(TextBlock.TextProperty, new Binding("ZustandText"));
        zustandLeiste.Children.Add(zustand);

        // Points (0,0), (5,5) and (10,0) draw a V 10 wide and 5 high. Stretch.None keeps that
        // exact size inside the 10x5 box.
        var aufklapp = new Path
        {
            Data = Geometry.Parse("M 0 0 L 5 5 L 10 0"),
            Width = 10,
            Height = 5,
            Stretch = Stretch.None,
            Stroke = Pinsel("PsBrushTextQuiet"),
            StrokeThickness = 1.6,
            StrokeLineCap = PenLineCap.Round,
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        aufklapp.Classes.Add("aufklapp");
        // Source = kopf binds to the button itself rather than the DataContext, so styles for
        // .aufklapp.offen react to each toggle at once.
        aufklapp.BindClass("offen", new Binding("IsChecked") { Source = kopf }, null);
        aufklapp.Bind(Visual.IsVisibleProperty, new Binding("ZeigeMesswerte"));
        zustandLeiste.Children.Add(aufklapp);

        // Aufgeklappter Teil: Ladung, Route und Schaden
        var details = new Grid
        {
            Margin = new Thickness(18, 0, 18, 18),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        // Also read from the button, so the details show exactly while the header is checked,
        // whatever set that state.
        details.Bind(Visual.IsVisibleProperty, new Binding("IsChecked") { Source = kopf });
        stapel.Children.Add(details);

        // Separator in row 0: a 1 px line at half opacity with 16 px below it before the columns.
        details.Children.Add(new Border
        {
            Height = 1,
            Margin = new Thickness(0, 0, 0, 16),
            Background = Pinsel("PsBrushBorder"),
            Opacity = 0.5,
        });

        // Two fixed 24 px gaps, and the rest is split 1 : 1.3 : 0.9. For example, 584 px gives 536
        // px to share, which becomes 167.5, 217.75 and 150.75 px.
        var spalten = new Grid { ColumnDefinitions = new ColumnDefinitions("*,24,1.3*,24,0.9*") };
        Grid.SetRow(spalten, 1);
        details.Children.Add(spalten);

        var ladung = new StackPanel();
        // Load and route are hidden without an order, but their column definitions keep their
        // widths. The damage column has no visibility binding and always shows in an expanded
        // card.
        ladung.Bind(Visual.IsVisibleProperty, new Binding("HatAuftrag"));
        spalten.Children.Add(ladung);

        // Each heading is a separate TextBlock from Ueberschrift, resolved with the same service
        // provider.
        ladung.Children.Add(Ueberschrift("LADUNG", dienste));

        var ladungName = new TextBlock
        {
            FontFamily = Schrift("PsFontDisplay"),
            FontSize = 16,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = Pinsel("PsBrushTextPrimary"),
        };
        ladungName.Bind(TextBlock.TextProperty, new Binding("Fracht"));
        ladung.Children.Add(ladungName);

        var ladungDetail = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 12,
            Margin = new Thickness(0, 4, 0, 0),
            Foreground = Pinsel("PsBrushTextQuiet"),
        };
        ladungDetail.Bind(TextBlock.TextProperty, new Binding("FrachtGewichtText"));
        ladung.Children.Add(ladungDetail);

        var hinweis = new Border
        {
            Padding = new Thickness(7, 3),
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = Pinsel("PsBrushInputBg"),
            BorderThickness = new Thickness(1),
            BorderBrush = Pinsel("PsBrushBorder"),
        };
        // The order-id chip shows only when ZeigeAuftragId is true, independently of the order
        // text it displays.
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("ZeigeAuftragId"));
        var hinweisText = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 11,
            Foreground = Pinsel("PsBrushAccent"),
        };
        hinweisText.Bind(TextBlock.TextProperty, new Binding("AuftragText"));
        hinweis.Child = hinweisText;
        ladung.Children.Add(hinweis);

        var auftraggeber = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 12,
            Margin = new Thickness(0, 10, 0, 0),
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = Pinsel("PsBrushTextQuiet"),
        };
        auftraggeber.Bind(TextBlock.TextProperty, new Binding("VonFirma"));
        ladung.Children.Add(auftraggeber);

        var route = new StackPanel();
        Grid.SetColumn(route, 2);
        route.Bind(Visual.IsVisibleProperty, new Binding("HatAuftrag"));
        spalten.Children.Add(route);

        route.Children.Add(Ueberschrift("ROUTE", dienste));

        // Column 0 (12 px) holds the dots and the connecting line, column 1 is a 10 px gap, and
        // column 2 holds the text. The 12 px middle row sets the line's length.
        var strecke = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("12,10,*"),
            RowDefinitions = new RowDefinitions("Auto,12,Auto"),
        };
        route.Children.Add(strecke);

        // Start marker in row 0, column 0: drawn as an outline only, while the destination dot is
        // filled with the accent brush.
        strecke.Children.Add(new Ellipse
        {
            Width = 7,
            Height = 7,
            Stroke = Pinsel("PsBrushTextQuiet"),
            StrokeThickness = 1,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        });

        var start = new TextBlock
        {
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = Pinsel("PsBrushTextMuted"),
        };
        Grid.SetColumn(start, 2);
        start.Bind(TextBlock.TextProperty, new Binding("VonZeile"));
        strecke.Children.Add(start);

        // With no Height set, the 1 px wide rectangle stretches over the whole 12 px row between
        // the two dots.
        var linie = new Rectangle
        {
            Width = 1,
            Fill = Pinsel("PsBrushBorder"),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetRow(linie, 1);
        strecke.Children.Add(linie);

        var zielPunkt = new Ellipse
        {
            Width = 7,
            Height = 7,
            Fill = Pinsel("PsBrushAccent"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetRow(zielPunkt, 2);
        strecke.Children.Add(zielPunkt);

        var ziel = new TextBlock
        {
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = Pinsel("PsBrushAccent"),
        };
        Grid.SetRow(ziel, 2);
        Grid.SetColumn(ziel, 2);
        ziel.Bind(TextBlock.TextProperty, new Binding("NachZeile"));
        strecke.Children.Add(ziel);

        // Maximum = 1 means Fortschritt is read as a fraction: for example, 0.25 fills a quarter
        // of the bar. OneWay matters because RangeBase.Value binds two-way by default and clamps
        // values to the range, so this keeps a clamped value from being written back to
        // Fortschritt.
        var fortschritt = new ProgressBar
        {
            Theme = this.FindResource("PsWertBalken") as ControlTheme,
            Margin = new Thickness(0, 14, 0, 0),
            Maximum = 1,
        };
        fortschritt.Bind(RangeBase.ValueProperty, new Binding("Fortschritt") { Mode = BindingMode.OneWay });
        route.Children.Add(fortschritt);

        var restweg = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 12,
            Margin = new Thickness(0, 7, 0, 0),
            Foreground = Pinsel("PsBrushTextQuiet"),
        };
        restweg.Bind(TextBlock.TextProperty, new Binding("Reststrecke"));
        route.Children.Add(restweg);

        var schaden = new StackPanel();
        Grid.SetColumn(schaden, 4);
        spalten.Children.Add(schaden);

        schaden.Children.Add(Ueberschrift("SCHADEN", dienste));

        // Both factories ignore their arguments and build fresh controls on each call. Each damage
        // item gets its data through the DataContext the ItemsControl gives its containers, not
        // through the lambda.
        var schadenListe = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => BaueSchadenLeiste(dienste)),
            ItemTemplate = new FuncDataTemplate<Messwert>((_, _) => BaueMesswert(dienste)),
        };
        schadenListe.Bind(ItemsControl.ItemsSourceProperty, new Binding("Messwerte"));
        schaden.Children.Add(schadenListe);

        return karte;
    }

    /// <summary>
    /// Builds a small heading whose text is looked up by key through TextExtension.
    /// </summary>
    private TextBlock Ueberschrift(string schluessel, IServiceProvider dienste)
    {
        var ueberschrift = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 10,
            Margin = new Thickness(0, 0, 0, 9),
            Foreground = Pinsel("PsBrushTextQuiet"),
        };
        // ProvideValue needs the service provider that the caller passes through. If the result is
        // a binding, the heading follows it, for example when the language changes. Any other
        // value is shown once as a string, and a null result leaves the text empty.
        var wert = new TextExtension(schluessel).ProvideValue(dienste);
        if (wert is BindingBase bindung)
            ueberschrift.Bind(TextBlock.TextProperty, bindung);
        else
            ueberschrift.Text = wert?.ToString();
        return ueberschrift;
    }

    /// <summary>
    /// Returns null when the key is missing or the resource is not a brush. The property it is
    /// assigned to then stays unset.
    /// </summary>
    private IBrush? Pinsel(string schluessel) => this.FindResource(schluessel) as IBrush;

    /// <summary>
    /// Unlike Pinsel, falls back to FontFamily.Default, so a missing font key never leaves a
    /// TextBlock without a font.
    /// </summary>
    private FontFamily Schrift(string schluessel) => this.FindResource(schluessel) as FontFamily ?? FontFamily.Default;
}
