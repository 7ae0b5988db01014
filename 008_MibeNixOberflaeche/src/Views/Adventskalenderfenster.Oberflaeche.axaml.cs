/*
 * Builds the whole advent-calendar window in code. It first sets the frameless, transparent window
 * frame and registers class-based styles whose setters, transitions and keyframe animations carry
 * every visual state change. It then assembles a fixed 900×640 canvas stage holding, in drawing
 * order, scenery, the bound list of doors, a truck drawing, header and status texts, and a
 * full-stage veil with the gift card. Texts, commands and visibility come from bindings on
 * property paths resolved against the window's DataContext, while brushes, fonts, images and
 * themes are looked up once as resources while the method runs. States are expressed as style
 * classes such as zu, offen, verpasst, heute, gross, fertig and an, so adding or removing these
 * classes on the named elements is what starts the animations.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using MibeNix.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Views
{
    public partial class Adventskalenderfenster : Window
    {
        /// <summary>
        /// Adapts a builder to the factory shape Avalonia templates expect. The provider the
        /// template passes in is ignored and the captured dienste is handed to baue instead. Each
        /// call of the returned function builds a fresh control and pairs it with its own new
        /// NameScope, so every template instance gets a separate scope from the window's. The cast
        /// throws InvalidCastException if baue returns something that is not a Control.
        /// </summary>
        private static Func<IServiceProvider?, object?> Vorlage(Func<IServiceProvider, object> baue, IServiceProvider dienste)
            => _ => new TemplateResult<Control>((Control)baue(dienste), new NameScope());

        /// <summary>
        /// Fills the given window in one pass: frame properties, then styles, then the visual tree,
        /// then the name scope. Styles are added before any content exists, so they match every
        /// element as it is attached. Most Styles.Add calls use a selector ending in a class, so an
        /// element is only affected once its Classes collection contains that class. In Avalonia
        /// the last matching style wins for the same property, so the order of these Add calls
        /// decides conflicts between states.
        /// </summary>
        private static void OberflaecheAufbauen(IServiceProvider dienste, Adventskalenderfenster fenster)
        {
            // Collects every element passed to Benannt. It is attached to the window and sealed
            // only at the very end, so all registrations must happen before that point.
            var namen = new NameScope();

            // FindResource searches from the window upward through the resource lookup chain. The
            // "as T" cast turns a missing key and a value of the wrong type alike into null, so a
            // missing brush or image leaves the property unset instead of throwing.
            T? R<T>(string schluessel) where T : class => fenster.FindResource(schluessel) as T;
            // Returns the raw resource for Setter values, which take object. A missing key gives a
            // setter with a null value rather than an error.
            object? Wert(string schluessel) => fenster.FindResource(schluessel);
            // Sets Name and registers the element in namen in one step, then returns the element
            // so the call can sit inside an object initializer. NameScope.Register throws if the
            // name is already taken by another element or if the scope has been completed.
            T Benannt<T>(T element, string name) where T : StyledElement
            {
                element.Name = name;
                namen.Register(name, element);
                return element;
            }
            // Binds with a plain Binding on the given path, which resolves against the inherited
            // DataContext, and returns the target so bound controls can be built inline as
            // children.
            T Gebunden<T>(T ziel, AvaloniaProperty eigenschaft, string pfad) where T : AvaloniaObject
            {
                ziel.Bind(eigenschaft, new Binding(pfad));
                return ziel;
            }
            // Creates an endless rotation from 0 to 360 degrees on RotateTransform.AngleProperty.
            // Because both ends are the same angle, each loop joins the next without a visible
            // jump. The animated element needs a RotateTransform as its RenderTransform; Rad and
            // strahlen both set one for this reason.
            Animation Drehung(TimeSpan dauer) => new Animation
            {
                Duration = dauer,
                IterationCount = IterationCount.Infinite,
                Children =
                {
                    new KeyFrame { Cue = new Cue(0d), Setters = { new Setter(RotateTransform.AngleProperty, 0d) } },
                    new KeyFrame { Cue = new Cue(1d), Setters = { new Setter(RotateTransform.AngleProperty, 360d) } }
                }
            };

            // Uses the same Titel path as the large header text, so the window title and the
            // visible heading always show the same value.
            fenster.Bind(Window.TitleProperty, new Binding("Titel"));
            // 936 × 676 is the 900 × 640 stage plus the 18 px margin of aussen on both sides: 900
            // + 2·18 = 936 and 640 + 2·18 = 676.
            fenster.Width = 936;
            fenster.Height = 676;
            fenster.CanResize = false;
            fenster.ShowInTaskbar = false;
            // With no system frame and an alpha-0 background, only the rounded borders inside
            // aussen are painted. The transparent 18 px margin leaves room for the outer ring and
            // the stage's shadow.
            fenster.WindowDecorations = WindowDecorations.None;
            fenster.TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
            fenster.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Gives door buttons a zero padding, zero border and transparent background, so the
            // template from Vorlagen.BaueTuerrahmen alone decides what is drawn. The template
            // factory runs once for every button that gets this style.
            fenster.Styles.Add(new Style(x => x.OfType<Button>().Class("tuer"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                    new Setter(TemplatedControl.TemplateProperty, new ControlTemplate { Content = Vorlage(Vorlagen.BaueTuerrahmen, dienste) })
                }
            });
            // Base look of a door front. RenderTransformOrigin (0, 0.5) is the middle of the left
            // edge, so reducing scaleX shrinks the door toward that edge like a hinge. When offen
            // is added, the swing takes 800 ms, while the fade starts at 550 ms and ends at 550 +
            // 300 = 850 ms, just after the swing. Removing offen plays both transitions back
            // toward these base values.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("front"))
            {
                Setters =
                {
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(3)),
                    new Setter(Border.BorderBrushProperty, Wert("PsBrushTextPrimary")),
                    new Setter(Border.BackgroundProperty, Wert("PsBrushAdventSchildKlein")),
                    new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 3 8 0 #88000000")),
                    new Setter(Visual.RenderTransformOriginProperty, new RelativePoint(0, 0.5, RelativeUnit.Relative)),
                    new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scaleX(1) skewY(0deg)")),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new TransformOperationsTransition
                        {
                            // TransformOperationsTransition can only interpolate smoothly because
                            // the base value and the offen value list the same operations, scaleX
                            // and then skewY, in the same order.
                            Property = Visual.RenderTransformProperty,
                            Duration = TimeSpan.FromMilliseconds(800),
                            Easing = Easing.Parse("CubicEaseInOut")
                        },
                        new DoubleTransition
                        {
                            Property = Visual.OpacityProperty,
                            Duration = TimeSpan.FromMilliseconds(300),
                            Delay = TimeSpan.FromMilliseconds(550)
                        }
                    })
                }
            });
            // Larger doors swap the border, background and shadow. This style comes before zu and
            // verpasst, so a door that is both gross and zu gets the zu background, and one that
            // is gross and verpasst gets the verpasst background, border and shadow.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("front").Class("gross"))
            {
                Setters =
                {
                    new Setter(Border.BorderBrushProperty, Wert("PsBrushGoldHell")),
                    new Setter(Border.BackgroundProperty, Wert("PsBrushAdventSchildGross")),
                    new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 0 0 2 #E3B04B, 0 3 10 0 #AA000000"))
                }
            });
            // Added after gross, so a closed door shows PsBrushAdventSchildZu even when it is also
            // gross.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("front").Class("zu"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Wert("PsBrushAdventSchildZu"))
                }
            });
            // Missed doors take a muted background and border and a smaller shadow than gross, and
            // they override gross because they are added later.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("front").Class("verpasst"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Wert("PsBrushAdventSchildVerpasst")),
                    new Setter(Border.BorderBrushProperty, Wert("PsBrushAdventVerpasstRand")),
                    new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 2 5 0 #66000000"))
                }
            });
            // Open state: scaleX 0.07 leaves 7 % of the width, with a -9° skew, and then the door
            // fades to 0. Turning off hit testing lets clicks reach whatever the door covers, so
            // an opened front no longer catches input.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("front").Class("offen"))
            {
                Setters =
                {
                    new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scaleX(0.07) skewY(-9deg)")),
                    new Setter(Visual.OpacityProperty, 0d),
                    new Setter(InputElement.IsHitTestVisibleProperty, false)
                }
            });
            // Today's door pulses its glow. With Alternate playback each 1700 ms run reverses the
            // last one, so one full bright-and-back cycle takes 3400 ms. While it runs, the
            // animated BoxShadow takes priority over the shadows set by the gross or verpasst
            // styles.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("front").Class("heute"))
            {
                Animations =
                {
                    new Animation
                    {
                        Duration = TimeSpan.FromMilliseconds(1700),
                        IterationCount = IterationCount.Infinite,
                        PlaybackDirection = PlaybackDirection.Alternate,
                        Children =
                        {
                            new KeyFrame
                            {
                                Cue = new Cue(0d),
                                Setters = { new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 0 10 2 #AA32C8C8, 0 0 0 2 #32C8C8")) }
                            },
                            new KeyFrame
                            {
                                Cue = new Cue(1d),
                                Setters = { new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 0 28 8 #CC32C8C8, 0 0 0 3 #5AD6D6")) }
                            }
                        }
                    }
                }
            });
            // Base style for door numbers: 28 px bold white text, centered horizontally.
            fenster.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("zahl"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontFamilyProperty, Wert("PsFont")),
                    new Setter(TextBlock.FontSizeProperty, 28d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.Bold),
                    new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center)
                }
            });
            // Raises the number to 46 px only inside borders that have the gross class; the color
            // still comes from the base zahl style.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("gross").Descendant().OfType<TextBlock>().Class("zahl"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 46d)
                }
            });
            // Recolors numbers inside missed doors. This style changes only Foreground, so it
            // combines with the 46 px size from the gross rule.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("verpasst").Descendant().OfType<TextBlock>().Class("zahl"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, Wert("PsBrushAdventVerpasstText"))
                }
            });
            // Small label pill: 5 px corners and 7 px side padding, centered horizontally. Its
            // background stays unset except for today's door.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("etikett"))
            {
                Setters =
                {
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(5)),
                    new Setter(Decorator.PaddingProperty, new Thickness(7, 0, 7, 0)),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center)
                }
            });
            // Gold semibold 12 px text for every TextBlock anywhere inside a label.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("etikett").Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.FontFamilyProperty, Wert("PsFont")),
                    new Setter(TextBlock.FontSizeProperty, 12d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.ForegroundProperty, Wert("PsBrushGoldHell"))
                }
            });
            // Added after the general label text rule, so inside missed doors the label text takes
            // PsBrushAdventVerpasstText instead of gold.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("verpasst").Descendant().OfType<Border>().Class("etikett").Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, Wert("PsBrushAdventVerpasstText"))
                }
            });
            // Today's label gets the bright accent background that the general label style leaves
            // unset.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("heute").Descendant().OfType<Border>().Class("etikett"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Wert("PsBrushAccentBright"))
                }
            });
            // Dark text on today's bright label. Being added later than the verpasst rule, it wins
            // if a door is both heute and verpasst.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("heute").Descendant().OfType<Border>().Class("etikett").Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, Wert("PsBrushWindowBg"))
                }
            });
            // Each wheel turns once every 500 ms, as long as it carries the rad class.
            fenster.Styles.Add(new Style(x => x.OfType<Panel>().Class("rad"))
            {
                Animations = { Drehung(TimeSpan.FromMilliseconds(500)) }
            });
            // The rays turn slowly, once every 24 s, and stay hidden at opacity 0. When fertig is
            // added to the card they fade in over 1 s after a 900 ms delay, so they are fully
            // visible 1.9 s later.
            fenster.Styles.Add(new Style(x => x.OfType<Ellipse>().Class("strahlen"))
            {
                Animations = { Drehung(TimeSpan.FromSeconds(24)) },
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 0d),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new DoubleTransition
                        {
                            Property = Visual.OpacityProperty,
                            Duration = TimeSpan.FromSeconds(1),
                            Delay = TimeSpan.FromMilliseconds(900)
                        }
                    })
                }
            });
            // Reveals the rays only while the card has both gkarte and fertig. Removing fertig
            // fades them back out using the same delayed transition.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("gkarte").Class("fertig").Descendant().OfType<Ellipse>().Class("strahlen"))
            {
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 1d)
                }
            });
            // The closed-box image starts fully visible. Its fade has a 500 ms delay, so on fertig
            // it disappears between 500 and 1200 ms.
            fenster.Styles.Add(new Style(x => x.OfType<Image>().Class("kiste"))
            {
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 1d),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new DoubleTransition
                        {
                            Property = Visual.OpacityProperty,
                            Duration = TimeSpan.FromMilliseconds(700),
                            Delay = TimeSpan.FromMilliseconds(500)
                        }
                    })
                }
            });
            // Hides the box once the card has fertig. Together with the symbol and ray rules this
            // gives the order: symbol rises first, then the box fades, then the rays appear.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("gkarte").Class("fertig").Descendant().OfType<Image>().Class("kiste"))
            {
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 0d)
                }
            });
            // Start pose of the gift symbol: invisible, 80 px lower and at 30 % size.
            // RenderTransformOrigin is set to the center on the panel itself, so the scaling
            // happens around the symbol's middle.
            fenster.Styles.Add(new Style(x => x.OfType<Panel>().Class("symbol"))
            {
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 0d),
                    new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("translateY(80px) scale(0.3)")),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new DoubleTransition
                        {
                            // Opacity reaches 1 after 300 ms, while the rise and growth run for
                            // 700 ms with a decelerating ease, so the symbol is already visible
                            // while it is still moving.
                            Property = Visual.OpacityProperty,
                            Duration = TimeSpan.FromMilliseconds(300)
                        },
                        new TransformOperationsTransition
                        {
                            Property = Visual.RenderTransformProperty,
                            Duration = TimeSpan.FromMilliseconds(700),
                            Easing = Easing.Parse("CubicEaseOut")
                        }
                    })
                }
            });
            // End pose on fertig: 38 px lower than its layout spot and 1.4 times its size, so the
            // 104 px panel looks about 146 px wide. The transition runs from translateY 80 to 38
            // and from scale 0.3 to 1.4.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("gkarte").Class("fertig").Descendant().OfType<Panel>().Class("symbol"))
            {
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 1d),
                    new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("translateY(38px) scale(1.4)"))
                }
            });
            // Fades the veil in over 350 ms while it has the an class. FillMode Both keeps opacity
            // at 0 before the first frame and at 1 after the last one. No reverse animation is
            // defined, so removing an does not fade it out.
            fenster.Styles.Add(new Style(x => x.OfType<Panel>().Class("schleier").Class("an"))
            {
                Animations =
                {
                    new Animation
                    {
                        Duration = TimeSpan.FromMilliseconds(350),
                        FillMode = FillMode.Both,
                        Children =
                        {
                            new KeyFrame { Cue = new Cue(0d), Setters = { new Setter(Visual.OpacityProperty, 0d) } },
                            new KeyFrame { Cue = new Cue(1d), Setters = { new Setter(Visual.OpacityProperty, 1d) } }
                        }
                    }
                }
            });
            // Zooms the card in from 80 % to full size while fading it in over 500 ms. The
            // keyframes set ScaleTransform.ScaleX and ScaleY, so the effect relies on the card's
            // RenderTransform being a ScaleTransform, which the card is given when it is built.
            fenster.Styles.Add(new Style(x => x.OfType<Border>().Class("gkarte").Class("an"))
            {
                Animations =
                {
                    new Animation
                    {
                        Duration = TimeSpan.FromMilliseconds(500),
                        FillMode = FillMode.Both,
                        Easing = Easing.Parse("CubicEaseOut"),
                        Children =
                        {
                            new KeyFrame
                            {
                                Cue = new Cue(0d),
                                Setters =
                                {
                                    new Setter(Visual.OpacityProperty, 0d),
                                    new Setter(ScaleTransform.ScaleXProperty, 0.8),
                                    new Setter(ScaleTransform.ScaleYProperty, 0.8)
                                }
                            },
                            new KeyFrame
                            {
                                Cue = new Cue(1d),
                                Setters =
                                {
                                    new Setter(Visual.OpacityProperty, 1d),
                                    new Setter(ScaleTransform.ScaleXProperty, 1d),
                                    new Setter(ScaleTransform.ScaleYProperty, 1d)
                                }
                            }
                        }
                    }
                }
            });
            // Shared style for card texts: centered and wrapping, so long gift texts break inside
            // the 520 px card instead of being cut off.
            fenster.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("karte"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontFamilyProperty, Wert("PsFont")),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center),
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)
                }
            });

            // The 18 px margin is the gap around the stage; the ring and the stage's shadow both
            // draw inside it.
            var aussen = new Panel { Margin = new Thickness(18) };
            fenster.Content = aussen;

            // The negative margin pushes this ring 4 px outside the stage into the margin gap. It
            // is added first so it lies beneath the stage, and it does not take clicks.
            aussen.Children.Add(new Border
            {
                Margin = new Thickness(-4),
                CornerRadius = new CornerRadius(15),
                BorderThickness = new Thickness(2),
                Opacity = 0.7,
                IsHitTestVisible = false,
                BorderBrush = R<IBrush>("PsBrushAccent")
            });

            // The stage has a fixed 900 × 640 size, and every scene element is placed on it with
            // absolute coordinates. Its parent border clips to bounds, so anything outside is cut
            // off at the rounded corners.
            var buehne = Benannt(new Canvas { Width = 900, Height = 640 }, "Buehne");
            aussen.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(12),
                ClipToBounds = true,
                Background = R<IBrush>("PsBrushAdventHimmel"),
                BorderThickness = new Thickness(1),
                BorderBrush = R<IBrush>("PsBrushBorder"),
                BoxShadow = BoxShadows.Parse("0 0 28 0 #8C000000"),
                Child = buehne
            });

            // Empty sky canvas of full stage size, registered as Himmel and ignoring input. Added
            // first, so anything drawn into it appears behind all other scenery.
            buehne.Children.Add(Benannt(new Canvas { Width = 900, Height = 640, IsHitTestVisible = false }, "Himmel"));
            // The snow path runs from x = -20 to 920, past both stage edges, so the clipping
            // border hides its ends. T continues the quadratic curve with a mirrored control
            // point, and V640 Z closes the shape along the bottom edge.
            buehne.Children.Add(new Path
            {
                Fill = R<IBrush>("PsBrushAdventSchnee"),
                IsHitTestVisible = false,
                Data = Geometry.Parse("M-20,640 Q200,590 420,610 T920,596 V640 Z")
            });
            // The three road paths get no Data here, so they draw nothing until a geometry is
            // assigned through their names. They are stacked wide to narrow: a 44 px rim under 36
            // px asphalt leaves 4 px of rim on each side.
            buehne.Children.Add(Benannt(new Path
            {
                Stroke = R<IBrush>("PsBrushAdventStrasseRand"),
                StrokeThickness = 44,
                IsHitTestVisible = false
            }, "StrasseRand"));
            buehne.Children.Add(Benannt(new Path
            {
                Stroke = R<IBrush>("PsBrushAdventAsphalt"),
                StrokeThickness = 36,
                IsHitTestVisible = false
            }, "StrasseAsphalt"));
            // Dash lengths are multiples of the stroke thickness: 5.8 × 2.4 ≈ 13.9 px of line,
            // then 5 × 2.4 = 12 px of gap.
            buehne.Children.Add(Benannt(new Path
            {
                Stroke = R<IBrush>("PsBrushAdventMittellinie"),
                StrokeThickness = 2.4,
                StrokeDashArray = new AvaloniaList<double> { 5.8, 5 },
                IsHitTestVisible = false
            }, "StrasseLinie"));
            // Decorative images are placed absolutely and ignore input, so clicks pass through to
            // the doors and the road.
            buehne.Children.Add(new Image
            {
                [Canvas.LeftProperty] = 470d,
                [Canvas.TopProperty] = 2d,
                Width = 56,
                Height = 80,
                Source = R<IImage>("PsBildSchneemann01"),
                IsHitTestVisible = false
            });
            buehne.Children.Add(new Image
            {
                [Canvas.LeftProperty] = 538d,
                [Canvas.TopProperty] = 6d,
                Width = 48,
                Height = 82,
                Source = R<IImage>("PsBildTanne01"),
                IsHitTestVisible = false
            });
            buehne.Children.Add(new Image
            {
                [Canvas.LeftProperty] = 6d,
                [Canvas.TopProperty] = 130d,
                Width = 52,
                Height = 88,
                Source = R<IImage>("PsBildTanne01"),
                IsHitTestVisible = false
            });
            // Top 600 plus height 52 reaches 652, past the 640 px stage, so the lowest 12 px of
            // the gift picture are clipped.
            buehne.Children.Add(new Image
            {
                [Canvas.LeftProperty] = 6d,
                [Canvas.TopProperty] = 600d,
                Width = 60,
                Height = 52,
                Source = R<IImage>("PsBildWeihnachtsgeschenke"),
                IsHitTestVisible = false
            });

            // Named Tuerliste, with its items coming from the bound Tuerchen collection. The panel
            // that holds the items is built by Vorlagen.BaueKalenderflaeche.
            var tuerliste = Benannt(new ItemsControl(), "Tuerliste");
            tuerliste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tuerchen"));
            tuerliste.ItemsPanel = new ItemsPanelTemplate { Content = Vorlage(Vorlagen.BaueKalenderflaeche, dienste) };
            // Each item's ContentPresenter takes its Canvas.Left and Canvas.Top from the item's Links
            // and Oben. These attached values only place the items if the panel built by the
            // items-panel template honours them.
            tuerliste.Styles.Add(new Style(x => x.OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter(Canvas.LeftProperty, new Binding("Links")),
                    new Setter(Canvas.TopProperty, new Binding("Oben"))
                }
            });
            // Each item of type Adventstuer is turned into a door by Vorlagen.BaueTuer. Items of
            // other types are not built by this template.
            tuerliste.ItemTemplate = new DataTemplate
            {
                DataType = typeof(Adventstuer),
                Content = Vorlage(Vorlagen.BaueTuer, dienste)
            };
            // Added after the road and scenery, so doors draw on top of them and get clicks before
            // the layers beneath.
            buehne.Children.Add(tuerliste);

            // Builds one wheel: a 12 × 12 panel at top 32 that spins around its center through the
            // rad style. The 2 × 8 bar is the only part that shows the turning, because a plain
            // circle looks the same at any angle. Each call registers the given name, so each name
            // may be used only once.
            Panel Rad(string name, double links) => Benannt(new Panel
            {
                Classes = { "rad" },
                [Canvas.LeftProperty] = links,
                [Canvas.TopProperty] = 32d,
                Width = 12,
                Height = 12,
                RenderTransformOrigin = RelativePoint.Center,
                RenderTransform = new RotateTransform(),
                Children =
                {
                    new Ellipse
                    {
                        Fill = R<IBrush>("PsBrushWindowBg"),
                        Stroke = R<IBrush>("PsBrushAdventStahl"),
                        StrokeThickness = 2
                    },
                    new Rectangle
                    {
                        Width = 2,
                        Height = 8,
                        Fill = R<IBrush>("PsBrushAdventStahl")
                    }
                }
            }, name);

            // Truck drawing in its own 92 × 46 coordinate space. Children added later paint over
            // earlier ones, so the bumper and the wheels, added last, sit on top of the body.
            var lkwFlaeche = new Canvas
            {
                Width = 92,
                Height = 46,
                Children =
                {
                    new Rectangle
                    {
                        [Canvas.LeftProperty] = 2d,
                        [Canvas.TopProperty] = 8d,
                        Width = 52,
                        Height = 24,
                        RadiusX = 3,
                        RadiusY = 3,
                        Fill = R<IBrush>("PsBrushTextPrimary"),
                        Stroke = R<IBrush>("PsBrushAdventStahl"),
                        StrokeThickness = 1
                    },
                    new Rectangle
                    {
                        [Canvas.LeftProperty] = 2d,
                        [Canvas.TopProperty] = 21d,
                        Width = 52,
                        Height = 5,
                        Fill = R<IBrush>("PsBrushAccent")
                    },
                    new TextBlock
                    {
                        [Canvas.LeftProperty] = 2d,
                        [Canvas.TopProperty] = 8.5,
                        Width = 52,
                        TextAlignment = TextAlignment.Center,
                        Text = "PS",
                        FontSize = 9,
                        FontWeight = FontWeight.ExtraBold,
                        Foreground = R<IBrush>("PsBrushAccentDeep")
                    },
                    new Path
                    {
                        Data = Geometry.Parse("M58 14h14l8 9h6a4 4 0 0 1 4 4v7H58z"),
                        Fill = R<IBrush>("PsBrushAccent"),
                        Stroke = R<IBrush>("PsBrushAccentDeep"),
                        StrokeThickness = 1
                    },
                    new Path
                    {
                        Data = Geometry.Parse("M62 17h9l6 6H62z"),
                        Fill = R<IBrush>("PsBrushWindowBg")
                    },
                    new Rectangle
                    {
                        [Canvas.LeftProperty] = 80d,
                        [Canvas.TopProperty] = 26d,
                        Width = 8,
                        Height = 3,
                        RadiusX = 1.5,
                        RadiusY = 1.5,
                        Fill = R<IBrush>("PsBrushPause")
                    },
                    new Rectangle
                    {
                        [Canvas.LeftProperty] = 52d,
                        [Canvas.TopProperty] = 30d,
                        Width = 8,
                        Height = 4,
                        Fill = R<IBrush>("PsBrushAdventStahl")
                    },
                    new Rectangle
                    {
                        [Canvas.LeftProperty] = 2d,
                        [Canvas.TopProperty] = 32d,
                        Width = 86,
                        Height = 4,
                        RadiusX = 2,
                        RadiusY = 2,
                        Fill = R<IBrush>("PsBrushAccentDeep")
                    },
                    Rad("Rad1", 8),
                    Rad("Rad2", 24),
                    Rad("Rad3", 62)
                }
            };
            // The Viewbox scales the 92 × 46 truck to 106 × 53. Both ratios are about 1.152, so
            // the drawing grows evenly without distortion. With no Canvas position set, it starts
            // at the stage's top-left corner; its name Lkw and centered transform origin make it
            // reachable for moving and turning.
            buehne.Children.Add(Benannt(new Viewbox
            {
                Width = 106,
                Height = 53,
                IsHitTestVisible = false,
                RenderTransformOrigin = RelativePoint.Center,
                Child = lkwFlaeche
            }, "Lkw"));

            // Three header lines bound to Kicker, Titel and Unterzeile, stacked inside a 430 px
            // wide column at (34, 16). Only the last line wraps.
            buehne.Children.Add(new StackPanel
            {
                [Canvas.LeftProperty] = 34d,
                [Canvas.TopProperty] = 16d,
                Width = 430,
                Children =
                {
                    Gebunden(new TextBlock
                    {
                        FontFamily = R<FontFamily>("PsFont"),
                        FontSize = 12,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = R<IBrush>("PsBrushAccent")
                    }, TextBlock.TextProperty, "Kicker"),
                    Gebunden(new TextBlock
                    {
                        FontFamily = R<FontFamily>("PsFont"),
                        FontSize = 26,
                        FontWeight = FontWeight.SemiBold,
                        Margin = new Thickness(0, 2, 0, 0),
                        Foreground = R<IBrush>("PsBrushTextPrimary")
                    }, TextBlock.TextProperty, "Titel"),
                    Gebunden(new TextBlock
                    {
                        FontFamily = R<FontFamily>("PsFont"),
                        FontSize = 14,
                        Margin = new Thickness(0, 8, 0, 0),
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = R<IBrush>("PsBrushTextQuiet")
                    }, TextBlock.TextProperty, "Unterzeile")
                }
            });

            // The top close button uses the Click handler, while the card's close button further
            // down uses SchliesseGeschenkCommand. Both show SchliessenText.
            var schliessen = Gebunden(new Button { Theme = R<ControlTheme>("PsPrimaryButton") }, ContentControl.ContentProperty, "SchliessenText");
            // This button's Click handler is AufSchliessen on the window.
            schliessen.Click += fenster.AufSchliessen;
            // Canvas.Right anchors this group 30 px from the stage's right edge, so the counter
            // and the button grow to the left when their texts get longer.
            buehne.Children.Add(new StackPanel
            {
                [Canvas.RightProperty] = 30d,
                [Canvas.TopProperty] = 22d,
                Orientation = Orientation.Horizontal,
                Spacing = 12,
                Children =
                {
                    new Border
                    {
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(10, 3, 10, 3),
                        VerticalAlignment = VerticalAlignment.Center,
                        Background = R<IBrush>("PsBrushSidebar"),
                        BorderThickness = new Thickness(1),
                        BorderBrush = R<IBrush>("PsBrushBorder"),
                        Child = Gebunden(new TextBlock
                        {
                            FontFamily = R<FontFamily>("PsFont"),
                            FontSize = 13,
                            FontWeight = FontWeight.SemiBold,
                            Foreground = R<IBrush>("PsBrushTextPrimary")
                        }, TextBlock.TextProperty, "Zaehler")
                    },
                    schliessen
                }
            });

            // Status line centered on the stage: (900 − 600) / 2 = 150 for the left edge, and top
            // 604 plus height 30 ends at 634, inside the 640 px stage.
            buehne.Children.Add(Gebunden(new TextBlock
            {
                [Canvas.LeftProperty] = 150d,
                [Canvas.TopProperty] = 604d,
                Width = 600,
                Height = 30,
                TextAlignment = TextAlignment.Center,
                FontFamily = R<FontFamily>("PsFont"),
                FontSize = 14,
                Foreground = R<IBrush>("PsBrushTextQuiet")
            }, TextBlock.TextProperty, "Meldung"));

            // Ray disc as wide as the card, 520 px. The -154 top margin lifts it so its center
            // sits 260 − 154 = 106 px below the card's top, behind the gift picture. Because
            // inhalt is added after it in the same panel, the content draws on top. The
            // RotateTransform is there for the endless rotation of the strahlen style.
            var strahlen = new Ellipse
            {
                Classes = { "strahlen" },
                Width = 520,
                Height = 520,
                Margin = new Thickness(0, -154, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                IsHitTestVisible = false,
                Fill = R<IBrush>("PsBrushAdventStrahlen"),
                OpacityMask = R<IBrush>("PsBrushAdventStrahlenMaske"),
                RenderTransform = new RotateTransform()
            };

            // Picture area with a fixed height of 214 px, layering the box at the bottom, the
            // symbol panel at the top and an input-ignoring canvas registered as Funkenflaeche on
            // top of both. The card's fertig state switches between these layers through the
            // kiste, symbol and strahlen styles.
            var gbild = Benannt(new Panel
            {
                Height = 214,
                Children =
                {
                    Benannt(new Image
                    {
                        Classes = { "kiste" },
                        Width = 150,
                        Height = 160,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Source = R<IImage>("PsBildGeschenkAuf01")
                    }, "Kiste"),
                    new Panel
                    {
                        Classes = { "symbol" },
                        Width = 104,
                        Height = 104,
                        Margin = new Thickness(0, 6, 0, 0),
                        VerticalAlignment = VerticalAlignment.Top,
                        RenderTransformOrigin = RelativePoint.Center,
                        Children =
                        {
                            Gebunden(new Adventssymbol(), Adventssymbol.ArtProperty, "GeschenkArt")
                        }
                    },
                    Benannt(new Canvas { IsHitTestVisible = false }, "Funkenflaeche")
                }
            }, "Gbild");

            // Error text in the danger color. Its text comes from Geschenkfehler, and it is shown
            // only while ZeigeGeschenkfehler is true, so a stale message stays hidden unless that
            // flag is set.
            var fehler = new TextBlock
            {
                Classes = { "karte" },
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = 13,
                Foreground = R<IBrush>("PsBrushDanger")
            };
            fehler.Bind(TextBlock.TextProperty, new Binding("Geschenkfehler"));
            fehler.Bind(Visual.IsVisibleProperty, new Binding("ZeigeGeschenkfehler"));

            // Redeem button: its label comes from EinloesenKnopftext and its action from
            // LoeseEinCommand.
            var oeffnen = new Button { Theme = R<ControlTheme>("PsPrimaryButton") };
            oeffnen.Bind(ContentControl.ContentProperty, new Binding("EinloesenKnopftext"));
            oeffnen.Bind(Button.CommandProperty, new Binding("LoeseEinCommand"));
            // The leading "!" negates the value, so the open button and the erledigt badge, which
            // is bound to GeschenkGebucht, are never shown together.
            oeffnen.Bind(Visual.IsVisibleProperty, new Binding("!GeschenkGebucht"));

            // Badge with a check icon and GebuchtText. It is shown in place of the redeem button
            // once GeschenkGebucht is true.
            var erledigt = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 8, 16, 8),
                Background = R<IBrush>("PsBrushFahrt"),
                Opacity = 0.85,
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        new Path
                        {
                            Data = R<Geometry>("PsIconHaken"),
                            Stroke = R<IBrush>("PsBrushWindowBg"),
                            StrokeThickness = 2.4,
                            StrokeLineCap = PenLineCap.Round,
                            StrokeJoin = PenLineJoin.Round,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        Gebunden(new TextBlock
                        {
                            FontFamily = R<FontFamily>("PsFont"),
                            FontSize = 14,
                            FontWeight = FontWeight.SemiBold,
                            Foreground = R<IBrush>("PsBrushWindowBg")
                        }, TextBlock.TextProperty, "GebuchtText")
                    }
                }
            };
            erledigt.Bind(Visual.IsVisibleProperty, new Binding("GeschenkGebucht"));

            // The card's own close button runs SchliesseGeschenkCommand through its binding.
            var kartenSchliessen = new Button { Theme = R<ControlTheme>("PsQuietButton") };
            kartenSchliessen.Bind(ContentControl.ContentProperty, new Binding("SchliessenText"));
            kartenSchliessen.Bind(Button.CommandProperty, new Binding("SchliesseGeschenkCommand"));

            // Card body order, top to bottom: picture, day, title, text, error, buttons. The 22 px
            // and 34 px margins keep the content clear of the card's rounded, clipped edges.
            var inhalt = new StackPanel
            {
                Margin = new Thickness(34, 22, 34, 24),
                Children =
                {
                    gbild,
                    Gebunden(new TextBlock
                    {
                        Classes = { "karte" },
                        Margin = new Thickness(0, 6, 0, 0),
                        FontSize = 12,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = R<IBrush>("PsBrushAccent")
                    }, TextBlock.TextProperty, "GeschenkTag"),
                    Gebunden(new TextBlock
                    {
                        Classes = { "karte" },
                        Margin = new Thickness(0, 8, 0, 0),
                        FontSize = 28,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = R<IBrush>("PsBrushTextPrimary")
                    }, TextBlock.TextProperty, "GeschenkTitel"),
                    Gebunden(new TextBlock
                    {
                        Classes = { "karte" },
                        Margin = new Thickness(0, 10, 0, 0),
                        FontSize = 15,
                        LineHeight = 22,
                        Foreground = R<IBrush>("PsBrushTextQuiet")
                    }, TextBlock.TextProperty, "GeschenkText"),
                    fehler,
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Spacing = 12,
                        Margin = new Thickness(0, 22, 0, 0),
                        Children = { oeffnen, erledigt, kartenSchliessen }
                    }
                }
            };

            // The gift card, registered as Gkarte so the fertig and an classes can be set on it.
            // Its RenderTransform must stay a ScaleTransform for the an animation to work, and
            // ClipToBounds keeps the 520 px rotating rays inside the rounded corners.
            var karte = Benannt(new Border
            {
                Classes = { "gkarte" },
                Width = 520,
                CornerRadius = new CornerRadius(12),
                ClipToBounds = true,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                RenderTransformOrigin = RelativePoint.Center,
                Background = R<IBrush>("PsBrushAdventKarte"),
                BorderThickness = new Thickness(1),
                BorderBrush = R<IBrush>("PsBrushBorder"),
                BoxShadow = BoxShadows.Parse("0 0 0 2 #8032C8C8, 0 0 34 0 #5532C8C8, 0 18 40 0 #AA000000"),
                RenderTransform = new ScaleTransform(),
                Child = new Panel { Children = { strahlen, inhalt } }
            }, "Gkarte");

            // Full-stage veil, placed at 0,0 and added last, so it covers every other stage
            // element. Because it has a background it catches clicks, which stops input from
            // reaching the doors while the card is open.
            var schleier = Benannt(new Panel
            {
                Classes = { "schleier" },
                Width = 900,
                Height = 640,
                Background = R<IBrush>("PsBrushAdventSchleier"),
                Children = { karte }
            }, "Schleier");
            // The veil and the card inside it exist in the tree at all times. Binding IsVisible to
            // GeschenkOffen only shows or hides them.
            schleier.Bind(Visual.IsVisibleProperty, new Binding("GeschenkOffen"));
            buehne.Children.Add(schleier);

            // Makes every name registered through Benannt findable from the window. Complete then
            // seals the scope, so any later Register on namen throws; all named elements have to
            // be created before these two lines.
            NameScope.SetNameScope(fenster, namen);
            namen.Complete();
        }
    }
}
