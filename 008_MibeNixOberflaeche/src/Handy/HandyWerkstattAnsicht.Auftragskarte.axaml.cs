/*
 * Builds, in code rather than markup, the card shown for each workshop job in the phone view: a
 * summary header that is always visible, and a detail panel that appears only when the card's
 * enclosing ListBoxItem is selected. Plain bindings read from the card's inherited DataContext,
 * which is the job the card displays. Bindings made through AnsichtBindung read from the
 * DataContext of the enclosing HandyWerkstattAnsicht, so one shared view-model state drives
 * visibility, hints, errors and commands on every card. MitKlasse ties style classes to boolean
 * job properties, and MitText fills labels and button captions from keys resolved through
 * TextExtension.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using MibeNix.Contracts.Wartung;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyWerkstattAnsicht : UserControl {
    /// <summary>
    /// Each call builds a new control tree with no caching, so every card owns its own controls.
    /// FindResource values are assigned once, while the tree is built, so a resource replaced later
    /// does not reach an existing card. In the detail panel, the take-over and cancel buttons are
    /// visible only when BoolConverters.And finds both the job's Offen flag and the view's matching
    /// Zeige flag true. Their enabled state is bound separately to the Kann flags, so a button can
    /// be visible yet disabled. The "Auf den Hof" button depends on view flags only and ignores the
    /// job's own state.
    /// </summary>
    private Control BaueAuftragskarte() {
        return new StackPanel {
            Children = {
                new Grid {
                    // "*,Auto" gives the left text column all the leftover width, while the cost
                    // column on the right takes only what its text needs. A long vehicle name
                    // therefore wraps, because of TextWrapping.Wrap, instead of pushing the cost
                    // off the card. The left StackPanel then stacks the tag badge, the vehicle,
                    // the branch line and the status line. The status TextBlock gets two nested
                    // MitKlasse calls, so it carries an independent "Offen" class and an
                    // independent "InArbeit" class, each following its own job flag.
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = {
                        new StackPanel {
                            // The tag badge uses AnsichtBindung for its visibility, so whether it
                            // shows is decided by the view model for all cards together. Its bus
                            // styling, by contrast, follows each job's own Busherkunft flag, and that
                            // flag is applied to both the border and its text.
                            Children = {
                                MitKlasse(new Border { Margin = new Avalonia.Thickness(0, 0, 0, 4), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                                             Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsFirmenschild"),
                                             [!Avalonia.Visual.IsVisibleProperty] = AnsichtBindung("ZeigeFirmenschild"),
                                             Child = MitKlasse(new TextBlock {
                                                 Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsFirmenschildText"),
                                                 [!TextBlock.TextProperty] = new Binding("Firmenschild")
                                             }, "bus", new Binding("Busherkunft"))
                                }, "bus", new Binding("Busherkunft")),
                                new TextBlock { FontWeight = Avalonia.Media.FontWeight.SemiBold, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                                Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsBody"),
                                                 [!TextBlock.TextProperty] = new Binding("Fahrzeug")
                                },
                                new TextBlock { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein"), Margin = new Avalonia.Thickness(0, 2, 0, 0),
                                                Inlines = {
                                                    new Run {
                                                        // The branch value passes through the Anzeige.Stadt
                                                        // converter before it is shown. The three Runs sit
                                                        // in one TextBlock, so the branch, the literal " · "
                                                        // and Fertigtext wrap as a single line of text
                                                        // rather than as separate blocks. OneWay sends
                                                        // values only from the job to the display. If either
                                                        // value is null, its Run stays empty, but the
                                                        // separator still shows.
                                                        [!Run.TextProperty] = new Binding("Niederlassung") { Mode = BindingMode.OneWay, Converter = Anzeige.Stadt }
                                                    },
                                                    new Run { Text = " · " },
                                                    new Run {
                                                        [!Run.TextProperty] = new Binding("Fertigtext") { Mode = BindingMode.OneWay }
                                                    }
                                                }
                                },
                                MitKlasse(MitKlasse(new TextBlock { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein"), Margin = new Avalonia.Thickness(0, 2, 0, 0),
                                                [!TextBlock.TextProperty] = new Binding("Zustandstext")
                                }, "Offen", new Binding("Offen")), "InArbeit", new Binding("InArbeit"))
                            }
                        },
                        new TextBlock { [Grid.ColumnProperty] = 1,
                                        Margin = new Avalonia.Thickness(10, 0, 0, 0), VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                                        Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsBody"),
                                        FontWeight = Avalonia.Media.FontWeight.SemiBold,
                                        [!TextBlock.TextProperty] = new Binding("Kostentext")
                        }
                    }
                },

                new StackPanel {
                    Margin = new Avalonia.Thickness(0, 10, 0, 0),
                    [!Avalonia.Visual.IsVisibleProperty] = new Binding("IsSelected") {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBoxItem) }
                    },
                    Children = {
                        new Border {
                            // A Border one pixel high, filled with the border brush and holding no
                            // content, draws the divider between the header and the details. Its
                            // bottom margin of 10 spaces the text that follows. The enclosing
                            // panel's IsVisible follows IsSelected on the nearest ListBoxItem
                            // ancestor, so all detail content, buttons included, collapses when
                            // the card is deselected. Outside a ListBoxItem, that binding finds no
                            // ancestor and has no value to show.
                            Height = 1,
                            Margin = new Avalonia.Thickness(0, 0, 0, 10),
                            Background = (Avalonia.Media.IBrush)this.FindResource("PsBrushBorder")
                        },
                        new TextBlock { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein"),
                                        Inlines = {
                                            new Run {
                                                // Id and Erteilttext share one line as Runs, joined
                                                // by the literal " · " Run, which gives text such as
                                                // "<Id> · <Erteilttext>". Both bindings are OneWay,
                                                // so the card only displays these values and never
                                                // writes them back to the job.
                                                [!Run.TextProperty] = new Binding("Id") { Mode = BindingMode.OneWay }
                                            },
                                            new Run { Text = " · " },
                                            new Run {
                                                [!Run.TextProperty] = new Binding("Erteilttext") { Mode = BindingMode.OneWay }
                                            }
                                        }
                        },
                        new TextBlock { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein"), Margin = new Avalonia.Thickness(0, 2, 0, 0),
                                        [!TextBlock.TextProperty] = new Binding("Geraetzustand")
                        },

                        new Grid {
                            ColumnDefinitions = new ColumnDefinitions("*,*"),
                            RowDefinitions = new RowDefinitions("Auto,Auto"),
                            Margin = new Avalonia.Thickness(0, 10, 0, 0),
                            Children = {
                                new StackPanel {
                                    // The figures grid is 2×2 with equal "*,*" columns: cost in
                                    // row 0, column 0; downtime in row 0, column 1; and the status
                                    // block in row 1, spanning both columns. The right margin of 8
                                    // on this cell makes the gap between the two columns, and the
                                    // bottom margin of 8 on both cells separates them from row 1.
                                    // Kostentext and Zustandstext are bound here and again in the
                                    // header, so both places always show the same values. The
                                    // Storno and Stornoabs lines below are visible only when
                                    // StringConverters.IsNotNullOrEmpty returns true, so a null or
                                    // "" value collapses that line and leaves no gap.
                                    [Grid.ColumnProperty] = 0,
                                    Margin = new Avalonia.Thickness(0, 0, 8, 8),
                                    Children = {
                                        MitText(new TextBlock {
                                            Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein")
                                        }, TextBlock.TextProperty, "Kosten"),
                                        new TextBlock {
                                            FontFamily = (Avalonia.Media.FontFamily)this.FindResource("PsFontDisplay"),
                                            FontSize = 17, FontWeight = Avalonia.Media.FontWeight.Bold, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                            Foreground = (Avalonia.Media.IBrush)this.FindResource("PsBrushAccent"),
                                            [!TextBlock.TextProperty] = new Binding("Kostentext")
                                        }
                                    }
                                },
                                new StackPanel {
                                    [Grid.ColumnProperty] = 1,
                                    Margin = new Avalonia.Thickness(0, 0, 0, 8),
                                    Children = {
                                        MitText(new TextBlock {
                                            Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein")
                                        }, TextBlock.TextProperty, "Steht still"),
                                        new TextBlock {
                                            FontFamily = (Avalonia.Media.FontFamily)this.FindResource("PsFontDisplay"),
                                            FontSize = 17, FontWeight = Avalonia.Media.FontWeight.Bold, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                            Foreground = (Avalonia.Media.IBrush)this.FindResource("PsBrushTextPrimary"),
                                            [!TextBlock.TextProperty] = new Binding("Stundentext")
                                        }
                                    }
                                },
                                new StackPanel {
                                    [Grid.RowProperty] = 1, [Grid.ColumnSpanProperty] = 2,
                                    Children = {
                                        MitText(new TextBlock {
                                            Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein")
                                        }, TextBlock.TextProperty, "Stand"),
                                        new TextBlock {
                                            FontFamily = (Avalonia.Media.FontFamily)this.FindResource("PsFontDisplay"),
                                            FontSize = 17, FontWeight = Avalonia.Media.FontWeight.Bold, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                            Foreground = (Avalonia.Media.IBrush)this.FindResource("PsBrushTextPrimary"),
                                            [!TextBlock.TextProperty] = new Binding("Zustandstext")
                                        },
                                        new TextBlock {
                                            Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein"), Margin = new Avalonia.Thickness(0, 2, 0, 0),
                                            Foreground = (Avalonia.Media.IBrush)this.FindResource("PsBrushAccent"),
                                            [!Avalonia.Visual.IsVisibleProperty] = new Binding("Storno") { Converter = Avalonia.Data.Converters.StringConverters.IsNotNullOrEmpty },
                                            [!TextBlock.TextProperty] = new Binding("Storno")
                                        },
                                        new TextBlock {
                                            Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein"), Margin = new Avalonia.Thickness(0, 2, 0, 0),
                                            [!Avalonia.Visual.IsVisibleProperty] = new Binding("Stornoabs") { Converter = Avalonia.Data.Converters.StringConverters.IsNotNullOrEmpty },
                                            [!TextBlock.TextProperty] = new Binding("Stornoabs")
                                        }
                                    }
                                }
                            }
                        },

                        /* Anzeige der Postenpositionen */
                        MitText(new TextBlock { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsLabel"),
                            Margin = new Avalonia.Thickness(0, 12, 0, 6)
                        }, TextBlock.TextProperty, "Posten"),
                        new ItemsControl {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Posten"),
                            ItemTemplate = new FuncDataTemplate<Werkstattposten>((_, _) =>
                                new FahrzeugSystemUI.Aufstellungsposten {
                                    [!FahrzeugSystemUI.Aufstellungsposten.PostenProperty] = new Binding()
                                })
                        },

                        new TextBlock { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("Klein"),
                                        Margin = new Avalonia.Thickness(0, 4, 0, 0),
                                        [!Avalonia.Visual.IsVisibleProperty] = AnsichtBindung("Uebernehmenhinweis", Avalonia.Data.Converters.StringConverters.IsNotNullOrEmpty),
                                        [!TextBlock.TextProperty] = AnsichtBindung("Uebernehmenhinweis")
                        },
                        new TextBlock { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsError"),
                                        Margin = new Avalonia.Thickness(0, 6, 0, 0), TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                        [!Avalonia.Visual.IsVisibleProperty] = AnsichtBindung("Fehler", Avalonia.Data.Converters.StringConverters.IsNotNullOrEmpty),
                                        [!TextBlock.TextProperty] = AnsichtBindung("Fehler")
                        },

                        MitText(new Button { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsPrimaryButton"),
                                             Margin = new Avalonia.Thickness(0, 10, 0, 0),
                                             HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                                             HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                             Padding = new Avalonia.Thickness(12, 10, 12, 10),
                                             [!Avalonia.Input.InputElement.IsEnabledProperty] = AnsichtBindung("KannUebernehmen"),
                                             [!Button.CommandProperty] = AnsichtBindung("UebernimmAuftragCommand"),
                                             [!Avalonia.Visual.IsVisibleProperty] = new MultiBinding {
                                                 Converter = Avalonia.Data.Converters.BoolConverters.And,
                                                 Bindings = {
                                                     new Binding("Offen"),
                                                     AnsichtBindung("ZeigeUebernehmen")
                                                 }
                                             }
                        }, ContentControl.ContentProperty, "Auftrag übernehmen"),
                        MitText(new Button { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsQuietButton"),
                                             Margin = new Avalonia.Thickness(0, 8, 0, 0),
                                             HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                                             HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                             Foreground = (Avalonia.Media.IBrush)this.FindResource("PsBrushDanger"),
                                             Padding = new Avalonia.Thickness(12, 10, 12, 10),
                                             [!Avalonia.Input.InputElement.IsEnabledProperty] = AnsichtBindung("KannAbbrechen"),
                                             [!Button.CommandProperty] = AnsichtBindung("BrichAbCommand"),
                                             [!Avalonia.Visual.IsVisibleProperty] = new MultiBinding {
                                                 Converter = Avalonia.Data.Converters.BoolConverters.And,
                                                 Bindings = {
                                                     new Binding("Offen"),
                                                     AnsichtBindung("ZeigeAbbrechen")
                                                 }
                                             }
                        }, ContentControl.ContentProperty, "Auftrag abbrechen"),

                        MitText(new Button { Theme = (Avalonia.Styling.ControlTheme)this.FindResource("PsPrimaryButton"),
                                             Margin = new Avalonia.Thickness(0, 10, 0, 0),
                                             HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                                             HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                             Padding = new Avalonia.Thickness(12, 10, 12, 10),
                                             [!Avalonia.Input.InputElement.IsEnabledProperty] = AnsichtBindung("KannAufDenHof"),
                                             [!Avalonia.Visual.IsVisibleProperty] = AnsichtBindung("ZeigeAufDenHof"),
                                             [!Button.CommandProperty] = AnsichtBindung("HoleAufDenHofCommand")
                        }, ContentControl.ContentProperty, "Auf den Hof")
                    }
                }
            }
        };
    }

    /// <summary>
    /// The helper prefixes the path with "DataContext." and uses the nearest HandyWerkstattAnsicht
    /// ancestor as the source. AnsichtBindung("Fehler") thus reads that view's DataContext.Fehler,
    /// not a property of the job item, even though the card's own DataContext is the job. Until the
    /// card sits under such an ancestor, the binding has no source and shows nothing. The optional
    /// converter is applied to the value read. For example, with IsNotNullOrEmpty, a Fehler of ""
    /// becomes false and hides the error text, while "x" becomes true. With no converter, the value
    /// passes through unchanged.
    /// </summary>
    private static Binding AnsichtBindung(string pfad, Avalonia.Data.Converters.IValueConverter? konverter = null) =>
        new Binding("DataContext." + pfad) {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(HandyWerkstattAnsicht) },
            Converter = konverter
        };

    /// <summary>
    /// BindClass adds the class named by klasse while the bound value is true and removes it while
    /// it is false, so style selectors such as ".bus" or ".Offen" can restyle the control per job.
    /// The badge Border and its TextBlock each get their own "bus" binding, so the border and its
    /// text can be styled apart. Calls nest, each adding one more independent class.
    /// </summary>
    private static T MitKlasse<T>(T ziel, string klasse, Binding quelle) where T : StyledElement {
        // The class tracks the job property live, so a flag that changes after the card is built
        // updates the styling without rebuilding the card.
        ziel.BindClass(klasse, quelle, null!);
        return ziel;
    }

    /// <summary>
    /// The key is resolved through TextExtension, used here directly in code. If the result is a
    /// BindingBase, it is bound, so the property follows later changes from that binding's source;
    /// any other result is set once as a fixed value. The same helper serves TextBlock.TextProperty
    /// for the labels "Kosten", "Steht still", "Stand" and "Posten", and
    /// ContentControl.ContentProperty for the three button captions.
    /// </summary>
    private static T MitText<T>(T ziel, AvaloniaProperty eigenschaft, string schluessel) where T : AvaloniaObject {
        // ProvideValue is called with no service provider, because this runs while the card is
        // built in code, not while markup is loaded.
        var wert = new TextExtension(schluessel).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
        // The target is returned, so the helper can wrap a constructor expression inline inside a
        // collection initializer, the same way MitKlasse is used.
        return ziel;
    }
}
