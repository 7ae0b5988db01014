/*
 * Builds the card look for the phone billing view: a control theme that styles a Border as a
 * padded, rounded card with resource brushes, and a data template that shows each Auftragskarte
 * item through AuftragskarteAufbauen.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Styling;
using MibeNix.Auftraege;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyAbrechnungAnsicht : UserControl
{
    private ControlTheme KartenThemaErstellen()
    {
        var kartenbord = new ControlTheme
        {
            TargetType = typeof(Border),
        };
        kartenbord.Add(new Setter(Decorator.PaddingProperty, new Thickness(14, 12, 14, 12)));
        kartenbord.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10)));
        kartenbord.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12)));
        // Brushes are looked up once, when the theme is built, so the setters keep whatever
        // resources this control resolves at that moment.
        kartenbord.Add(new Setter(Border.BackgroundProperty, this.FindResource("PsBrushSidebar")));
        kartenbord.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        kartenbord.Add(new Setter(Border.BorderBrushProperty, this.FindResource("PsBrushBorder")));
        return kartenbord;
    }

    private static DataTemplate AuftragskartenVorlageErstellen()
    {
        // Each realisation builds a new control tree with its own NameScope, and the service
        // provider argument is ignored.
        return new DataTemplate
        {
            DataType = typeof(Auftragskarte),
            Content = new Func<IServiceProvider, object>(_ =>
                new TemplateResult<Control>(AuftragskarteAufbauen(), new NameScope())),
        };
    }
}
