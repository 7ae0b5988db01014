/*
 * Builds, in code, the card for one ticket group. The card is a bordered grid with three rows: a
 * header holding the title and count badges, a wrapped description, and a third row where an empty
 * notice and a scrolling ticket list share the same cell. Every element gets its values by binding
 * paths on the group set as DataContext, so the card never holds a reference to the group. Colours
 * and font come from named resources through Ressource, so they follow the resource lookup rather
 * than being fixed when the card is built. Marke supplies the three badges, and each one binds the
 * same count.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class TicketsTeil : UserControl
    {
        private partial class XamlClosure_30
        {
            /// <summary>
            /// Builds one ticket-group card; the DataContext is the group, supplying Titel,
            /// Erklaerung, Leer, Karten and the badge flags and count.
            /// </summary>
            public static object BaueSpaltenkarte(IServiceProvider serviceProvider)
            {
                // The right margin of 12 keeps a gap between this card and whatever is placed to
                // its right; there is no left margin.
                var spalte = new Border
                {
                    Margin = new Thickness(0, 0, 12, 0),
                    Padding = new Thickness(10),
                    CornerRadius = new CornerRadius(14),
                    BorderThickness = new Thickness(1)
                };
                Ressource(spalte, Border.BorderBrushProperty, "PsBrushBorder");
                Ressource(spalte, Border.BackgroundProperty, "PsBrushSurface");

                // The two Auto rows take only the height of the header and the description. The
                // star row gets the rest, which gives the scroll viewer a bounded height so it
                // scrolls instead of growing with the list.
                var raster = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
                spalte.Child = raster;

                var kopf = new DockPanel { Margin = new Thickness(4, 2, 4, 2) };
                Grid.SetRow(kopf, 0);
                raster.Children.Add(kopf);

                // A single-cell grid, so the three badges sit on top of each other in one spot;
                // each one's visibility depends only on its own ZahlRot, ZahlGruen or ZahlGrau
                // flag.
                var marken = new Grid { VerticalAlignment = VerticalAlignment.Center };
                // Docked to the right before the title is added, so the title, as the DockPanel's
                // last child, fills the remaining width to the left.
                DockPanel.SetDock(marken, Dock.Right);
                kopf.Children.Add(marken);
                marken.Children.Add(Marke("PsBrushDangerRand", "PsBrushDanger", "ZahlRot"));
                marken.Children.Add(Marke("PsBrushFahrtRand", "PsBrushFahrt", "ZahlGruen"));
                marken.Children.Add(Marke("PsBrushBorder", "PsBrushTextQuiet", "ZahlGrau"));

                var titel = new TextBlock
                {
                    FontSize = 14,
                    FontWeight = FontWeight.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Ressource(titel, TextBlock.FontFamilyProperty, "PsFont");
                Ressource(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
                titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
                kopf.Children.Add(titel);

                var beschreibung = new TextBlock
                {
                    FontSize = 12.5,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(4, 0, 4, 10)
                };
                Grid.SetRow(beschreibung, 1);
                Ressource(beschreibung, TextBlock.FontFamilyProperty, "PsFont");
                Ressource(beschreibung, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
                beschreibung.Bind(TextBlock.TextProperty, new Binding("Erklaerung"));
                raster.Children.Add(beschreibung);

                var leer = new Border
                {
                    VerticalAlignment = VerticalAlignment.Top,
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(6, 18, 6, 18),
                    BorderThickness = new Thickness(1)
                };
                // Same row as the scroll area; only Leer decides whether the notice shows over
                // the list.
                Grid.SetRow(leer, 2);
                Ressource(leer, Border.BorderBrushProperty, "PsBrushBorder");
                leer.Bind(Visual.IsVisibleProperty, new Binding("Leer"));
                var leerText = new TextBlock
                {
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Text = "Hier ist gerade nichts."
                };
                Ressource(leerText, TextBlock.FontFamilyProperty, "PsFont");
                Ressource(leerText, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
                leer.Child = leerText;
                raster.Children.Add(leer);

                // Added after the empty notice, so where both are visible in the shared cell the
                // list is drawn above it.
                var rollbereich = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
                Grid.SetRow(rollbereich, 2);
                raster.Children.Add(rollbereich);

                // FuncDataTemplate<Ticket> matches only items of type Ticket, so entries in Karten
                // of any other type are not built by BaueTicketKarte.
                var liste = new ItemsControl
                {
                    ItemTemplate = new FuncDataTemplate<Ticket>((_, _) => BaueTicketKarte())
                };
                // Karten is resolved on the group DataContext, just like Titel and Erklaerung
                // above.
                liste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Karten"));
                rollbereich.Content = liste;

                return spalte;
            }

            /// <summary>
            /// Builds one count badge from a border brush key, a text brush key and the name of the
            /// boolean property that makes it visible. All three badges show the same Anzahl and
            /// differ only in colour and in their visibility flag.
            /// </summary>
            private static Border Marke(string randSchluessel, string textSchluessel, string sichtbarkeit)
            {
                var marke = new Border
                {
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8, 1, 8, 1),
                    BorderThickness = new Thickness(1)
                };
                Ressource(marke, Border.BorderBrushProperty, randSchluessel);
                marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));

                var text = new TextBlock { FontSize = 11 };
                Ressource(text, TextBlock.FontFamilyProperty, "PsFont");
                Ressource(text, TextBlock.ForegroundProperty, textSchluessel);
                text.Bind(TextBlock.TextProperty, new Binding("Anzahl"));
                marke.Child = text;

                return marke;
            }

            /// <summary>
            /// Binds the property to the resource observable instead of assigning a value once. The
            /// value is then taken from wherever the control finds the key, in its own resources or
            /// an ancestor's, and it updates when that lookup result changes.
            /// </summary>
            private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
            {
                ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
            }
        }
    }
}
