/*
 * Builds one order row in code: a three-column grid with a freight picture on the left, stacked
 * text lines in the middle, and price and bonus text on the right. Each shown value comes from a
 * compiled binding against the row's data context, which Bindung creates from a property info and
 * the service provider. GebundenerLauf and TextLauf make the inline runs for the text blocks.
 * Ressource ties theme and brush properties to resource keys. The same service provider is passed
 * down to every helper, so it must be usable by the binding and text extensions.
 */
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
using CompiledAvaloniaXaml;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyDispoAnsicht : Avalonia.Controls.UserControl
    {
        private static Control BaueAuftragZeile(IServiceProvider dienste)
        {
            // The Auto columns size to the picture and to the price stack, and the star column
            // gives the text all remaining width so the title can wrap.
            var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

            var fracht = new FrachtBild
            {
                Width = 44d,
                Height = 33d,
                Margin = new Thickness(0d, 2d, 10d, 0d),
                VerticalAlignment = VerticalAlignment.Top
            };
            // Default mode leaves the binding direction to the target property's own default.
            fracht.Bind(FrachtBild.FrachtProperty, Bindung(dienste, XamlIlHelpers.Fracht(), BindingMode.Default));
            zeile.Children.Add(fracht);

            var angaben = new StackPanel { Margin = new Thickness(0d, 0d, 8d, 0d) };
            Grid.SetColumn(angaben, 1);
            zeile.Children.Add(angaben);

            var titel = new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
            Ressource(titel, StyledElement.ThemeProperty, "PsBody");
            // The title is two bound values joined by a literal comma, for example "A" and "B"
            // give "A, B".
            titel.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.Fracht()));
            titel.Inlines.Add(new Run(", "));
            titel.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.Ladungstext()));
            angaben.Children.Add(titel);

            var strecke = new TextBlock();
            Ressource(strecke, StyledElement.ThemeProperty, "Klein");
            Ressource(strecke, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            // Both city runs pass through the Anzeige.Stadt converter, while the company line
            // below shows its bound values without a converter.
            strecke.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.VonStadt(), Anzeige.Stadt));
            // The separator goes through TextLauf, unlike the literal ", " and " · " runs, so its
            // text may come from a binding.
            strecke.Inlines.Add(TextLauf(dienste, " nach "));
            strecke.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.NachStadt(), Anzeige.Stadt));
            angaben.Children.Add(strecke);

            var zweiteStrecke = new TextBlock();
            Ressource(zweiteStrecke, StyledElement.ThemeProperty, "Klein");
            zweiteStrecke.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.VonFirma()));
            zweiteStrecke.Inlines.Add(TextLauf(dienste, " nach "));
            zweiteStrecke.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.NachFirma()));
            angaben.Children.Add(zweiteStrecke);

            var einzelheiten = new TextBlock();
            Ressource(einzelheiten, StyledElement.ThemeProperty, "Klein");
            einzelheiten.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.Kmtext()));
            einzelheiten.Inlines.Add(new Run(" · "));
            einzelheiten.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.Tonnentext()));
            einzelheiten.Inlines.Add(new Run(" · "));
            einzelheiten.Inlines.Add(GebundenerLauf(dienste, XamlIlHelpers.Fristtext()));
            angaben.Children.Add(einzelheiten);

            var zustand = new StackPanel { VerticalAlignment = VerticalAlignment.Top };
            Grid.SetColumn(zustand, 2);
            zeile.Children.Add(zustand);

            var wert = new TextBlock { FontWeight = FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Right };
            Ressource(wert, StyledElement.ThemeProperty, "PsBody");
            Ressource(wert, TextBlock.ForegroundProperty, "PsBrushPause");
            wert.Bind(TextBlock.TextProperty, Bindung(dienste, XamlIlHelpers.Preistext(), BindingMode.Default));
            zustand.Children.Add(wert);

            var hinweis = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
            Ressource(hinweis, StyledElement.ThemeProperty, "Klein");
            Ressource(hinweis, TextBlock.ForegroundProperty, "PsBrushAccentBright");
            hinweis.Bind(TextBlock.TextProperty, Bindung(dienste, XamlIlHelpers.Bonustext(), BindingMode.Default));
            // Visibility follows the Bonus property, so the bonus line shows only while that value
            // is true.
            hinweis.Bind(Visual.IsVisibleProperty, Bindung(dienste, XamlIlHelpers.Bonus(), BindingMode.Default));
            zustand.Children.Add(hinweis);

            return zeile;
        }

        /// <summary>
        /// The path has a single property step with an INotifyPropertyChanged accessor, so the
        /// target refreshes when the source raises a change for that property. The converter is set
        /// only when one is given, and the extension's default is kept otherwise.
        /// </summary>
        private static CompiledBinding Bindung(IServiceProvider dienste, IPropertyInfo eigenschaft, BindingMode modus, IValueConverter wandler = null)
        {
            var erweiterung = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(eigenschaft, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            erweiterung.Mode = modus;
            if (wandler != null)
            {
                erweiterung.Converter = wandler;
            }
            return erweiterung.ProvideValue(dienste);
        }

        private static Run GebundenerLauf(IServiceProvider dienste, IPropertyInfo eigenschaft, IValueConverter wandler = null)
        {
            var lauf = new Run();
            // Runs are always bound one-way, so edits never flow back to the source.
            lauf.Bind(Run.TextProperty, Bindung(dienste, eigenschaft, BindingMode.OneWay, wandler));
            return lauf;
        }

        private static Run TextLauf(IServiceProvider dienste, string text)
        {
            var lauf = new Run();
            // If the extension yields a binding, the run is bound to it so its text can change
            // later. Any other result is set once as its string, and a null result leaves the text
            // null.
            object wert = new TextExtension(text).ProvideValue(dienste);
            if (wert is BindingBase bindung)
            {
                lauf.Bind(Run.TextProperty, bindung);
            }
            else
            {
                lauf.Text = wert?.ToString();
            }
            return lauf;
        }

        private static void Ressource(StyledElement element, AvaloniaProperty eigenschaft, string schluessel)
        {
            // The resource is bound through an observable rather than looked up once, so the
            // property updates whenever the value resolved for that key changes.
            element.Bind(eigenschaft, element.GetResourceObservable(schluessel));
        }
    }
}
