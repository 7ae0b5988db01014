/*
 * Builds a partner card as a visual tree in code. The card is a two-column grid. Its left cell is
 * a seal that shows either a logo image or, when no logo address is set, a tag text. Its right
 * cell stacks the partner name above a line giving the member count, a dot and a date. Each
 * element is begun with BeginInit, attached to its parent, pushed onto the shared context's parent
 * stack, configured, then popped and ended with EndInit, so pushes and pops must stay paired in
 * nesting order. Build_30 returns a data template for GeteiltekarteViewModel whose content
 * Build_31 creates later.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Ein Partner als Karte (Siegel, Logo, Name).</summary>
public partial class PartnerschaftAnsicht : Avalonia.Controls.UserControl
{
    private partial class XamlClosure_50
    {
        /// <summary>
        /// Each call creates a new context from the given service provider and builds a separate
        /// tree, returning its root grid.
        /// </summary>
        public static object Build_29(IServiceProvider serviceProvider)
        {
            CompiledAvaloniaXaml.XamlIlContext.Context<PartnerschaftAnsicht> context = CreateContext(serviceProvider);
            // The root is stored on the context before any child exists, and the same object is
            // returned at the end.
            context.IntermediateRoot = new Grid();
            object root = context.IntermediateRoot;
            Grid rootGrid = (Grid)root;
            rootGrid.BeginInit();
            context.PushParent(rootGrid);
            ColumnDefinitions columns = new ColumnDefinitions();
            columns.Capacity = 2;
            // Column 0 sizes itself to the seal, and column 1 takes all remaining width for the
            // name and detail line.
            columns.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
            columns.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
            rootGrid.ColumnDefinitions = columns;

            Border siegel = new Border();
            siegel.BeginInit();
            rootGrid.Children.Add(siegel);
            context.PushParent(siegel);
            // The target property is set only for the length of one ProvideValue call, so the
            // "Siegel" lookup resolves for Theme; clearing it afterwards keeps it from applying to
            // the next lookup.
            context.ProvideTargetProperty = StyledElement.ThemeProperty;
            object siegelTheme = new StaticResourceExtension("Siegel").ProvideValue(context);
            context.ProvideTargetProperty = null;
            // The resolved resource is typed object, so it is applied through a dynamic setter
            // instead of a typed assignment.
            CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(siegel, siegelTheme);

            Grid siegelGrid = new Grid();
            siegelGrid.BeginInit();
            siegel.Child = siegelGrid;
            context.PushParent(siegelGrid);

            Image logo = new Image();
            logo.BeginInit();
            siegelGrid.Children.Add(logo);
            context.PushParent(logo);
            logo.Margin = new Thickness(5.0, 5.0, 5.0, 5.0);
            context.ProvideTargetProperty = StyledElement.ThemeProperty;
            object logoTheme = new StaticResourceExtension("Logobild").ProvideValue(context);
            context.ProvideTargetProperty = null;
            CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(logo, logoTheme);
            // Sets the Bildquelle width of the image to 84. The image source itself comes through
            // Bildquelle.Adresse, bound below.
            Bildquelle.SetBreite(logo, 84);
            // The logo URL is passed through Partnerschaftswandler.Logoadresse before it reaches
            // Bildquelle.Adresse.
            CompiledBindingExtension logoAdresse = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfragekarteLogoUrl(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            logoAdresse.Converter = Partnerschaftswandler.Logoadresse;
            context.ProvideTargetProperty = Bildquelle.AdresseProperty;
            CompiledBinding logoAdresseBinding = logoAdresse.ProvideValue(context);
            context.ProvideTargetProperty = null;
            logo.Bind(Bildquelle.AdresseProperty, logoAdresseBinding);
            CompiledBindingExtension logoSichtbar = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfragekarteLogoUrl(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            // The image is visible only while LogoUrl is neither null nor empty.
            logoSichtbar.Converter = StringConverters.IsNotNullOrEmpty;
            context.ProvideTargetProperty = Visual.IsVisibleProperty;
            CompiledBinding logoSichtbarBinding = logoSichtbar.ProvideValue(context);
            context.ProvideTargetProperty = null;
            logo.Bind(Visual.IsVisibleProperty, logoSichtbarBinding);
            context.PopParent();
            logo.EndInit();

            TextBlock siegeltext = new TextBlock();
            siegeltext.BeginInit();
            siegelGrid.Children.Add(siegeltext);
            context.PushParent(siegeltext);
            context.ProvideTargetProperty = StyledElement.ThemeProperty;
            object siegeltextTheme = new StaticResourceExtension("Siegeltext").ProvideValue(context);
            context.ProvideTargetProperty = null;
            CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(siegeltext, siegeltextTheme);
            // The seal text shows the Tag value as a fallback label for partners without a logo.
            CompiledBindingExtension siegeltextInhalt = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfragekarteTag(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            context.ProvideTargetProperty = TextBlock.TextProperty;
            CompiledBinding siegeltextInhaltBinding = siegeltextInhalt.ProvideValue(context);
            context.ProvideTargetProperty = null;
            siegeltext.Bind(TextBlock.TextProperty, siegeltextInhaltBinding);
            CompiledBindingExtension siegeltextSichtbar = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfragekarteLogoUrl(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            // IsNullOrEmpty is the exact opposite of the image's condition, so for any LogoUrl
            // exactly one of logo and tag text is visible.
            siegeltextSichtbar.Converter = StringConverters.IsNullOrEmpty;
            context.ProvideTargetProperty = Visual.IsVisibleProperty;
            CompiledBinding siegeltextSichtbarBinding = siegeltextSichtbar.ProvideValue(context);
            context.ProvideTargetProperty = null;
            siegeltext.Bind(Visual.IsVisibleProperty, siegeltextSichtbarBinding);
            context.PopParent();
            siegeltext.EndInit();
            // The pops mirror the earlier pushes innermost first: seal text, then the inner grid,
            // then the seal border.
            context.PopParent();
            siegelGrid.EndInit();
            context.PopParent();
            siegel.EndInit();

            StackPanel angaben = new StackPanel();
            angaben.BeginInit();
            rootGrid.Children.Add(angaben);
            context.PushParent(angaben);
            // The details panel goes into the star column, with a 12-unit left gap to the seal,
            // and is vertically centred against it.
            Grid.SetColumn(angaben, 1);
            angaben.Margin = new Thickness(12.0, 0.0, 0.0, 0.0);
            angaben.VerticalAlignment = VerticalAlignment.Center;

            TextBlock name = new TextBlock();
            name.BeginInit();
            angaben.Children.Add(name);
            context.PushParent(name);
            context.ProvideTargetProperty = StyledElement.ThemeProperty;
            // The name line uses the "Briefname" resource as its theme and binds its text to Name.
            object nameTheme = new StaticResourceExtension("Briefname").ProvideValue(context);
            context.ProvideTargetProperty = null;
            CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(name, nameTheme);
            CompiledBindingExtension nameInhalt = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfragekarteName(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            context.ProvideTargetProperty = TextBlock.TextProperty;
            CompiledBinding nameInhaltBinding = nameInhalt.ProvideValue(context);
            context.ProvideTargetProperty = null;
            name.Bind(TextBlock.TextProperty, nameInhaltBinding);
            context.PopParent();
            name.EndInit();

            TextBlock messzeile = new TextBlock();
            messzeile.BeginInit();
            angaben.Children.Add(messzeile);
            context.PushParent(messzeile);
            context.ProvideTargetProperty = StyledElement.ThemeProperty;
            object messzeileTheme = new StaticResourceExtension("PsMessname").ProvideValue(context);
            context.ProvideTargetProperty = null;
            CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(messzeile, messzeileTheme);
            // A top margin of 2 separates the detail line from the name above it.
            messzeile.Margin = new Thickness(0.0, 2.0, 0.0, 0.0);

            // The detail line is built from inlines. Each Run is configured and ended before it
            // joins the collection, while the block elements above are attached first and
            // configured afterwards.
            InlineCollection mitgliederInlines = messzeile.Inlines;
            Run mitglieder = new Run();
            mitglieder.BeginInit();
            context.PushParent(mitglieder);
            CompiledBindingExtension mitgliederInhalt = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfragekarteMitglieder(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            context.PushParent(mitgliederInhalt);
            // OneWay mode makes the run follow Mitglieder without writing anything back.
            mitgliederInhalt.Mode = BindingMode.OneWay;
            // The format text passes through TextExtension with StringFormat as target. With
            // Mitglieder = 12 the run reads "12 Mitglieder".
            context.ProvideTargetProperty = CompiledAvaloniaXaml.XamlIlHelpers.BindungStringFormat();
            object mitgliederFormat = new TextExtension("{0} Mitglieder").ProvideValue(context);
            context.ProvideTargetProperty = null;
            // The value is cast to string because StringFormat only accepts text.
            mitgliederInhalt.StringFormat = (string)mitgliederFormat;
            context.PopParent();
            context.ProvideTargetProperty = Run.TextProperty;
            CompiledBinding mitgliederBinding = mitgliederInhalt.ProvideValue(context);
            context.ProvideTargetProperty = null;
            mitglieder.Bind(Run.TextProperty, mitgliederBinding);
            context.PopParent();
            mitglieder.EndInit();
            mitgliederInlines.Add(mitglieder);

            // Plain spaces on both sides of the dot give, for 12 members, "12 Mitglieder · "
            // followed by the date.
            messzeile.Inlines.Add(" ");
            InlineCollection trennerInlines = messzeile.Inlines;
            Run trenner = new Run();
            trenner.BeginInit();
            // The separator is fixed text and has no binding, so it needs no context push.
            trenner.Text = "·";
            trenner.EndInit();
            trennerInlines.Add(trenner);
            messzeile.Inlines.Add(" ");

            InlineCollection datumInlines = messzeile.Inlines;
            Run datum = new Run();
            datum.BeginInit();
            context.PushParent(datum);
            // The path has two steps, Anfrage and then Gestellt on it. Each step uses a
            // property-change accessor, so the run updates when either the request object or its
            // Gestellt value changes.
            CompiledBindingExtension datumInhalt = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfragekarteAnfrage(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Property(CompiledAvaloniaXaml.XamlIlHelpers.PartneranfrageGestellt(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            datumInhalt.Mode = BindingMode.OneWay;
            // Shows two-digit day and month and a four-digit year, separated by dots.
            datumInhalt.StringFormat = "{0:dd.MM.yyyy}";
            context.ProvideTargetProperty = Run.TextProperty;
            CompiledBinding datumBinding = datumInhalt.ProvideValue(context);
            context.ProvideTargetProperty = null;
            datum.Bind(Run.TextProperty, datumBinding);
            context.PopParent();
            datum.EndInit();
            datumInlines.Add(datum);

            // These three pops close, in order, the detail line, the details panel and the root
            // grid, leaving the context's parent stack as it was before this build.
            context.PopParent();
            messzeile.EndInit();
            context.PopParent();
            angaben.EndInit();
            context.PopParent();
            rootGrid.EndInit();
            return root;
        }

        /// <summary>
        /// Returns a DataTemplate that applies to GeteiltekarteViewModel items. The template
        /// content is not built here: a pointer to Build_31 goes to the deferred factory together
        /// with this context, and that method builds the content each time the factory runs.
        /// </summary>
        public static unsafe object Build_30(IServiceProvider serviceProvider)
        {
            CompiledAvaloniaXaml.XamlIlContext.Context<PartnerschaftAnsicht> context = CreateContext(serviceProvider);
            DataTemplate template = new DataTemplate();
            // The template stays on the parent stack while its DataType and Content are set, then
            // is popped before it is returned.
            context.PushParent(template);
            template.DataType = typeof(global::MibeNix.Spedition.GeteiltekarteViewModel);
            template.Content = Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)(&Build_31), context);
            context.PopParent();
            return template;
        }
    }
}
