/*
 * Builds in code the visuals used by the Spielkarte control: a button theme with a hover
 * highlight, a one-row items panel, and a data template that shows a name, a level-coloured
 * progress bar and a value text, all bound to properties of the bound item. Theme lookups go
 * through the control's own resources, so the control must be able to reach them when these
 * methods run. Unterschriftsfeld is a separate Grid that layers a name, a clipped pen stroke and
 * an underline. It animates a signature by widening the clip while fading the name in, then
 * invokes a callback.
 */
namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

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
using MibeNix.Oberflaeche.Bausteine;

using System;

/// <summary>Steuerung der Spielkarte.</summary>
public partial class Spielkarte : UserControl
{
    /// <summary>Thema der Kartenknöpfe mit Hervorhebung beim Überfahren.</summary>
    private ControlTheme KartenknopfThema()
    {
        // Sets fixed 32×32 buttons with a themed font and fully replaces the button template.
        var thema = new ControlTheme(typeof(Button));
        thema.Setters.Add(new Setter(Layoutable.WidthProperty, 32d));
        thema.Setters.Add(new Setter(Layoutable.HeightProperty, 32d));
        thema.Setters.Add(new Setter(TemplatedControl.FontFamilyProperty, HoleRessource(this, "PsFont")));
        thema.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 17d));
        thema.Setters.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
        thema.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFEDF4F7)));
        thema.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xEB0F2836)));
        thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        // The template binds Background and CornerRadius to the button, so the pointer-over
        // setters below reach the drawn border. The border is registered in the template scope
        // under the name "Feld".
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Button>((knopf, scope) => new Border {
            Name = "Feld",
            [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
            BorderBrush = new ImmutableSolidColorBrush(0xFF1C4155),
            BorderThickness = new Thickness(1),
            [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
            Child = new ContentPresenter {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                [!ContentPresenter.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty),
            },
        }.RegisterInNameScope(scope))));
        // The nested ":pointerover" style only overrides Background and Foreground. Size, font and
        // template stay as set above.
        var ueber = new Style(x => x.Nesting().Class(":pointerover"));
        ueber.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFF194B64)));
        ueber.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF32C8C8)));
        thema.Children.Add(ueber);
        return thema;
    }

    /// <summary>Legt die Einträge in einer einzigen Zeile aus.</summary>
    private static FuncTemplate<Panel?> EinzeiligesPanel() => new(() => new UniformGrid { Rows = 1 });

    /// <summary>Vorlage einer Anzeige mit Bezeichnung, Zustandsbalken und Wert.</summary>
    private FuncDataTemplate<object> AnzeigeVorlage() => new((_, _) => {
        // The template ignores the data argument, so every binding here resolves against the
        // inherited DataContext, which is the displayed item.
        var balken = new ProgressBar {
            Theme = this.FindResource("Zustandsbalken") as ControlTheme,
            Margin = new Thickness(0, 3, 0, 3),
            [!RangeBase.ValueProperty] = new Binding("Anteil") { Mode = BindingMode.OneWay },
        };
        // Each class is switched on while its binding yields true. Here Stufe is handed to
        // Gleich.Wert with the level name as parameter.
        balken.BindClass("Mittel", new Binding("Stufe") { Converter = Gleich.Wert, ConverterParameter = "Mittel" }, null);
        balken.BindClass("Schlecht", new Binding("Stufe") { Converter = Gleich.Wert, ConverterParameter = "Schlecht" }, null);
        // Unbekannt is bound directly, so the item property must itself be a boolean.
        balken.BindClass("Unbekannt", new Binding("Unbekannt"), null);
        return new StackPanel {
            Margin = new Thickness(0, 0, 6, 0),
            Children = {
                new TextBlock {
                    Theme = this.FindResource("PsBody") as ControlTheme,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!TextBlock.TextProperty] = new Binding("Name"),
                },
                balken,
                new TextBlock {
                    Theme = this.FindResource("PsMessname") as ControlTheme,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!TextBlock.TextProperty] = new Binding("Text"),
                },
            },
        };
    });
}

/// <summary>Ein Unterschriftsfeld, dessen Unterschrift sich schwungvoll schreibt und dessen Name danach eingeblendet wird.</summary>
public sealed class Unterschriftsfeld : Grid
{
    private readonly Avalonia.Controls.Shapes.Path _zug;
    private readonly Avalonia.Controls.Border _maske;
    private readonly TextBlock _name;

