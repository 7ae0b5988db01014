/*
 * Builds a button theme in code: KnopfThema sets the base look, uses KnopfVorlage as the template,
 * and adds nested styles for hover, the checked state and the "an" class. Brushes and the font
 * come from resources through StatischeRessource, which checks the control's own lookup first and
 * then the application's. MarktkartenVorlage wraps MarktkarteAufbauen as the data template for
 * Marktkarte items.
 */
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
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

  public partial class DispoAnsicht : UserControl
  {
    /// <summary>
    /// If the control's own lookup fails, for example before it is attached to a tree, the
    /// application's resources are tried; with no current application the result is null.
    /// </summary>
    private object? StatischeRessource(string schluessel) =>
      this.TryFindResource(schluessel, out var wert) ? wert : Application.Current?.FindResource(schluessel);

    /// <summary>
    /// Resources are looked up once, when this runs, and the values are stored in the setters, so a
    /// resource replaced later does not change buttons that already use this theme.
    /// </summary>
    private ControlTheme KnopfThema()
    {
      var thema = new ControlTheme(typeof(Button));
      thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 6, 6)));
      thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 5, 12, 5)));
      thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
      thema.Setters.Add(new Setter(InputElement.FocusableProperty, false));
      thema.Setters.Add(new Setter(TemplatedControl.FontFamilyProperty, StatischeRessource("PsFont")));
      thema.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12.5));
      thema.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, StatischeRessource("PsBrushTextQuiet")));
      // Alpha is zero, so the button is fully transparent but still has a brush, and the whole
      // button area can take pointer input.
      thema.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
      thema.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, StatischeRessource("PsBrushBorder")));
      thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Button>(KnopfVorlage)));

      // This selector finds the template Border by the name "Feld". KnopfVorlage must register
      // that name, or the hover border stops working.
      var schwebend = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Feld"));
      schwebend.Setters.Add(new Setter(Border.BorderBrushProperty, StatischeRessource("PsBrushAccentBright")));
      thema.Children.Add(schwebend);

      // Applies only to buttons that set the :checked pseudo-class, such as ToggleButton, which
      // derives from Button.
      var gewaehlt = new Style(x => x.Nesting().Class(":checked"));
      gewaehlt.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, StatischeRessource("PsBrushReiterAktiv")));
      gewaehlt.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, StatischeRessource("PsBrushAccent")));
      gewaehlt.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, StatischeRessource("PsBrushTextPrimary")));
      gewaehlt.Setters.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
      thema.Children.Add(gewaehlt);

      // Gives a plain button the same look as the checked state through its Classes list, so its
      // setters must match those of gewaehlt.
      var an = new Style(x => x.Nesting().Class("an"));
      an.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, StatischeRessource("PsBrushReiterAktiv")));
      an.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, StatischeRessource("PsBrushAccent")));
      an.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, StatischeRessource("PsBrushTextPrimary")));
      an.Setters.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
      thema.Children.Add(an);

      return thema;
    }

    /// <summary>
    /// The Border takes Padding, Background and BorderBrush from the button through template
    /// bindings. Corner radius and border thickness are fixed values.
    /// </summary>
    private static Control KnopfVorlage(Button knopf, INameScope namensraum)
    {
      var feld = new Border { Name = "Feld" };
      namensraum.Register("Feld", feld);
      feld.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
      feld.SetValue(Border.CornerRadiusProperty, new CornerRadius(4), BindingPriority.Template);
      feld.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
      feld.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
      feld.SetValue(Border.BorderThicknessProperty, new Thickness(1), BindingPriority.Template);

      var inhalt = new ContentPresenter();
      feld.Child = inhalt;
      inhalt.Name = "PART_ContentPresenter";
      // ContentPresenter is registered under the part name that ContentControl templates use for
      // their content host.
      namensraum.Register("PART_ContentPresenter", inhalt);
      inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
      inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
      inhalt.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
      inhalt.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
      return feld;
    }

    /// <summary>
    /// Both arguments are ignored. Each item gets a new card, which reads its item through the data
    /// context that the hosting presenter sets.
    /// </summary>
    private IDataTemplate MarktkartenVorlage() =>
      new FuncDataTemplate<Marktkarte>((_, _) => MarktkarteAufbauen());
  }
