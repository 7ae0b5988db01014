using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    public partial class WartungAnsicht : UserControl
    {
        private partial class XamlClosure_59
        {
            private static readonly IPropertyInfo LeerPfad =
                new ClrPropertyInfo("Leer", obj => ((Teilewahl)obj).Leer, null, typeof(bool));
            private static readonly IPropertyInfo BildPfad =
                new ClrPropertyInfo("Bild", obj => ((Teilewahl)obj).Bild, null, typeof(string));
            private static readonly IPropertyInfo NamePfad =
                new ClrPropertyInfo("Name", obj => ((Teilewahl)obj).Name, null, typeof(string));
            private static readonly IPropertyInfo PreistextPfad =
                new ClrPropertyInfo("Preistext", obj => ((Teilewahl)obj).Preistext, null, typeof(string));
            private static readonly IPropertyInfo GewichtstextPfad =
                new ClrPropertyInfo("Gewichtstext", obj => ((Teilewahl)obj).Gewichtstext, null, typeof(string));
            private static readonly IPropertyInfo FuellstandPfad =
                new ClrPropertyInfo("Fuellstand", obj => ((Teilewahl)obj).Fuellstand, null, typeof(double));
            private static readonly IPropertyInfo PegeltextPfad =
                new ClrPropertyInfo("Pegeltext", obj => ((Teilewahl)obj).Pegeltext, null, typeof(string));

            public static object Build_42(IServiceProvider dienste)
            {
                var kontext = CreateContext(dienste);

                var raster = new Grid();
                raster.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(92, GridUnitType.Pixel))
                };

                var teilebild = new Image();
                raster.Children.Add(teilebild);
                teilebild.Width = 42;
                teilebild.Height = 42;
                teilebild.Stretch = Stretch.Uniform;
                teilebild.VerticalAlignment = VerticalAlignment.Center;
                StyledElementExtensions.BindClass(teilebild, "WaLeer",
                    Bindung(kontext, teilebild, "class:WaLeer", LeerPfad), null);
                teilebild.Bind(Image.SourceProperty,
                    Bindung(kontext, teilebild, Image.SourceProperty, BildPfad, "WaTeilebild"));

                var beschreibung = new StackPanel();
                raster.Children.Add(beschreibung);
                Grid.SetColumn(beschreibung, 1);
                beschreibung.Margin = new Thickness(12, 0, 10, 0);
                beschreibung.VerticalAlignment = VerticalAlignment.Center;

                var bezeichnung = new TextBlock();
                beschreibung.Children.Add(bezeichnung);
                bezeichnung.Bind(TextBlock.TextProperty,
                    Bindung(kontext, bezeichnung, TextBlock.TextProperty, NamePfad));
                bezeichnung.SetValue(StyledElement.ThemeProperty,
                    Ressource(kontext, bezeichnung, StyledElement.ThemeProperty, "PsBody"));
                bezeichnung.FontSize = 13;
                bezeichnung.FontWeight = FontWeight.SemiBold;
                bezeichnung.TextTrimming = TextTrimming.CharacterEllipsis;

                var kennung = new TextBlock();
                beschreibung.Children.Add(kennung);
                kennung.SetValue(StyledElement.ThemeProperty,
                    Ressource(kontext, kennung, StyledElement.ThemeProperty, "PsMessname"));
                kennung.Margin = new Thickness(0, 2, 0, 0);
                kennung.TextTrimming = TextTrimming.CharacterEllipsis;

                var erstesFeld = new Run();
                erstesFeld.Bind(Run.TextProperty,
                    Bindung(kontext, erstesFeld, Run.TextProperty, PreistextPfad, null, BindingMode.OneWay));
                kennung.Inlines.Add(erstesFeld);
                kennung.Inlines.Add(" ");
                kennung.Inlines.Add(new Run { Text = "·" });
                kennung.Inlines.Add(" ");
                var zweitesFeld = new Run();
                zweitesFeld.Bind(Run.TextProperty,
                    Bindung(kontext, zweitesFeld, Run.TextProperty, GewichtstextPfad, null, BindingMode.OneWay));
                kennung.Inlines.Add(zweitesFeld);

                var fortschritt = new StackPanel();
                raster.Children.Add(fortschritt);
                Grid.SetColumn(fortschritt, 2);
                fortschritt.VerticalAlignment = VerticalAlignment.Center;

                var balken = new Grid();
                fortschritt.Children.Add(balken);
                balken.Height = 5;

                var hintergrund = new Border();
                balken.Children.Add(hintergrund);
                hintergrund.CornerRadius = new CornerRadius(2, 2, 2, 2);
                hintergrund.SetValue(Border.BackgroundProperty,
                    Ressource(kontext, hintergrund, Border.BackgroundProperty, "PsBrushBorder"));

                var fuellung = new Border();
                balken.Children.Add(fuellung);
                fuellung.CornerRadius = new CornerRadius(2, 2, 2, 2);
                fuellung.SetValue(Border.BackgroundProperty,
                    Ressource(kontext, fuellung, Border.BackgroundProperty, "PsBrushAccent"));
                fuellung.RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative);
                fuellung.Bind(Visual.RenderTransformProperty,
                    Bindung(kontext, fuellung, Visual.RenderTransformProperty, FuellstandPfad, "WaFuellbreite"));

                var beschriftung = new TextBlock();
                fortschritt.Children.Add(beschriftung);
                beschriftung.SetValue(StyledElement.ThemeProperty,
                    Ressource(kontext, beschriftung, StyledElement.ThemeProperty, "PsMessname"));
                beschriftung.Margin = new Thickness(0, 4, 0, 0);
                StyledElementExtensions.BindClass(beschriftung, "WaLeer",
                    Bindung(kontext, beschriftung, "class:WaLeer", LeerPfad), null);
                beschriftung.HorizontalAlignment = HorizontalAlignment.Right;
                beschriftung.Bind(TextBlock.TextProperty,
                    Bindung(kontext, beschriftung, TextBlock.TextProperty, PegeltextPfad));

                return raster;
            }

            private static object Ressource(CompiledAvaloniaXaml.XamlIlContext.Context<WartungAnsicht> kontext,
                object ziel, object zielEigenschaft, string schluessel)
            {
                kontext.PushParent(ziel);
                kontext.ProvideTargetProperty = zielEigenschaft;
                object wert = new StaticResourceExtension(schluessel).ProvideValue(kontext);
                kontext.ProvideTargetProperty = null;
                kontext.PopParent();
                return wert;
            }

            private static CompiledBinding Bindung(CompiledAvaloniaXaml.XamlIlContext.Context<WartungAnsicht> kontext,
                object ziel, object zielEigenschaft, IPropertyInfo quelle,
                string konverterSchluessel = null, BindingMode modus = BindingMode.Default)
            {
                var erweiterung = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(quelle, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                erweiterung.Mode = modus;
                if (konverterSchluessel != null)
                {
                    erweiterung.Converter = (IValueConverter)Ressource(kontext, erweiterung, null, konverterSchluessel);
                }

                kontext.PushParent(ziel);
                kontext.ProvideTargetProperty = zielEigenschaft;
                CompiledBinding bindung = erweiterung.ProvideValue(kontext);
                kontext.ProvideTargetProperty = null;
                kontext.PopParent();
                return bindung;
            }
        }
    }
}