    /// <summary>
    /// The unterschrieben argument only decides whether the name and stroke start fully shown. It
    /// does not set the Unterschrieben property.
    /// </summary>
    public Unterschriftsfeld(string name, Avalonia.Media.FontFamily schrift, Avalonia.Media.IBrush tinte, Avalonia.Media.IBrush linie, bool unterschrieben)
    {
        Height = 36;
        Margin = new Thickness(0, 2, 0, 0);
        _name = new TextBlock {
            Text = name, FontFamily = schrift, FontSize = 16, Foreground = tinte,
            VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 3),
            Opacity = unterschrieben ? 1 : 0,
        };
        _zug = new Avalonia.Controls.Shapes.Path {
            Data = Schwung, Stroke = tinte, StrokeThickness = 1.6,
            StrokeLineCap = Avalonia.Media.PenLineCap.Round, StrokeJoin = Avalonia.Media.PenLineJoin.Round,
            Stretch = Avalonia.Media.Stretch.None, Opacity = 0.9,
        };
        // This border reveals the stroke: the path keeps its own coordinates because Stretch is
        // None, and ClipToBounds hides everything beyond the border's current width.
        _maske = new Border {
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(2, 0, 0, 0), ClipToBounds = true, Child = _zug, IsVisible = unterschrieben,
        };
        var unter = new Border {
            Height = 0.8, Background = linie, VerticalAlignment = VerticalAlignment.Bottom,
        };
        // Children added later draw on top, so the stroke covers the name and the underline covers
        // both.
        Children.Add(_name);
        Children.Add(_maske);
        Children.Add(unter);
    }

    /// <summary>Ob schon eine Unterschrift steht, die nicht mehr neu geschrieben wird.</summary>
    public bool Unterschrieben { get; private set; }

    /// <summary>Schreibt den Schwung der Unterschrift, blendet den Namen ein und ruft danach <paramref name="fertig"/> auf.</summary>
    public void Schreibe(Action fertig)
    {
        // A field that is already signed skips the animation but still calls fertig, so callers
        // always get their continuation.
        if (Unterschrieben) {
            fertig();
            return;
        }
        // The flag is set before the timer starts, so a second call during the animation returns
        // at once instead of starting another timer.
        Unterschrieben = true;
        // Adding the stroke thickness to the geometry's right edge keeps the round line cap at the
        // end from being clipped.
        var breite = Schwung.Bounds.Right + _zug.StrokeThickness;
        var beginn = DateTime.UtcNow;
        _maske.Width = 0;
        _maske.IsVisible = true;
        var uhr = new Avalonia.Threading.DispatcherTimer(Takt, Avalonia.Threading.DispatcherPriority.Render, (_, _) => {});
        uhr.Tick += (_, _) => {
            var d = DateTime.UtcNow - beginn;
            // Dividing TimeSpans gives a fraction of Dauer. At 1000 ms, t ≈ 0.769, Weich gives ≈
            // 0.951, and the name opacity is (1000−700)/500 = 0.6.
            var t = Math.Clamp(d / Dauer, 0.0, 1.0);
            _maske.Width = breite * Weich(t);
            _name.Opacity = Math.Clamp((d - NameAb) / NameDauer, 0.0, 1.0);
            // The name reaches full opacity at 1200 ms, before the stroke finishes at 1300 ms, so
            // the timer stops and fertig runs once both are complete.
            if (t >= 1 && _name.Opacity >= 1) { uhr.Stop(); fertig(); }
        };
        uhr.Start();
    }

    // Ease-in-out: langsam an, langsam aus
    private static double Weich(double t) => t < 0.5 ? 4 * t * t * t : 1 - Math.Pow(-2 * t + 2, 3) / 2;

    /// <summary>
    /// Parsed once and shared by all instances. Its bounds set the final width of the mask.
    /// </summary>
    private static readonly Avalonia.Media.Geometry Schwung = Avalonia.Media.Geometry.Parse("M4 26c8-14 14-18 18-14s-4 14 2 14 12-18 18-14 2 16 8 12 10-14 16-10 2 14 10 10 10-10 16-8 6 10 14 6 12-10 18-6 10 8 20 4");
    /// <summary>Dauer des Schwungs der Unterschrift.</summary>
    public static readonly TimeSpan Dauer = TimeSpan.FromMilliseconds(1300);
    /// <summary>
    /// About 16 ms per tick, roughly 60 updates per second, run at render priority.
    /// </summary>
    private static readonly TimeSpan Takt = TimeSpan.FromMilliseconds(16);
    /// <summary>
    /// The name starts fading in 700 ms after the start and takes 500 ms.
    /// </summary>
    private static readonly TimeSpan NameAb = TimeSpan.FromMilliseconds(700), NameDauer = TimeSpan.FromMilliseconds(500);
}
