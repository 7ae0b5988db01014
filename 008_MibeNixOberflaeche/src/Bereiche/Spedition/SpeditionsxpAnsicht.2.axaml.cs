/*
 * Builds in code a button that displays one option from its data context: a circle whose fill
 * comes from the option's role, the option's name, and a lock line that is visible only while the
 * option is locked. The button's classes and command are bound to the item's IstGewaehlt,
 * IstGesperrt and Waehlen properties. Themes, brush, converter and template are looked up as
 * resources from this view, and each `as` cast leaves its property null if the resource is missing
 * or has another type.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionsxpAnsicht : UserControl
{
    /// <summary>
    /// Knopf einer XPoption: Punkt, Beschriftung und Sperrzeile.
    /// </summary>
    Button BaueXpOptionsknopf()
    {
        Button knopf = new Button
        {
            Theme = this.FindResource("XpOptionsknopf") as ControlTheme,
        };
        // Each class is set only while its bound value is true, so the control theme can style the
        // chosen and locked states.
        knopf.BindClass("gewaehlt", new Binding("IstGewaehlt"), null);
        knopf.BindClass("gesperrt", new Binding("IstGesperrt"), null);
        knopf.Bind(Button.CommandProperty, new Binding("Waehlen"));

        StackPanel stapel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        knopf.Content = stapel;

        Ellipse punkt = new Ellipse
        {
            Width = 26d,
            Height = 26d,
            StrokeThickness = 2d,
            Stroke = this.FindResource("XpPunktRand") as IBrush,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        punkt.Classes.Add("textfarbe");
        // The fill follows Rolle through the PsRollenrand converter, while the outline keeps the
        // fixed XpPunktRand brush.
        punkt.Bind(Shape.FillProperty, new Binding("Rolle")
        {
            Converter = this.FindResource("PsRollenrand") as IValueConverter,
        });
        stapel.Children.Add(punkt);

        TextBlock text = new TextBlock
        {
            Theme = this.FindResource("XpOptionstext") as ControlTheme,
        };
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        stapel.Children.Add(text);

        ContentControl sperre = new ContentControl
        {
            ContentTemplate = this.FindResource("Sperrzeile") as IDataTemplate,
        };
        // An empty binding hands the whole data context to the Sperrzeile template as its content.
        sperre.Bind(ContentControl.ContentProperty, new Binding());
        sperre.Bind(IsVisibleProperty, new Binding("IstGesperrt"));
        stapel.Children.Add(sperre);

        return knopf;
    }

    /// <summary>
    /// Vorlage für eine XPoption.
    /// </summary>
    IDataTemplate BaueXpOptionsVorlage() => new FuncDataTemplate<Xpoption>((_, _) => BaueXpOptionsZeile());
}
