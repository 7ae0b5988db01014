/*
 * Builds one branch tile as a button, plus an empty stack panel, in code. Each build gets its own
 * context from CreateContext, which picks up the root view from the parent services. Build_2 then
 * nests the button, a stack panel, an icon panel with two overlapping icon paths, and two text
 * blocks. Each element is pushed onto the context's parent stack before its values are set and
 * popped afterwards. Ressource and Bindung set the context's target property only for the length
 * of one ProvideValue call, and Pfad turns a property name and getter into a compiled binding
 * path.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using MibeNix.Niederlassungen;
namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen
{
    public partial class NiederlassungenAnsicht
        : global::Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_37
        {
            /// <summary>
            /// The context carries the namespace info provider and the resource URI of the view.
            /// The root object is filled in only when the parent services are non-null and return
            /// an IRootObjectProvider; otherwise it stays unset.
            /// </summary>
            public static CompiledAvaloniaXaml.XamlIlContext.Context<NiederlassungenAnsicht> CreateContext(global::System.IServiceProvider createParentServices)
            {
                var kontext =
                    new CompiledAvaloniaXaml.XamlIlContext.Context<NiederlassungenAnsicht>
                    (createParentServices, new object[] { CompiledAvaloniaXaml.NamespaceInfoProvider.Singleton }, "avares://MibeNix.Oberflaeche/Bereiche/Niederlassungen/NiederlassungenAnsicht.axaml");
                if (createParentServices != null)
                {
                    var rootProvider = createParentServices.GetService(typeof(IRootObjectProvider));
                    if (rootProvider != null)
                    {
                        // The cast expects the root to be a NiederlassungenAnsicht; a root of any
                        // other type throws InvalidCastException here.
                        kontext.RootObject = (NiederlassungenAnsicht)((IRootObjectProvider)rootProvider).RootObject;
                    }
                }
                return kontext;
            }

            public static object Build_2(global::System.IServiceProvider createParentServices)
            {
                var kontext = CreateContext(createParentServices);
                var knopf = new Button();
                // The button is recorded in the context as the root of the subtree being built,
                // before any of its values are set.
                kontext.IntermediateRoot = knopf;
                knopf.BeginInit();
                // Every PushParent below has a matching PopParent in reverse order, each placed
                // just before that element's EndInit, so the parent stack ends as it began.
                kontext.PushParent(knopf);
                knopf.SetValue(StyledElement.ThemeProperty, Ressource(kontext, "NlFreiknopf", StyledElement.ThemeProperty));
                // The class "klickbar" and IsEnabled read the same IstNlGewaehlt value, so the
                // clickable styling and the enabled state switch together.
                knopf.BindClass("klickbar",
                    Bindung(kontext, Pfad(new CompiledBindingPathBuilder(), "IstNlGewaehlt", (NiederlassungenAnsicht x) => x.IstNlGewaehlt), "class:klickbar"),
                    null);
                knopf.Bind(InputElement.IsEnabledProperty,
                    Bindung(kontext, Pfad(new CompiledBindingPathBuilder(), "IstNlGewaehlt", (NiederlassungenAnsicht x) => x.IstNlGewaehlt), InputElement.IsEnabledProperty));
                // This path walks to the nearest NiederlassungenAnsicht ancestor (level 0), reads
                // its DataContext and casts it to NiederlassungenViewModel. That way the command
                // comes from the view model, while the other bindings read properties typed on the
                // view.
                var befehlPfad = new CompiledBindingPathBuilder()
                    .Ancestor(typeof(NiederlassungenAnsicht), 0)
                    .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<NiederlassungenViewModel>();
                knopf.Bind(Button.CommandProperty,
                    Bindung(kontext, Pfad(befehlPfad, "LadeNeuCommand", (NiederlassungenViewModel x) => x.LadeNeuCommand), Button.CommandProperty));
                // A compiled binding without a path passes the binding source itself as the
                // command parameter.
                knopf.Bind(Button.CommandParameterProperty,
                    Bindung(kontext, new CompiledBindingExtension(), Button.CommandParameterProperty));

                var stapel = new StackPanel();
                stapel.BeginInit();
                knopf.Content = stapel;
                kontext.PushParent(stapel);
                stapel.HorizontalAlignment = HorizontalAlignment.Center;
                stapel.VerticalAlignment = VerticalAlignment.Center;
                // Uniform 16-unit padding around the icon and texts, inside the button.
                stapel.Margin = new Thickness(16d, 16d, 16d, 16d);

                // A Panel lays its children on top of each other, so both 22x22 icons share one
                // spot.
                var zeichenFlaeche = new Panel();
                zeichenFlaeche.BeginInit();
                stapel.Children.Add(zeichenFlaeche);
                kontext.PushParent(zeichenFlaeche);
                zeichenFlaeche.HorizontalAlignment = HorizontalAlignment.Center;

                var zeichenPlus = new Path();
                zeichenPlus.BeginInit();
                zeichenFlaeche.Children.Add(zeichenPlus);
                kontext.PushParent(zeichenPlus);
                zeichenPlus.Classes.Add("zeichen");
                zeichenPlus.SetValue(StyledElement.ThemeProperty, Ressource(kontext, "NlStrich", StyledElement.ThemeProperty));
                zeichenPlus.Width = 22d;
                zeichenPlus.Height = 22d;
                zeichenPlus.SetValue(Path.DataProperty, Ressource(kontext, "NlBildPlus", Path.DataProperty));
                // Not() negates the value. With VorherigerMonat true the plus is hidden and the
                // wrench shows; with false it is the reverse, so one of the two icons is visible
                // at a time.
                zeichenPlus.Bind(Visual.IsVisibleProperty,
                    Bindung(kontext, Pfad(new CompiledBindingPathBuilder().Not()
                        .Ancestor(typeof(NiederlassungenAnsicht), 0)
                        .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                        .TypeCast<NiederlassungenViewModel>(), "VorherigerMonat", (NiederlassungenViewModel x) => x.VorherigerMonat), Visual.IsVisibleProperty));
                kontext.PopParent();
                zeichenPlus.EndInit();

                var zeichenWerkzeug = new Path();
                zeichenWerkzeug.BeginInit();
                zeichenFlaeche.Children.Add(zeichenWerkzeug);
                kontext.PushParent(zeichenWerkzeug);
                zeichenWerkzeug.Classes.Add("zeichen");
                zeichenWerkzeug.SetValue(StyledElement.ThemeProperty, Ressource(kontext, "NlStrich", StyledElement.ThemeProperty));
                zeichenWerkzeug.Width = 22d;
                zeichenWerkzeug.Height = 22d;
                zeichenWerkzeug.SetValue(Path.DataProperty, Ressource(kontext, "NlBildWerkzeug", Path.DataProperty));
                zeichenWerkzeug.Bind(Visual.IsVisibleProperty,
                    Bindung(kontext, Pfad(new CompiledBindingPathBuilder()
                        .Ancestor(typeof(NiederlassungenAnsicht), 0)
                        .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                        .TypeCast<NiederlassungenViewModel>(), "VorherigerMonat", (NiederlassungenViewModel x) => x.VorherigerMonat), Visual.IsVisibleProperty));
                kontext.PopParent();
                zeichenWerkzeug.EndInit();

                // Closes the icon panel only after both paths have been added and finished.
                kontext.PopParent();
                zeichenFlaeche.EndInit();

                // The name sits 8 units below the icons, in the muted text brush.
                var nameText = new TextBlock();
                nameText.BeginInit();
                stapel.Children.Add(nameText);
                kontext.PushParent(nameText);
                nameText.Bind(TextBlock.TextProperty,
                    Bindung(kontext, Pfad(new CompiledBindingPathBuilder(), "NlName", (NiederlassungenAnsicht x) => x.NlName), TextBlock.TextProperty));
                nameText.Margin = new Thickness(0d, 8d, 0d, 0d);
                nameText.HorizontalAlignment = HorizontalAlignment.Center;
                nameText.SetValue(TextBlock.FontFamilyProperty, Ressource(kontext, "PsFont", TextBlock.FontFamilyProperty));
                nameText.FontSize = 13d;
                nameText.FontWeight = FontWeight.SemiBold;
                nameText.SetValue(TextBlock.ForegroundProperty, Ressource(kontext, "PsBrushTextMuted", TextBlock.ForegroundProperty));
                kontext.PopParent();
                nameText.EndInit();

                // The second line is smaller (11.5), wraps and is centred line by line, so long
                // text grows the tile's height rather than its width.
                var kiText = new TextBlock();
                kiText.BeginInit();
                stapel.Children.Add(kiText);
                kontext.PushParent(kiText);
                kiText.Bind(TextBlock.TextProperty,
                    Bindung(kontext, Pfad(new CompiledBindingPathBuilder(), "NlKi", (NiederlassungenAnsicht x) => x.NlKi), TextBlock.TextProperty));
                kiText.Margin = new Thickness(0d, 3d, 0d, 0d);
                kiText.HorizontalAlignment = HorizontalAlignment.Center;
                kiText.TextAlignment = TextAlignment.Center;
                kiText.TextWrapping = TextWrapping.Wrap;
                kiText.SetValue(TextBlock.FontFamilyProperty, Ressource(kontext, "PsFont", TextBlock.FontFamilyProperty));
                kiText.FontSize = 11.5d;
                kiText.SetValue(TextBlock.ForegroundProperty, Ressource(kontext, "PsBrushTextQuiet", TextBlock.ForegroundProperty));
                kontext.PopParent();
                kiText.EndInit();

                // Finishes the stack panel and then the button, the reverse of their start order.
                kontext.PopParent();
                stapel.EndInit();
                kontext.PopParent();
                knopf.EndInit();
                return knopf;
            }

            /// <summary>
            /// Returns an empty StackPanel with no values set; it still gets its own context.
            /// </summary>
            public static object Build_3(global::System.IServiceProvider createParentServices)
            {
                var kontext = CreateContext(createParentServices);
                var stapel = new StackPanel();
                kontext.IntermediateRoot = stapel;
                stapel.BeginInit();
                stapel.EndInit();
                return stapel;
            }

            /// <summary>
            /// A new StaticResourceExtension is created per key. The target property is set only
            /// during ProvideValue, so the lookup knows which property it serves. It is reset to
            /// null afterwards so the next call does not see a stale target.
            /// </summary>
            private static object? Ressource(CompiledAvaloniaXaml.XamlIlContext.Context<NiederlassungenAnsicht> kontext, string schluessel, AvaloniaProperty ziel)
            {
                var erweiterung = new StaticResourceExtension(schluessel);
                kontext.ProvideTargetProperty = ziel;
                var wert = erweiterung.ProvideValue(kontext);
                kontext.ProvideTargetProperty = null;
                return wert;
            }

            /// <summary>
            /// The target is typed as object because class bindings pass a string such as
            /// "class:klickbar" instead of an AvaloniaProperty. It is cleared again after
            /// ProvideValue, the same way as in Ressource.
            /// </summary>
            private static BindingBase Bindung(CompiledAvaloniaXaml.XamlIlContext.Context<NiederlassungenAnsicht> kontext, CompiledBindingExtension erweiterung, object ziel)
            {
                kontext.ProvideTargetProperty = ziel;
                BindingBase bindung = erweiterung.ProvideValue(kontext);
                kontext.ProvideTargetProperty = null;
                return bindung;
            }

            /// <summary>
            /// Pfad appends one property step to the given builder and builds it, so each call
            /// needs a fresh builder or one meant only for it.
            /// </summary>
            private static CompiledBindingExtension Pfad<TQuelle, TWert>(CompiledBindingPathBuilder pfad, string name, Func<TQuelle, TWert> lesen)
            {
                // The getter calls lesen only when the source is a TQuelle and yields null for any
                // other object. The setter is null, so the property is read-only. The INPC
                // accessor lets PropertyChanged events on the source refresh the target.
                return new CompiledBindingExtension(pfad
                    .Property(new ClrPropertyInfo(name, x => x is TQuelle quelle ? lesen(quelle) : default(object), null, typeof(TWert)),
                        PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
            }
        }
    }
}
