using System;

using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;

using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Views;

/// <summary>
/// Das eigene Fenster des Adventskalenders.
/// </summary>
public partial class Adventskalenderfenster : Window
{
    /// <summary>
    /// Rahmen einer Tür: zeigt Inhalt, Inhaltsvorlage und Hintergrund des
    /// umgebenden Steuerelements.
    /// </summary>
    private static readonly FuncControlTemplate TuerRahmenVorlage = new((_, _) => new ContentPresenter
    {
        [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
        [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
        [!ContentPresenter.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
    });

    /// <summary>Die feste Fläche, auf der die Türen liegen.</summary>
    private static readonly FuncTemplate<Panel?> KalenderFlaeche = new(() => new Canvas
    {
        Width = 900,
        Height = 640,
    });

    /// <summary>Ein Animationsschritt, der die Tür waagerecht verschiebt.</summary>
    private static KeyFrame VerschiebungsSchritt(double cue, double verschiebung)
    {
        // Cue is a fraction of the animation's duration, so it is expected to lie between 0 and 1;
        // for example 0.5 places this step halfway through.
        var schritt = new KeyFrame { Cue = new Cue(cue) };
        // Only X of a TranslateTransform is set, so the target must carry a TranslateTransform in
        // its RenderTransform for the shift to show.
        schritt.Setters.Add(new Setter(TranslateTransform.XProperty, verschiebung));
        // Each call builds a new KeyFrame, so steps are never shared between animations.
        return schritt;
    }

    /// <summary>Prüft, ob ein Knopf zur angegebenen Tür gehört.</summary>
    private static Func<Button, bool> GehoertZurTuer(Adventstuer tuer) =>
        kandidat => ReferenceEquals(kandidat.DataContext, tuer);
}
