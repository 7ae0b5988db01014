/*
 * Builds the Avalonia control themes and templates this view uses for framed fields, small square
 * buttons and card-style list items, and yields the weekday columns of a fixed date range. Each
 * theme pairs a ControlTheme with a code-built template whose outer Border is named Rand. The
 * themes' state styles (hover, disabled, selected) find that Border by name, so template and theme
 * must keep the same name. Brushes come from dynamic resources and follow resource changes at run
 * time. The compact item theme is an instance method because it looks up its base theme through
 * this control's resources.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using MibeNix.Fahrt;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Personal-Ansicht mit den Themen für Knöpfe und Auswahl-Einträge. Der Kalender-Streifen
/// der Werktage (GeneriereTage) stammt aus einer anderen Fassung und wird nicht gezeigt.
/// </summary>
public partial class PersonalAnsicht : UserControl
{
    /// <summary>
    /// Services passed to the constructor; the parameterless constructor leaves all three null.
    /// </summary>
    private readonly IDispoplanquelle _dispo;
    private readonly SteamLoginFlow _anmeldung;
    private readonly Ereignismelder _veranstaltung;

    private sealed class TagsSpalte
    {
        /// <summary>Rohes Datum (yyyy-MM-dd).</summary>
        public string Roh { get; init; } = "";
        /// <summary>
        /// Carries the same date as Roh in day.month.year order for display; both values are built
        /// in GeneriereTage.
        /// </summary>
        public string Label { get; init; } = "";
    }

    /// <summary>
    /// Calls the full constructor with null for every service, so code using the fields must cope
    /// with null when the view is built this way.
    /// </summary>
    public PersonalAnsicht() : this(null!, null!, null!) { }

    public PersonalAnsicht(
        IDispoplanquelle dispo,
        SteamLoginFlow anmeldung,
        Ereignismelder veranstaltung)
    {
        InitializeComponent();
        Verbinde();
        // The fields are assigned only after InitializeComponent and Verbinde return, so anything
        // those two calls run still sees them as null.
        _dispo = dispo;
        _anmeldung = anmeldung;
        _veranstaltung = veranstaltung;
    }

    /// <summary>
    /// Werktage vom 26.02. (Do) bis 24.03. (Di). Samstage und Sonntage werden ausgelassen.
    /// </summary>
    private static IEnumerable<TagsSpalte> GeneriereTage()
    {
        // C# DayOfWeek: Sunday=0..Saturday=6.
        DateOnly start = new(2026, 2, 26);   // Donnerstag
        DateOnly end   = new(2026, 3, 24);   // Dienstag
        // Both ends are inclusive because the test is <=, and AddDays steps one calendar day at a
        // time.
        for (var d = start; d <= end; d = d.AddDays(1))
        {
            // Only Saturday and Sunday are excluded; any other day in the range is yielded.
            if (d.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday)
                continue;

            // Each part is formatted with InvariantCulture and D2/D4 zero padding, so a day 7
            // becomes "07" and Roh keeps its fixed ten-character shape whatever the user's
            // culture.
            yield return new TagsSpalte
            {
                Roh = d.Year.ToString("D4", CultureInfo.InvariantCulture)
                    + "-" + d.Month.ToString("D2", CultureInfo.InvariantCulture)
                    + "-" + d.Day.ToString("D2", CultureInfo.InvariantCulture),
                Label = d.Day.ToString("D2", CultureInfo.InvariantCulture) + "."
                    + d.Month.ToString("D2", CultureInfo.InvariantCulture) + "."
                    + d.Year.ToString("D4", CultureInfo.InvariantCulture),
            };
        }
    }

    /// <summary>Vorlage eines eingerahmten Feldes mit zentriertem Inhalt.</summary>
    private static FuncControlTemplate<ContentControl> ErzeugeFeldVorlage() =>
        new((steuerelement, namensraum) =>
        {
            // The Border is registered in the template's name scope as Rand, the name that state
            // styles select.
            var rand = new Border { Name = "Rand" }.RegisterInNameScope(namensraum);
            rand.SetValue(Border.CornerRadiusProperty, new CornerRadius(8), Avalonia.Data.BindingPriority.Template);
            // The ~ indexer binds the Border's padding to the templated control's Padding, so
            // padding set on the control lands inside the frame.
            rand[~Decorator.PaddingProperty] = steuerelement[~TemplatedControl.PaddingProperty];
            // DynamicResourceExtension resolves the brush by key from the resources around the
            // control and updates if that resource changes.
            rand[~Border.BackgroundProperty] = new DynamicResourceExtension("PsBrushInputBg");
            rand.SetValue(Border.BorderThicknessProperty, new Thickness(1), Avalonia.Data.BindingPriority.Template);
            rand[~Border.BorderBrushProperty] = new DynamicResourceExtension("PsBrushBorder");

            // PART_ContentPresenter is the name a ContentControl looks for to host its content.
            var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" }.RegisterInNameScope(namensraum);
            // Content, ContentTemplate and Foreground are passed through; centring in both
            // directions makes the presenter take only the size its content needs.
            inhalt[~ContentPresenter.ContentProperty] = steuerelement[~ContentControl.ContentProperty];
            inhalt[~ContentPresenter.ContentTemplateProperty] = steuerelement[~ContentControl.ContentTemplateProperty];
            inhalt[~ContentPresenter.ForegroundProperty] = steuerelement[~TemplatedControl.ForegroundProperty];
            inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, Avalonia.Data.BindingPriority.Template);
            inhalt.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, Avalonia.Data.BindingPriority.Template);
            rand.Child = inhalt;
            return rand;
        });

    /// <summary>Thema der kleinen quadratischen Knöpfe.</summary>
    private static ControlTheme ErzeugeKnopfThema()
    {
        // Every button using this theme is fixed at 30 by 30 with a 4-unit gap on the left; its
        // template comes from ErzeugeKnopfVorlage.
        var thema = new ControlTheme(typeof(Button));
        thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        thema.Setters.Add(new Setter(Layoutable.WidthProperty, 30d));
        thema.Setters.Add(new Setter(Layoutable.HeightProperty, 30d));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(4, 0, 0, 0)));
        thema.Setters.Add(new Setter(Control.FocusAdornerProperty, new DynamicResourceExtension("PsFocusVisual")));
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, ErzeugeKnopfVorlage()));

        // Nesting anchors the selector at the themed button, :pointerover picks the hovered state,
        // and Template() reaches into its template for the Border named Rand, whose background is
        // swapped.
        var ueberfahren = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Rand"));
        ueberfahren.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PsBrushReiterAktiv")));
        thema.Children.Add(ueberfahren);

        var gesperrt = new Style(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("Rand"));
        // The opacity is set on Rand, but Rand holds the content presenter, so the whole visible
        // button fades to 25 %.
        gesperrt.Setters.Add(new Setter(Visual.OpacityProperty, 0.25));
        thema.Children.Add(gesperrt);

        return thema;
    }

    private static FuncControlTemplate<Button> ErzeugeKnopfVorlage() =>
        new((knopf, namensraum) =>
        {
            var rand = new Border { Name = "Rand" }.RegisterInNameScope(namensraum);
            rand.SetValue(Border.CornerRadiusProperty, new CornerRadius(8), Avalonia.Data.BindingPriority.Template);
            // Here the background binds through GetResourceObservable, which also follows changes
            // to PsBrushInputBg.
            rand.Bind(Border.BackgroundProperty, rand.GetResourceObservable("PsBrushInputBg"), Avalonia.Data.BindingPriority.Template);

            var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" }.RegisterInNameScope(namensraum);
            // Only Content is passed through: Padding, ContentTemplate and Foreground set on a
            // button do not reach this template, and the frame has no border thickness or brush.
            inhalt[~ContentPresenter.ContentProperty] = knopf[~ContentControl.ContentProperty];
            inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, Avalonia.Data.BindingPriority.Template);
            inhalt.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, Avalonia.Data.BindingPriority.Template);
            rand.Child = inhalt;
            return rand;
        });

    /// <summary>Thema der Auswahl-Einträge als Karten.</summary>
    private static ControlTheme ErzeugeWahlThema()
    {
        // List items become cards 6 units apart, with 14 horizontal and 10 vertical padding;
        // Stretch content alignment lets item content fill the card's width.
        var thema = new ControlTheme(typeof(ListBoxItem));
        thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6)));
        thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 10, 14, 10)));
        thema.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        thema.Setters.Add(new Setter(Control.FocusAdornerProperty, new DynamicResourceExtension("PsFocusVisual")));
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, ErzeugeWahlVorlage()));

        var ueberfahren = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Rand"));
        ueberfahren.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PsBrushTextQuiet")));
        thema.Children.Add(ueberfahren);

        // The selected style is added after the hover style, so a hovered selected item shows the
        // accent border.
        var gewaehlt = new Style(x => x.Nesting().Class(":selected").Template().OfType<Border>().Name("Rand"));
        gewaehlt.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PsBrushAccent")));
        gewaehlt.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PsBrushReiterAktiv")));
        thema.Children.Add(gewaehlt);

        return thema;
    }

    private static FuncControlTemplate<ListBoxItem> ErzeugeWahlVorlage() =>
        new((eintrag, namensraum) =>
        {
            var rand = new Border { Name = "Rand" }.RegisterInNameScope(namensraum);
            rand.SetValue(Border.CornerRadiusProperty, new CornerRadius(14), Avalonia.Data.BindingPriority.Template);
            // The item's Padding is bound onto the Border, so the theme's 14/10 padding sits
            // inside the frame with corner radius 14.
            rand[~Decorator.PaddingProperty] = eintrag[~TemplatedControl.PaddingProperty];
            rand.Bind(Border.BackgroundProperty, rand.GetResourceObservable("PsBrushSurface"), Avalonia.Data.BindingPriority.Template);
            rand.SetValue(Border.BorderThicknessProperty, new Thickness(1), Avalonia.Data.BindingPriority.Template);
            rand.Bind(Border.BorderBrushProperty, rand.GetResourceObservable("PsBrushBorder"), Avalonia.Data.BindingPriority.Template);

            var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" }.RegisterInNameScope(namensraum);
            inhalt[~ContentPresenter.ContentProperty] = eintrag[~ContentControl.ContentProperty];
            inhalt[~ContentPresenter.ContentTemplateProperty] = eintrag[~ContentControl.ContentTemplateProperty];
            // Passing HorizontalContentAlignment through lets the theme's Stretch reach the
            // presenter.
            inhalt[~ContentPresenter.HorizontalContentAlignmentProperty] = eintrag[~ContentControl.HorizontalContentAlignmentProperty];
            rand.Child = inhalt;
            return rand;
        });

    /// <summary>Kompakte Auswahl-Kacheln auf Basis von „PlWahl".</summary>
    private ControlTheme ErzeugeKompaktWahlThema()
    {
        // BasedOn takes the PlWahl theme found through this control's resources. If the key is
        // missing or holds something else, the as cast gives null and the theme has no base, so
        // this method must run once those resources are reachable.
        var thema = new ControlTheme(typeof(ListBoxItem))
        {
            BasedOn = this.FindResource("PlWahl") as ControlTheme,
        };
        // A margin on the right as well as the bottom, plus smaller padding, lets the items sit
        // close side by side.
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 6, 6)));
        thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 5, 12, 5)));

        // The nested style targets a Border named Rand in the template and sets its corner radius
        // to 4.
        var rand = new Style(x => x.Nesting().Template().OfType<Border>().Name("Rand"));
        rand.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(4)));
        thema.Children.Add(rand);

        return thema;
    }
}
