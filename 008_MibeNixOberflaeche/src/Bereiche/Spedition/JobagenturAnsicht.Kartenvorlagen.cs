/*
 * Builds Avalonia controls in code for the job agency view's templates: a 44-pixel avatar with
 * bound initials and an accent "KI" badge, a rounded pill showing a driving-style text, and two
 * data templates that produce fresh controls each time they are applied. Colours and fonts are
 * never set directly but attached through Ressource, so each control looks up its resource keys
 * once it sits in a tree that supplies them.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    public partial class JobagenturAnsicht : UserControl
    {
        private partial class XamlClosure_49
        {
            public static object Build_21(IServiceProvider dienste)
            {
                // The Grid stacks its children in one cell, so the circle, the centred initials
                // and the corner badge overlap in the order they are added, with the badge drawn
                // on top.
                var avatar = new Grid { Width = 44, Height = 44 };

                var kreis = new Ellipse { StrokeThickness = 1.5 };
                Ressource(kreis, Shape.FillProperty, "PsBrushInputBg");
                Ressource(kreis, Shape.StrokeProperty, "PsBrushAccent");
                avatar.Children.Add(kreis);

                var initialen = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 14,
                    FontWeight = FontWeight.Bold
                };
                initialen.Bind(TextBlock.TextProperty, new ReflectionBinding("Initialen"));
                Ressource(initialen, TextBlock.FontFamilyProperty, "PsFont");
                Ressource(initialen, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
                avatar.Children.Add(initialen);

                // The negative right and bottom margins push the badge 6 and 2 pixels past the
                // circle's corner, so it overhangs the avatar's edge.
                var kiRahmen = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(0, 0, -6, -2),
                    Padding = new Thickness(4, 0, 4, 0),
                    CornerRadius = new CornerRadius(3)
                };
                Ressource(kiRahmen, Border.BackgroundProperty, "PsBrushAccent");

                var kiMarke = new TextBlock
                {
                    FontSize = 9,
                    FontWeight = FontWeight.Bold
                };
                // The text extension may yield a binding or a plain value, so both cases are
                // handled; a null result leaves the text null.
                var kiText = new TextExtension("KI").ProvideValue(dienste);
                if (kiText is BindingBase kiBindung)
                    kiMarke.Bind(TextBlock.TextProperty, kiBindung);
                else
                    kiMarke.Text = kiText?.ToString();
                Ressource(kiMarke, TextBlock.FontFamilyProperty, "PsFont");
                Ressource(kiMarke, TextBlock.ForegroundProperty, "PsBrushWindowBg");
                kiRahmen.Child = kiMarke;
                avatar.Children.Add(kiRahmen);

                return avatar;
            }

            public static object Build_22(IServiceProvider dienste)
            {
                // The template matches Bewerberkarte items and ignores the item and scope
                // arguments, calling Build_23 for a new pill each time.
                return new FuncDataTemplate<Bewerberkarte>((_, _) => (Control)Build_23(dienste));
            }

            public static object Build_23(IServiceProvider dienste)
            {
                var pille = new Border
                {
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(9, 2, 9, 2),
                    VerticalAlignment = VerticalAlignment.Center
                };
                pille.Classes.Add("JaPille");
                // Both style classes come from the same Fahrstilstufe binding with different
                // converter parameters, "1" and "0", so the JaPille styles can tell the two levels
                // apart from any other value.
                StyledElementExtensions.BindClass(pille, "stufe1",
                    new ReflectionBinding("Fahrstilstufe") { Converter = Gleich.Wert, ConverterParameter = "1" }, null);
                StyledElementExtensions.BindClass(pille, "stufe0",
                    new ReflectionBinding("Fahrstilstufe") { Converter = Gleich.Wert, ConverterParameter = "0" }, null);

                var text = new TextBlock
                {
                    FontSize = 11,
                    FontWeight = FontWeight.SemiBold
                };
                text.Bind(TextBlock.TextProperty, new ReflectionBinding("Fahrstiltext"));
                Ressource(text, TextBlock.FontFamilyProperty, "PsFont");
                pille.Child = text;

                return pille;
            }

            public static object Build_24(IServiceProvider dienste)
            {
                // The match predicate accepts every data item, so this template applies to
                // whatever it is given and builds each control through Build_25.
                return new FuncDataTemplate(_ => true, (_, _) => (Control)Build_25(dienste));
            }

            private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
            {
                // Binding to the resource observable rather than reading the resource once lets
                // the property follow later changes to that key, such as a theme switch.
                ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
            }
        }
    }
}
