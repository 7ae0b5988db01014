using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht
{
    /// <summary>Ein Recht als Haken: die Zeile, die ErstellePersonalEintrag baut.</summary>
    private Control BaueRechtHaken() => ErstellePersonalEintrag();

    /// <summary>Knopfvorlage: ein Rand namens "Rand" um den Inhalt, den die Knopfstile ansprechen.</summary>
    private static FuncControlTemplate<Button> ErstelleKnopfVorlage() => new((knopf, namen) =>
    {
        var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" };
        namen.Register("PART_ContentPresenter", inhalt);
        inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        inhalt.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        inhalt.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center;

        var rand = new Border { Name = "Rand", CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), Child = inhalt };
        namen.Register("Rand", rand);
        rand.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        rand.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        return rand;
    });
}
