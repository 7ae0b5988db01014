using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class WartungAnsicht
{
    private static partial class XamlVorlagen
    {
        /// <summary>Rahmen eines Listenreiters wie WartungTabTemplate: 36 hoch, der Inhalt nach HorizontalContentAlignment.</summary>
        private static Control ErstelleListenReiterRahmen(RadioButton reiter, INameScope namen)
        {
            var rand = new Border { Name = "Rand" };
            namen.Register("Rand", rand);
            rand.SetValue(Layoutable.HeightProperty, 36d, BindingPriority.Template);
            rand.SetValue(Decorator.PaddingProperty, new Thickness(10, 0, 10, 0), BindingPriority.Template);
            rand.SetValue(Border.CornerRadiusProperty, new CornerRadius(8), BindingPriority.Template);
            rand.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent), BindingPriority.Template);

            var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" };
            namen.Register("PART_ContentPresenter", inhalt);
            inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            inhalt.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            inhalt.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            inhalt.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            rand.Child = inhalt;
            return rand;
        }
    }
}
