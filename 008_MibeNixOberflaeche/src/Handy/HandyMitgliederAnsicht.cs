/*
 * Builds in code the visual for one member row of a phone view: a round picture with name and
 * role, a role picker, and a two-step dismiss flow with a reason box. Every value and command is
 * bound to the row's data context, so the control keeps no state of its own. The flag FragtNach
 * switches between the plain dismiss button and the confirmation area. Theme values are attached
 * through NimmRessource and localized texts through SetzeText, and the service provider is used
 * only to resolve those texts.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyMitgliederAnsicht : UserControl
    {
        // Zeile eines Mitglieds: Bild, Name und Rolle, Rollenwechsel sowie Entlassen mit Begruendung.
        private static Control ErstelleMitgliedZeile(IServiceProvider dienste)
        {
            // The top-only border line draws a separator between stacked rows, with 10 pixels of
            // padding above and below the content.
            var rahmen = new Border
            {
                Padding = new Thickness(0, 10, 0, 10),
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
            NimmRessource(rahmen, Border.BorderBrushProperty, "PsBrushBorder");

            var stapel = new StackPanel();
            rahmen.Child = stapel;

            // Kopf: rundes Bild links, Name und Rolle rechts
            var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            stapel.Children.Add(kopf);

            // CornerRadius 18 is half of the 36-pixel size, and the clip ellipse centred at
            // (18,18) with radius 18 crops the picture to a circle. Changing the size means
            // changing all of these numbers together.
            var bildRahmen = new Border
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(18),
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Clip = new EllipseGeometry { Center = new Point(18, 18), RadiusX = 18, RadiusY = 18 }
            };
            NimmRessource(bildRahmen, Border.BackgroundProperty, "PsBrushInputBg");
            kopf.Children.Add(bildRahmen);

            var bild = new Image { Stretch = Stretch.UniformToFill };
            bild.Bind(Bildquelle.AdresseProperty, new Binding("AvatarUrl"));
            // 72 is twice the displayed 36-pixel width.
            Bildquelle.SetBreite(bild, 72);
            bildRahmen.Child = bild;

            var angaben = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // Column 1 is the "*" column, so name and role take whatever width remains beside the
            // Auto-sized picture.
            Grid.SetColumn(angaben, 1);
            kopf.Children.Add(angaben);

            var name = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            NimmRessource(name, StyledElement.ThemeProperty, "PsBody");
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            angaben.Children.Add(name);

            var rolle = new TextBlock();
            NimmRessource(rolle, StyledElement.ThemeProperty, "Klein");
            rolle.Bind(TextBlock.TextProperty, new Binding("Rollenname"));
            angaben.Children.Add(rolle);

            // Rolle aendern
            var rollenBox = new StackPanel();
            // The whole role-change section appears only while Verschiebbar is true.
            rollenBox.Bind(Visual.IsVisibleProperty, new Binding("Verschiebbar"));
            stapel.Children.Add(rollenBox);

            var rollenTitel = new TextBlock();
            NimmRessource(rollenTitel, StyledElement.ThemeProperty, "Feldname");
            SetzeText(rollenTitel, TextBlock.TextProperty, new TextExtension("Rolle ändern").ProvideValue(dienste));
            rollenBox.Children.Add(rollenTitel);

            // A Panel places its children on top of each other, so the hint text added later
            // overlays the combo box instead of sitting below it.
            var auswahlFlaeche = new Panel();
            rollenBox.Children.Add(auswahlFlaeche);

            var rollenAuswahl = new ComboBox
            {
                DisplayMemberBinding = new Binding("Name")
            };
            NimmRessource(rollenAuswahl, StyledElement.ThemeProperty, "PsComboBox");
            rollenAuswahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Ziele"));
            // TwoWay writes the user's choice back into Ziel, which also drives the hint's
            // visibility below.
            rollenAuswahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Ziel") { Mode = BindingMode.TwoWay });
            auswahlFlaeche.Children.Add(rollenAuswahl);

            // IsHitTestVisible false lets taps pass through the overlaid hint to the combo box
            // underneath.
            var hinweis = new TextBlock
            {
                Margin = new Thickness(15, 0, 40, 0),
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };
            NimmRessource(hinweis, StyledElement.ThemeProperty, "PsBody");
            NimmRessource(hinweis, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            // IsNull makes the hint visible only while Ziel is null, that is, before any role has
            // been picked. Once the TwoWay selection sets Ziel, the hint disappears.
            hinweis.Bind(Visual.IsVisibleProperty, new Binding("Ziel") { Converter = ObjectConverters.IsNull });
            SetzeText(hinweis, TextBlock.TextProperty, new TextExtension("Neue Rolle wählen").ProvideValue(dienste));
            auswahlFlaeche.Children.Add(hinweis);

            // Entlassen
            var entlassen = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            NimmRessource(entlassen, StyledElement.ThemeProperty, "PsQuietButton");
            NimmRessource(entlassen, TemplatedControl.ForegroundProperty, "PsBrushDanger");
            SetzeText(entlassen, ContentControl.ContentProperty, new TextExtension("Entlassen").ProvideValue(dienste));
            entlassen.Bind(Button.CommandProperty, new Binding("FrageNachCommand"));
            // The dismiss button hides while the confirmation area is open, so the row never shows
            // both the button and the reason box at once; "!FragtNach" negates the value
            // inside the binding path.
            entlassen.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings =
                {
                    new Binding("Entlassbar"),
                    new Binding("!FragtNach")
                }
            });
            stapel.Children.Add(entlassen);

            // This area is visible exactly when FragtNach is true, the complement of the
            // "!FragtNach" condition on the dismiss button. While Entlassbar is true, one of the
            // two is therefore always shown.
            var entlassBox = new StackPanel();
            entlassBox.Bind(Visual.IsVisibleProperty, new Binding("FragtNach"));
            stapel.Children.Add(entlassBox);

            var grundTitel = new TextBlock();
            NimmRessource(grundTitel, StyledElement.ThemeProperty, "Feldname");
            SetzeText(grundTitel, TextBlock.TextProperty, new TextExtension("Grund, damit später klar ist warum").ProvideValue(dienste));
            entlassBox.Children.Add(grundTitel);

            // MaxLength caps the typed reason at 200 characters. The TwoWay binding writes each
            // edit back into Grund, where EntlasseCommand can read it.
            var grund = new TextBox
            {
                MaxLength = 200,
                TextWrapping = TextWrapping.Wrap
            };
            NimmRessource(grund, StyledElement.ThemeProperty, "PsTextBox");
            grund.Bind(TextBox.TextProperty, new Binding("Grund") { Mode = BindingMode.TwoWay });
            entlassBox.Children.Add(grund);

            // "*,10,*" gives two equal-width columns with a fixed 10-pixel gap. Cancel stays in
            // the default column 0, and the confirm button is moved to column 2.
            var knopfLeiste = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,10,*"),
                Margin = new Thickness(0, 10, 0, 0)
            };
            entlassBox.Children.Add(knopfLeiste);

            var abbrechen = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            NimmRessource(abbrechen, StyledElement.ThemeProperty, "PsQuietButton");
            SetzeText(abbrechen, ContentControl.ContentProperty, new TextExtension("Abbrechen").ProvideValue(dienste));
            abbrechen.Bind(Button.CommandProperty, new Binding("LassEsCommand"));
            knopfLeiste.Children.Add(abbrechen);

            var bestaetigen = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumn(bestaetigen, 2);
            NimmRessource(bestaetigen, StyledElement.ThemeProperty, "PsQuietButton");
            NimmRessource(bestaetigen, TemplatedControl.ForegroundProperty, "PsBrushDanger");
            SetzeText(bestaetigen, ContentControl.ContentProperty, new TextExtension("Wirklich entlassen").ProvideValue(dienste));
            bestaetigen.Bind(Button.CommandProperty, new Binding("EntlasseCommand"));
            knopfLeiste.Children.Add(bestaetigen);

            // Only the outer border is returned. All bindings inside it resolve against whatever
            // DataContext the caller assigns to it.
            return rahmen;
        }

        /// <summary>
        /// The property follows the resource observable rather than receiving a one-time copy, so
        /// the value updates whenever the keyed resource resolves or changes in the control's tree.
        /// </summary>
        private static void NimmRessource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }

        /// <summary>
        /// ProvideValue can return either a binding or a plain value. A BindingBase is attached so
        /// its text can keep updating, while anything else, including null, is set directly.
        /// </summary>
        private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            if (wert is BindingBase bindung)
                ziel.Bind(eigenschaft, bindung);
            else
                ziel.SetValue(eigenschaft, wert);
        }
    }
}
