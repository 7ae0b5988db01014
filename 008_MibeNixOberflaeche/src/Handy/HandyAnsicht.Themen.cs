/*
 * Builds Avalonia control themes, a tab template and a list entry layout in code for the phone
 * view. The button, card and tab themes take their base theme and brushes from resources through
 * FindResource, so they only get those values when the resources can be reached from this control
 * at call time. The tab theme installs the template built by ErstelleReiterVorlage, and the entry
 * layout binds to properties of whatever data context it receives. Each method builds and returns
 * a new object on every call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyAnsicht : UserControl
    {
        private ControlTheme ErstelleKnopfThema()
        {
            // FindResource is cast with "as", so a missing or non-theme resource leaves BasedOn
            // null and the theme then applies without a base.
            var thema = new ControlTheme(typeof(Button))
            {
                BasedOn = this.FindResource("PsQuietButton") as ControlTheme
            };
            // The ARGB literals have alpha FF, so background and border are opaque white and the
            // text is black.
            thema.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)));
            thema.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)));
            thema.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF000000)));
            thema.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            thema.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(16, 12, 16, 12)));

            // This style reaches into the template for a Border named "Root", so it only takes
            // effect if the base template contains a Border with that name.
            var ueberfahren = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Root"));
            ueberfahren.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFE6E6E6)));
            ueberfahren.Add(new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFE6E6E6)));
            thema.Add(ueberfahren);

            return thema;
        }

        private ControlTheme ErstelleKartenThema()
        {
            var thema = new ControlTheme(typeof(Border));
            thema.Add(new Setter(Decorator.PaddingProperty, new Thickness(14, 12, 14, 12)));
            thema.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10)));
            thema.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12)));
            // The brush found here goes straight into the setter, so a missing resource sets the
            // card background to null.
            thema.Add(new Setter(Border.BackgroundProperty, this.FindResource("PsBrushSidebar")));
            thema.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
            thema.Add(new Setter(Border.BorderBrushProperty, this.FindResource("PsBrushBorder")));
            return thema;
        }

        private ControlTheme ErstelleReiterThema()
        {
            var thema = new ControlTheme(typeof(RadioButton));
            thema.Add(new Setter(TemplatedControl.ForegroundProperty, this.FindResource("PsBrushTextQuiet")));
            // Alpha 00 makes this brush fully transparent but still non-null, so the whole tab
            // area still receives pointer input.
            thema.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)));
            thema.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
            thema.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            // Replacing the template removes the default radio button look, so each tab shows only
            // its content.
            thema.Add(new Setter(TemplatedControl.TemplateProperty, ErstelleReiterVorlage()));

            // When the tab is checked, its foreground switches to the accent brush. The template
            // passes Foreground on to the presenter, so the text colour follows.
            var gewaehlt = new Style(x => x.Nesting().Class(":checked"));
            gewaehlt.Add(new Setter(TemplatedControl.ForegroundProperty, this.FindResource("PsBrushAccent")));
            thema.Add(gewaehlt);

            return thema;
        }

        private static IControlTemplate ErstelleReiterVorlage()
        {
            // The method is static because it reads no resources. The factory runs again for every
            // RadioButton that uses this template.
            return new FuncControlTemplate<RadioButton>((_, _) =>
            {
                var rahmen = new Border();
                rahmen.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                // The padding is set at Template priority, which matches how the template-bound
                // values are applied.
                rahmen.SetValue(Decorator.PaddingProperty, new Thickness(0, 8, 0, 6), BindingPriority.Template);

                var inhalt = new ContentPresenter();
                rahmen.Child = inhalt;
                inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                inhalt.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
                inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);

                return rahmen;
            });
        }

        private Control ErstelleEintrag()
        {
            var raster = new Grid();
            var spalten = new ColumnDefinitions();
            // An Auto column sizes itself to the badge, and the Star column gives the remaining
            // width to the texts.
            spalten.Add(new ColumnDefinition(new GridLength(0, GridUnitType.Auto)));
            spalten.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
            raster.ColumnDefinitions = spalten;
            raster.Margin = new Thickness(0, 0, 0, 14);

            var stufe = new Border();
            raster.Children.Add(stufe);
            stufe.Classes.Add("stufe");
            // The "hier" class is added or removed according to the bound Hier value of the data
            // context.
            stufe.BindClass("hier", new Binding("Hier"), null);
            // A 32 by 32 size with a corner radius of 16, which is half the side, makes the badge
            // a circle.
            stufe.Width = 32;
            stufe.Height = 32;
            stufe.CornerRadius = new CornerRadius(16);
            stufe.BorderThickness = new Thickness(1);
            stufe.VerticalAlignment = VerticalAlignment.Top;

            var stufenText = new TextBlock();
            stufe.Child = stufenText;
            stufenText.Theme = this.FindResource("PsBody") as ControlTheme;
            stufenText.HorizontalAlignment = HorizontalAlignment.Center;
            stufenText.VerticalAlignment = VerticalAlignment.Center;
            stufenText.FontWeight = FontWeight.Bold;
            stufenText.Bind(TextBlock.TextProperty, new Binding("Farbetext"));

            var texte = new StackPanel();
            raster.Children.Add(texte);
            // The texts go into the star column, and the left margin keeps them 14 units away from
            // the badge.
            Grid.SetColumn(texte, 1);
            texte.Margin = new Thickness(14, 0, 0, 0);

            var absender = new TextBlock();
            texte.Children.Add(absender);
            absender.Theme = this.FindResource("PsBody") as ControlTheme;
            absender.FontWeight = FontWeight.SemiBold;
            absender.Bind(TextBlock.TextProperty, new Binding("Absendername"));

            var vorschau = new TextBlock();
            texte.Children.Add(vorschau);
            vorschau.Theme = this.FindResource("PsMessname") as ControlTheme;
            // The preview wraps inside the star column, so long text grows the entry downward
            // instead of widening it.
            vorschau.TextWrapping = TextWrapping.Wrap;
            vorschau.Bind(TextBlock.TextProperty, new Binding("SummierteVorschau"));

            return raster;
        }
    }
}
