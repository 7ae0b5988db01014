/*
 * Builds card-related UI pieces in code for this view. One is a button theme that swaps the
 * button's chrome for its bare content. Two are data templates for BewerbungkarteViewModel. One is
 * a round recipient picture that draws an image over the recipient's name. The bindings inside
 * these pieces resolve against the view model each template is applied to.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class BewerbungenAnsicht : UserControl
{
    /// <summary>
    /// The template is only a ContentPresenter bound to Content, so the button shows no border or
    /// background of its own; the alpha-zero background setter is not used by this template.
    /// </summary>
    private static ControlTheme BaueKartenknopfThema() =>
        new ControlTheme(typeof(Button))
        {
            Setters =
            {
                new Setter(Button.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(TemplateProperty, new FuncControlTemplate((_, _) => new ContentPresenter
                {
                    [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                })),
            },
        };

    private static IDataTemplate BaueEmpfaengerVorlage() =>
        new FuncDataTemplate<BewerbungkarteViewModel>((_, _) => BaueEmpfaengerbild());

    private static IDataTemplate BaueZweiteVorlage() =>
        new FuncDataTemplate<BewerbungkarteViewModel>((_, _) => BaueZweiteKarte());

    /// <summary>
    /// The corner radius of 100 with clipping makes the border circular for sizes up to 200 square.
    /// The Image is the later Grid child and draws over the name text, so the name shows wherever
    /// the image draws nothing.
    /// </summary>
    private static Control BaueEmpfaengerbild() => new Border
    {
        Background = (IBrush)Application.Current!.FindResource("PsBrushInputBg")!,
        BorderBrush = (IBrush)Application.Current!.FindResource("PsBrushBorder")!,
        BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(100),
        ClipToBounds = true,
        Child = new Grid
        {
            Children =
            {
                new Viewbox
                {
                    // The Viewbox scales the name text to fit inside this inset, whatever the
                    // text's length.
                    Margin = new Thickness(8),
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty]   = new Binding("EmpfaengerName"),
                        FontFamily                  = (FontFamily)Application.Current!.FindResource("PsFontDisplay")!,
                        FontWeight                  = FontWeight.SemiBold,
                        Foreground                  = (IBrush)Application.Current!.FindResource("PsBrushAccent")!,
                    },
                },
                new Image
                {
                    [!Bildquelle.AdresseProperty] = new Binding("EmpfaengerBildAdresse"),
                    [Bildquelle.BreiteProperty]  = 128,
                    Stretch = Stretch.UniformToFill,
                },
            },
        },
    };
}
