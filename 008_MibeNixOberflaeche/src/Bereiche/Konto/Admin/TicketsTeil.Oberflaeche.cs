/*
 * Builds an administrator's ticket board entirely in code, without markup. It first merges a
 * resource dictionary, then stacks three layers in one grid: the board (filter chips, an intro
 * text, four counters, the ticket columns and a footnote), a veil, and a 560-wide side panel for
 * the ticket that is open. All data and actions come from bindings against the DataContext,
 * including the commands for closing, copying, replying, replying and closing, and reopening.
 * Pointer presses on the veil go to AufSchleierGeklickt. The required order is resources, then
 * content, then the name scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using System;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class TicketsTeil : UserControl
    {
        /// <summary>
        /// The control itself is passed as the root, so resources, content and the name scope are
        /// all set on this instance.
        /// </summary>
        private void InitializeComponent() => InhaltAufbauen(null!, this);

        /// <summary>
        /// Builds the whole ticket board in code: resources first, then the layout, then the name
        /// scope. Every binding here resolves against the DataContext, so the view model must
        /// expose the bound names (Ticketfilterliste, Ticketspalten, ZeigeTicket, Verlauf and the counters); a
        /// misspelt name fails silently and leaves that element empty or hidden.
        /// </summary>
        private static void InhaltAufbauen(IServiceProvider serviceProvider, TicketsTeil rootInstance)
        {
            // The resources must be in place before anything else is built, because every
            // FindResource call below reads them while the tree is still being created. Moving
            // this assignment after the layout would leave each themed or brushed property without
            // its resource.
            rootInstance.Resources = new ResourceDictionary
            {
                MergedDictionaries =
                {
                    new ResourceInclude(new Uri("avares://MibeNix.Oberflaeche/"))
                    {
                        // This is the merged dictionary loaded from the assembly's
                        // Ticketbrett.axaml. The keys looked up below (brushes, fonts, themes and
                        // the Ticketblase template) are resolved through these resources.
                        Source = new Uri("avares://MibeNix.Oberflaeche/Ticketbrett.axaml")
                    }
                }
            };

            // The veil sits between the board and the side panel and shares the ZeigeTicket
            // binding with the panel, so both appear and disappear together and the board cannot
            // be clicked while a ticket is open.
            var schleier = new Border
            {
                Background = (IBrush?)rootInstance.FindResource("PsBrushSchleier"),
                [!Visual.IsVisibleProperty] = new Binding("ZeigeTicket")
            };
            // The handler is registered through AddHandler for both direct and bubbled presses.
            // The veil has no child, so the presses it sees come from the veil itself. It is
            // placed in the tree below, between the board and the side panel.
            schleier.AddHandler(InputElement.PointerPressedEvent, rootInstance.AufSchleierGeklickt, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // The outer grid has no row or column definitions, so all three children share one
            // cell and later children are drawn on top. The order must stay board, then veil, then
            // panel. If the veil came after the panel, it would cover the panel and catch the
            // clicks meant for it.
            rootInstance.Content = new Grid
            {
                Children =
                {
                    new Grid
                    {
                        // The Auto rows take only the height of the intro row, the counters row
                        // and the footnote. The star row takes whatever is left, so the ticket
                        // columns grow with the window while the other rows keep their natural
                        // size.
                        RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                        Children =
                        {
                            new DockPanel
                            {
                                // The filter chips come first and are docked right. The intro
                                // text, as the last child of the DockPanel, fills the remaining
                                // width but is capped at 760 and wraps inside that width.
                                [Grid.RowProperty] = 0,
                                Margin = new Thickness(0, 0, 0, 14),
                                Children =
                                {
                                    new ItemsControl
                                    {
                                        // Each Ticketfilterchip item gets a fresh button from
                                        // ErzeugeFilterKnopf, and the template ignores its
                                        // arguments. The button takes the chip as its DataContext
                                        // from the item container, so bindings inside it resolve
                                        // against that chip. Items of other types are not matched
                                        // by this typed template. FilterLeiste supplies the panel
                                        // that lays out the chips.
                                        [DockPanel.DockProperty] = Dock.Right,
                                        VerticalAlignment = VerticalAlignment.Top,
                                        Margin = new Thickness(16, 0, 0, 0),
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("Ticketfilterliste"),
                                        ItemsPanel = FilterLeiste,
                                        ItemTemplate = new FuncDataTemplate<Ticketfilterchip>((_, _) => ErzeugeFilterKnopf())
                                    },
                                    new TextBlock
                                    {
                                        Theme = (ControlTheme?)rootInstance.FindResource("PsBody"),
                                        MaxWidth = 760,
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        TextWrapping = TextWrapping.Wrap,
                                        Text = "Jedes Ticket ist eine Karte und wandert von links nach rechts. Die Pfeile verschieben sie, \"Übernehmen\" teilt sie dir zu, ein Klick auf die Karte öffnet das Ticket. Antwortest du, rutscht es nach \"Wartet auf Fahrer\"."
                                    }
                                }
                            },
                            new StackPanel
                            {
                                [Grid.RowProperty] = 1,
                                Orientation = Orientation.Horizontal,
                                Margin = new Thickness(0, 0, 0, 14),
                                Children =
                                {
                                    new StackPanel
                                    {
                                        // The four counters all follow one pattern: a 22-point
                                        // display number bound to the view model over a quiet
                                        // caption. A right margin of 22 separates each block from
                                        // the next inside the horizontal stack. Only the number is
                                        // bound; each caption is fixed text.
                                        Margin = new Thickness(0, 0, 22, 0),
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // TicketsOffen is shown as text, so the view model
                                                // can supply either a number or a preformatted
                                                // string.
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFontDisplay"),
                                                FontSize = 22,
                                                FontWeight = FontWeight.SemiBold,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextPrimary"),
                                                [!TextBlock.TextProperty] = new Binding("TicketsOffen")
                                            },
                                            new TextBlock
                                            {
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFont"),
                                                FontSize = 12.5,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextQuiet"),
                                                Text = "offen"
                                            }
                                        }
                                    },
                                    new StackPanel
                                    {
                                        Margin = new Thickness(0, 0, 22, 0),
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // This is the only counter drawn with the danger
                                                // brush. It holds TicketsLange, captioned as tickets
                                                // waiting more than four hours, which matches the
                                                // footnote's remark that red in the "Neu" column
                                                // means a driver has waited too long.
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFontDisplay"),
                                                FontSize = 22,
                                                FontWeight = FontWeight.SemiBold,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushDanger"),
                                                [!TextBlock.TextProperty] = new Binding("TicketsLange")
                                            },
                                            new TextBlock
                                            {
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFont"),
                                                FontSize = 12.5,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextQuiet"),
                                                Text = "warten über 4 Std."
                                            }
                                        }
                                    },
                                    new StackPanel
                                    {
                                        Margin = new Thickness(0, 0, 22, 0),
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // TicketsBeiDir counts the tickets assigned to the
                                                // current administrator.
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFontDisplay"),
                                                FontSize = 22,
                                                FontWeight = FontWeight.SemiBold,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextPrimary"),
                                                [!TextBlock.TextProperty] = new Binding("TicketsBeiDir")
                                            },
                                            new TextBlock
                                            {
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFont"),
                                                FontSize = 12.5,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextQuiet"),
                                                Text = "bei dir"
                                            }
                                        }
                                    },
                                    new StackPanel
                                    {
                                        Margin = new Thickness(0, 0, 22, 0),
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // TicketsGeloest is captioned as tickets solved in
                                                // the last 24 hours.
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFontDisplay"),
                                                FontSize = 22,
                                                FontWeight = FontWeight.SemiBold,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextPrimary"),
                                                [!TextBlock.TextProperty] = new Binding("TicketsGeloest")
                                            },
                                            new TextBlock
                                            {
                                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFont"),
                                                FontSize = 12.5,
                                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextQuiet"),
                                                Text = "gelöst, letzte 24 Std."
                                            }
                                        }
                                    }
                                }
                            },
                            new ItemsControl
                            {
                                [Grid.RowProperty] = 2,
                                [!ItemsControl.ItemsSourceProperty] = new Binding("Ticketspalten"),
                                ItemsPanel = KartenLeiste,
                                ItemTemplate = new FuncDataTemplate<Ticketspaltenblock>((_, _) => (Control)XamlClosure_30.BaueSpaltenkarte(null!))
                            },
                            new TextBlock
                            {
                                [Grid.RowProperty] = 3,
                                FontFamily = (FontFamily?)rootInstance.FindResource("PsFont"),
                                FontSize = 12,
                                Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextQuiet"),
                                TextWrapping = TextWrapping.Wrap,
                                Margin = new Thickness(0, 14, 0, 0),
                                Text = "Die Spalte \"Neu\" ist die wichtigste. Steht dort etwas Rotes, wartet ein Fahrer schon zu lange."
                            }
                        }
                    },
                    schleier,
                    new Border
                    {
                        Width = 560,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        Background = (IBrush?)rootInstance.FindResource("PsBrushSurfaceDicht"),
                        BorderBrush = (IBrush?)rootInstance.FindResource("PsBrushBorder"),
                        [!Visual.IsVisibleProperty] = new Binding("ZeigeTicket"),
                        Child = new Grid
                        {
                            Margin = new Thickness(22, 20, 22, 20),
                            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                            Children =
                            {
                                new DockPanel
                                {
                                    // The panel's header row has the action buttons on the right
                                    // and the ticket's heading on the left. Below it come the
                                    // scrolling history in the star row and the reply area in the
                                    // last Auto row. The 20/22 margin on the grid insets all three
                                    // from the panel edge.
                                    [Grid.RowProperty] = 0,
                                    Margin = new Thickness(0, 0, 0, 12),
                                    Children =
                                    {
                                        new Button
                                        {
                                            // DockPanel places docked children in order, so
                                            // "Schließen", docked right first, ends up at the
                                            // outer right edge. "Alles kopieren", docked right
                                            // second, sits to its left with an 8-pixel gap. The
                                            // undocked StackPanel fills what remains.
                                            [DockPanel.DockProperty] = Dock.Right,
                                            Theme = (ControlTheme?)rootInstance.FindResource("Adminknopf"),
                                            Padding = new Thickness(12, 6, 12, 6),
                                            VerticalAlignment = VerticalAlignment.Top,
                                            Content = "Schließen",
                                            [!Button.CommandProperty] = new Binding("SchliesseTicketansichtCommand")
                                        },
                                        new Button
                                        {
                                            [DockPanel.DockProperty] = Dock.Right,
                                            Theme = (ControlTheme?)rootInstance.FindResource("Adminknopf"),
                                            Padding = new Thickness(12, 6, 12, 6),
                                            Margin = new Thickness(0, 0, 8, 0),
                                            VerticalAlignment = VerticalAlignment.Top,
                                            Content = "Alles kopieren",
                                            [!Button.CommandProperty] = new Binding("KopiereTicketCommand")
                                        },
                                        new StackPanel
                                        {
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // The three heading lines bind through
                                                    // OffenesTicket. While no ticket is open that path
                                                    // has no value and the lines stay empty. The
                                                    // explicit zero margin is a local value, so it takes
                                                    // precedence over any margin the PsLabel theme sets.
                                                    // The two lines after it are selectable so their
                                                    // text can be copied.
                                                    Theme = (ControlTheme?)rootInstance.FindResource("PsLabel"),
                                                    FontSize = 11,
                                                    Margin = new Thickness(0, 0, 0, 0),
                                                    [!TextBlock.TextProperty] = new Binding("OffenesTicket.Schubladenkopf")
                                                },
                                                new SelectableTextBlock
                                                {
                                                    Theme = (ControlTheme?)rootInstance.FindResource("PsKopierbarLaut"),
                                                    FontSize = 19,
                                                    Margin = new Thickness(0, 4, 0, 6),
                                                    TextWrapping = TextWrapping.Wrap,
                                                    [!TextBlock.TextProperty] = new Binding("OffenesTicket.Betreff")
                                                },
                                                new SelectableTextBlock
                                                {
                                                    Theme = (ControlTheme?)rootInstance.FindResource("PsKopierbar"),
                                                    Foreground = (IBrush?)rootInstance.FindResource("PsBrushTextQuiet"),
                                                    FontSize = 12.5,
                                                    TextWrapping = TextWrapping.Wrap,
                                                    [!TextBlock.TextProperty] = new Binding("OffenesTicket.Schubladenzeile")
                                                }
                                            }
                                        }
                                    }
                                },
                                new ScrollViewer
                                {
                                    [Grid.RowProperty] = 1,
                                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                    Content = new ItemsControl
                                    {
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("Verlauf"),
                                        ItemTemplate = (IDataTemplate?)rootInstance.FindResource("Ticketblase")
                                    }
                                },
                                new StackPanel
                                {
                                    [Grid.RowProperty] = 2,
                                    Margin = new Thickness(0, 12, 0, 0),
                                    [!Visual.IsVisibleProperty] = new Binding("DarfAntworten"),
                                    Children =
                                    {
                                        new TextBox
                                        {
                                            // The reply box has a fixed height of 96, wraps text
                                            // and scrolls vertically once the text is taller than
                                            // that. MaxLength stops input at 4000 characters, and
                                            // the two-way binding writes edits back to
                                            // Antworttext. This reply panel and the "Wieder
                                            // öffnen" button both sit in row 2, each with its own
                                            // visibility binding: DarfAntworten here and
                                            // OffenesTicket.IstGeloest on the button. The button's
                                            // FallbackValue of false keeps it hidden when that
                                            // path cannot be resolved, for example while no ticket
                                            // is open.
                                            Height = 96,
                                            Padding = new Thickness(10, 8, 10, 8),
                                            MaxLength = 4000,
                                            AcceptsReturn = true,
                                            TextWrapping = TextWrapping.Wrap,
                                            [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
                                            VerticalContentAlignment = VerticalAlignment.Top,
                                            Theme = (ControlTheme?)rootInstance.FindResource("PsTextBox"),
                                            [!TextBox.TextProperty] = new Binding("Antworttext") { Mode = BindingMode.TwoWay }
                                        },
                                        new WrapPanel
                                        {
                                            Margin = new Thickness(0, 10, 0, 0),
                                            Children =
                                            {
                                                new Button
                                                {
                                                    // Both reply buttons live in the panel that is bound
                                                    // to DarfAntworten, so they are hidden together
                                                    // whenever replying is not allowed.
                                                    Theme = (ControlTheme?)rootInstance.FindResource("PsPrimaryButton"),
                                                    Padding = new Thickness(16, 9, 16, 9),
                                                    Margin = new Thickness(0, 0, 8, 0),
                                                    Content = "Antworten",
                                                    [!Button.CommandProperty] = new Binding("AntworteCommand")
                                                },
                                                new Button
                                                {
                                                    Theme = (ControlTheme?)rootInstance.FindResource("Adminknopf"),
                                                    Padding = new Thickness(12, 6, 12, 6),
                                                    Margin = new Thickness(0, 0, 8, 0),
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    Content = "Antworten und schließen",
                                                    [!Button.CommandProperty] = new Binding("AntworteUndSchliesseCommand")
                                                }
                                            }
                                        }
                                    }
                                },
                                new Button
                                {
                                    [Grid.RowProperty] = 2,
                                    Theme = (ControlTheme?)rootInstance.FindResource("Adminknopf"),
                                    Padding = new Thickness(12, 6, 12, 6),
                                    Margin = new Thickness(0, 12, 0, 0),
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    Content = "Wieder öffnen",
                                    [!Button.CommandProperty] = new Binding("OeffneTicketWiederCommand"),
                                    [!Visual.IsVisibleProperty] = new Binding("OffenesTicket.IstGeloest") { FallbackValue = false }
                                }
                            }
                        }
                    }
                }
            };

            // The control gets its own name scope, so name lookups from inside it stop at this
            // control instead of reaching an enclosing scope. No element in this method is given a
            // name, so the scope holds no entries.
            var namensraum = new NameScope();
            // The scope is attached to the root before it is completed, which is the order in
            // which lookups expect to find it.
            NameScope.SetNameScope(rootInstance, namensraum);
            // Complete marks the scope as finished now that the whole tree exists.
            namensraum.Complete();
        }
    }
}
