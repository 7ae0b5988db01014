/*
 * Builds in code the templates for the card view of incoming offers: a two-column UniformGrid as
 * the items panel, one row per axis, and a hint card. Themes and brushes are looked up by key in
 * the application resources when a template builds its control. The rows and cards bind by
 * property name to whatever item they display.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
/// <summary>Reiter "Bewerbungen": Facetten-Sicht auf eingehende Angebote — ein UniformGrid von
/// Karten statt eines Tabellen-Rasters. Jede Karte zeigt die Achsen nach Kriterium als rohe Zahl + Balken.</summary>
public partial class BewerbungenAnsicht : UserControl
{
    /// <summary>Zweispaltiges Raster für die Karten.</summary>
    internal static readonly FuncTemplate<Panel?> KartenRasterVorlage = new(() =>
    {
        var raster = new UniformGrid();
        // Template priority lets a locally set value still replace the column count.
        raster.SetValue(UniformGrid.ColumnsProperty, 2, BindingPriority.Template);
        return raster;
    });

    /// <summary>Eine Achse: Kriterium, rohe Zahl und Stufen-Balken.</summary>
    internal static readonly FuncDataTemplate<object> AchsenVorlage = new((_, _) => BaueAchsenZeile());

    /// <summary>Eine Hinweis-Karte mit Kopfzeile und Text.</summary>
    internal static readonly FuncDataTemplate<object> HinweisVorlage = new((_, _) => BaueHinweisKarte());

    /// <summary>
    /// Yields null when there is no current Application or the key is not found.
    /// </summary>
    private static object? Ressource(string schluessel) => Application.Current?.FindResource(schluessel);

    /// <summary>
    /// The as cast gives null for a missing key or a non-theme resource, so the control keeps its
    /// default theme.
    /// </summary>
    private static ControlTheme? Thema(string schluessel) => Ressource(schluessel) as ControlTheme;

    private static Control BaueAchsenZeile()
    {
        var zeile = new StackPanel { Margin = new Thickness(0, 0, 14, 12) };

        // The criterion docks left by default, and the raw value, as the last child, fills the
        // rest and right-aligns within it.
        var kopf = new DockPanel();
        zeile.Children.Add(kopf);

        var kriterium = new TextBlock { Theme = Thema("PsMessname") };
        kriterium.Bind(TextBlock.TextProperty, new Binding("Kriterium"));
        kopf.Children.Add(kriterium);

        var rohWert = new TextBlock
        {
            Theme = Thema("PsBody"),
            Margin = new Thickness(10, 0, 0, 0),
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = TextAlignment.Right,
            TextWrapping = TextWrapping.Wrap,
        };
        rohWert.Bind(TextBlock.TextProperty, new Binding("RohWert"));
        kopf.Children.Add(rohWert);

        var balken = new ProgressBar { Theme = Thema("PsWertBalken") };
        balken.Classes.Add("stufenfarbe");
        // One class is bound per level, stufe0 through stufe3. Each is toggled by what Gleich.Wert
        // returns for Stufe with that level's number as a string, so styles can colour the bar per
        // level.
        for (var stufe = 0; stufe <= 3; stufe++)
        {
            balken.BindClass("stufe" + stufe, new Binding("Stufe")
            {
                Converter = Gleich.Wert,
                ConverterParameter = stufe.ToString(),
            }, null!);
        }
        balken.Margin = new Thickness(0, 6, 0, 0);
        // Both defaults are set to 0, so a missing or null Balken shows an empty bar instead of no
        // value.
        balken.Bind(RangeBase.ValueProperty, new Binding("Balken")
        {
            Mode = BindingMode.OneWay,
            FallbackValue = 0d,
            TargetNullValue = 0d,
        });
        // Rows whose HatBalken is false show only the criterion and raw value.
        balken.Bind(Visual.IsVisibleProperty, new Binding("HatBalken"));
        zeile.Children.Add(balken);

        return zeile;
    }

    private static Control BaueHinweisKarte()
    {
        var karte = new Border
        {
            Margin = new Thickness(0, 0, 0, 6),
            Padding = new Thickness(10, 8, 10, 8),
            CornerRadius = new CornerRadius(12),
            Background = Ressource("PsBrushInputBg") as IBrush,
        };

        var inhalt = new StackPanel();
        karte.Child = inhalt;

        var kopfzeile = new TextBlock { Theme = Thema("PsMessname") };
        var titel = new Run();
        titel.Bind(Run.TextProperty, new Binding("Titel") { Mode = BindingMode.OneWay });
        kopfzeile.Inlines!.Add(titel);
        // The two added strings and the dot Run render the heading as "Titel · Herkunft".
        kopfzeile.Inlines.Add(" ");
        kopfzeile.Inlines.Add(new Run { Text = "·" });
        kopfzeile.Inlines.Add(" ");
        var herkunft = new Run();
        herkunft.Bind(Run.TextProperty, new Binding("Herkunft") { Mode = BindingMode.OneWay });
        kopfzeile.Inlines.Add(herkunft);
        inhalt.Children.Add(kopfzeile);

        var text = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontSize = 13,
            Margin = new Thickness(0, 3, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        // The description wraps within the card width.
        text.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));
        inhalt.Children.Add(text);

        return karte;
    }
}
