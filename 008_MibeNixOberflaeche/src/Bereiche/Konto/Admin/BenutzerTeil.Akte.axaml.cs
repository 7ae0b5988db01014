#pragma warning disable CS0612, CS0618

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.ViewModels;
using CompiledAvaloniaXaml;
using System;
using Avalonia.Media;
using Avalonia.Controls.Shapes;
using Avalonia.Collections;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using System.Runtime.CompilerServices;
using Avalonia.Media.Immutable;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class BenutzerTeil : Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_17
        {
            /// <summary>
            /// Returns a Border that holds a StackPanel with a muted caption above a selectable
            /// value. Both texts are bound to properties of the element's data context. The border
            /// draws only a top line, so rows stacked one after another are divided by that line.
            /// </summary>
            public static object BaueAngabe(global::System.IServiceProvider serviceProvider)
            {
                // The context carries the service provider, the parent stack and the current
                // target property. Every StaticResourceExtension and CompiledBindingExtension
                // below is resolved against this context.
                CompiledAvaloniaXaml.XamlIlContext.Context<BenutzerTeil> __context = CreateContext(serviceProvider);
                // The root is stored as the intermediate root before any child is made, so
                // resource and binding resolution can reach it while the rest of the tree is still
                // under construction.
                __context.IntermediateRoot = new Avalonia.Controls.Border();
                // The same object is returned at the end. It is kept as object here, and the typed
                // reference is taken from it just below.
                object __retval = __context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)__retval).BeginInit();
                // BeginInit has already been called on the root, so its initialization stays open
                // until the matching EndInit at the very end, after every child has been set up.
                Avalonia.Controls.Border rahmen = (Avalonia.Controls.Border)__retval;
                // The border stays on the parent stack until the last PopParent before EndInit.
                // Resource lookups made for its children can therefore search through it as well.
                __context.PushParent(rahmen);
                // The Thickness values are given as left, top, right, bottom. Here that means 7
                // units of padding above and below the content and none at the sides.
                rahmen.Padding = new global::Avalonia.Thickness(0, 7, 0, 7);
                rahmen.BorderThickness = new global::Avalonia.Thickness(0, 1, 0, 0);
                // The brush comes from the resource keyed "PsBrushBorder" through a static lookup,
                // which resolves it once at build time rather than tracking later changes to the
                // resource.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension rahmenFarbe = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsBrushBorder");
                // The target property is set just before ProvideValue, so the extension knows
                // which property the value is for. It is reset to null right after, so the next
                // extension does not see a stale target.
                __context.ProvideTargetProperty = Avalonia.Controls.Border.BorderBrushProperty;
                object rahmenFarbeWert = rahmenFarbe.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // The resolved resource is passed as an untyped object to SetzeRahmenpinsel
                // together with the border, instead of being assigned directly.
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeRahmenpinsel(rahmen, rahmenFarbeWert);

                // The StackPanel gets its BeginInit before it is attached as the border's Child.
                // Its EndInit comes only after both text elements have been added to it.
                Avalonia.Controls.StackPanel stapel = new Avalonia.Controls.StackPanel();
                ((global::System.ComponentModel.ISupportInitialize)stapel).BeginInit();
                // The panel is attached to the border before it is pushed and before its children
                // are built, so the lookups made for those children can reach both the panel and
                // the border.
                rahmen.Child = stapel;
                __context.PushParent(stapel);

                // The caption is added to the panel first and the value second, so the vertical
                // StackPanel shows the caption on top.
                Avalonia.Controls.TextBlock beschriftung = new Avalonia.Controls.TextBlock();
                ((global::System.ComponentModel.ISupportInitialize)beschriftung).BeginInit();
                stapel.Children.Add(beschriftung);
                __context.PushParent(beschriftung);
                // The "PsFont" resource is resolved against the FontFamily target property and
                // passed to SetzeSchrift. The same pattern is used for every font in this class.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension schrift = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsFont");
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.FontFamilyProperty;
                object schriftWert = schrift.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeSchrift(beschriftung, schriftWert);
                // At 11.5 the caption is smaller than the value below it, which is set to 13.
                beschriftung.FontSize = 11.5;
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension beschriftungFarbe = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsBrushTextMuted");
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.ForegroundProperty;
                object beschriftungFarbeWert = beschriftungFarbe.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeVordergrund(beschriftung, beschriftungFarbeWert);
                // The path has a single step: the property info returned by AbschnittsTitel, read
                // from the caption's data context with an INPC accessor. Because of that accessor,
                // PropertyChanged notifications for that property update the text.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension beschriftungBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.AbschnittsTitel(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Data.CompiledBinding beschriftungText = beschriftungBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // The binding is attached after the font and foreground are set but before the
                // caption is popped and its EndInit is called.
                beschriftung.Bind(global::Avalonia.Controls.TextBlock.TextProperty, beschriftungText);
                // Popping the caption first and then ending its initialization keeps the parent
                // stack in the same nesting as the tree being built.
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)beschriftung).EndInit();

                // A SelectableTextBlock is used instead of a TextBlock, so the value can be
                // selected by the user, while the caption above it is plain text.
                Avalonia.Controls.SelectableTextBlock wert = new Avalonia.Controls.SelectableTextBlock();
                ((global::System.ComponentModel.ISupportInitialize)wert).BeginInit();
                stapel.Children.Add(wert);
                __context.PushParent(wert);
                // The control theme comes from the resource "PsKopierbar". It is resolved against
                // StyledElement.ThemeProperty and handed to SetzeThema.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension kopierbar = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsKopierbar");
                __context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                object kopierbarWert = kopierbar.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(wert, kopierbarWert);
                wert.FontSize = 13;
                wert.Margin = new global::Avalonia.Thickness(0, 2, 0, 0);
                // This binds the same way as the caption, but through the property info returned
                // by ProfilZeilenText, and it targets TextBlock.TextProperty on the selectable
                // block.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension wertBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.ProfilZeilenText(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Data.CompiledBinding wertText = wertBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                wert.Bind(global::Avalonia.Controls.TextBlock.TextProperty, wertText);
                // The value element is popped and ended before its panel, and the panel before the
                // border. This reverse order matches the order of the pushes.
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)wert).EndInit();

                // By this point the panel holds exactly two children, the caption and the value.
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)stapel).EndInit();
                // This last pop removes the border, so the parent stack is back to the state it
                // had right after CreateContext.
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__retval).EndInit();
                // The caller receives the fully initialized Border as an untyped object.
                return __retval;
            }

            /// <summary>
            /// Returns a single SelectableTextBlock themed by "PsKopierbar". Its text is bound to
            /// the property info from Text() on the data context, with 4 units of space below it.
            /// </summary>
            public static object BaueTextzeile(global::System.IServiceProvider serviceProvider)
            {
                CompiledAvaloniaXaml.XamlIlContext.Context<BenutzerTeil> __context = CreateContext(serviceProvider);
                // In this method the root element is also the only element, so there is just one
                // push and one pop.
                __context.IntermediateRoot = new Avalonia.Controls.SelectableTextBlock();
                object __retval = __context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)__retval).BeginInit();
                Avalonia.Controls.SelectableTextBlock text = (Avalonia.Controls.SelectableTextBlock)__retval;
                __context.PushParent(text);
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension kopierbar = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsKopierbar");
                __context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                object kopierbarWert = kopierbar.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // The theme is applied before the margin and the binding, and all three are in
                // place before EndInit runs.
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(text, kopierbarWert);
                // With a bottom margin of 4 and no other margins, consecutive lines stand apart by
                // 4 units each.
                text.Margin = new global::Avalonia.Thickness(0, 0, 0, 4);
                // The path is one INPC step through the property info returned by Text(), so
                // PropertyChanged on that property refreshes the line.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension textBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.Text(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Data.CompiledBinding textWert = textBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                text.Bind(global::Avalonia.Controls.TextBlock.TextProperty, textWert);
                // The pop and EndInit both come after the binding, so the block is complete by the
                // time its initialization closes.
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__retval).EndInit();
                // The caller receives the block as an untyped object.
                return __retval;
            }

            /// <summary>
            /// Returns a Border with a StackPanel that shows a step title, a description, and a
            /// button. The button's classes, content and visibility come from the step's data,
            /// while its command comes from the surrounding panel's view model.
            /// </summary>
            public static object BaueSchritt(global::System.IServiceProvider serviceProvider)
            {
                CompiledAvaloniaXaml.XamlIlContext.Context<BenutzerTeil> __context = CreateContext(serviceProvider);
                __context.IntermediateRoot = new Avalonia.Controls.Border();
                object __retval = __context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)__retval).BeginInit();
                Avalonia.Controls.Border rahmen = (Avalonia.Controls.Border)__retval;
                __context.PushParent(rahmen);
                // Padding of 10 above and below gives each step more vertical room than the 7 used
                // in BaueAngabe.
                rahmen.Padding = new global::Avalonia.Thickness(0, 10, 0, 10);
                rahmen.BorderThickness = new global::Avalonia.Thickness(0, 0, 0, 1);
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension rahmenFarbe = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsBrushBorder");
                __context.ProvideTargetProperty = Avalonia.Controls.Border.BorderBrushProperty;
                object rahmenFarbeWert = rahmenFarbe.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeRahmenpinsel(rahmen, rahmenFarbeWert);

                // As in BaueAngabe, the panel is attached to the border before its children are
                // built. It holds the title, then the description, then the button, from top to
                // bottom.
                Avalonia.Controls.StackPanel stapel = new Avalonia.Controls.StackPanel();
                ((global::System.ComponentModel.ISupportInitialize)stapel).BeginInit();
                rahmen.Child = stapel;
                __context.PushParent(stapel);

                // The title uses size 13, SemiBold weight and the "PsBrushTextPrimary" brush, and
                // it wraps, so a long title breaks onto more lines instead of being cut off.
                Avalonia.Controls.TextBlock titel = new Avalonia.Controls.TextBlock();
                ((global::System.ComponentModel.ISupportInitialize)titel).BeginInit();
                stapel.Children.Add(titel);
                __context.PushParent(titel);
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension titelSchrift = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsFont");
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.FontFamilyProperty;
                object titelSchriftWert = titelSchrift.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeSchrift(titel, titelSchriftWert);
                // Size 13 together with SemiBold weight sets the title apart from the 12.5
                // description below it.
                titel.FontSize = 13;
                titel.FontWeight = global::Avalonia.Media.FontWeight.SemiBold;
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension titelFarbe = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsBrushTextPrimary");
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.ForegroundProperty;
                object titelFarbeWert = titelFarbe.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeVordergrund(titel, titelFarbeWert);
                titel.TextWrapping = global::Avalonia.Media.TextWrapping.Wrap;
                // The text is bound through the property info from AktenschrittTitel on the step's
                // data context, using INPC change tracking.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension titelBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.AktenschrittTitel(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Data.CompiledBinding titelText = titelBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                titel.Bind(global::Avalonia.Controls.TextBlock.TextProperty, titelText);
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)titel).EndInit();

                // The description uses the "PsBrushTextQuiet" brush and wrapping, and its text is
                // bound through the property info from AktenschrittSatz.
                Avalonia.Controls.TextBlock beschreibung = new Avalonia.Controls.TextBlock();
                ((global::System.ComponentModel.ISupportInitialize)beschreibung).BeginInit();
                stapel.Children.Add(beschreibung);
                __context.PushParent(beschreibung);
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension beschreibungSchrift = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsFont");
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.FontFamilyProperty;
                object beschreibungSchriftWert = beschreibungSchrift.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeSchrift(beschreibung, beschreibungSchriftWert);
                beschreibung.FontSize = 12.5;
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension beschreibungFarbe = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsBrushTextQuiet");
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.ForegroundProperty;
                object beschreibungFarbeWert = beschreibungFarbe.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeVordergrund(beschreibung, beschreibungFarbeWert);
                // A margin of 2 on top and 8 on the bottom places the description close under the
                // title and leaves more space before the button.
                beschreibung.Margin = new global::Avalonia.Thickness(0, 2, 0, 8);
                beschreibung.TextWrapping = global::Avalonia.Media.TextWrapping.Wrap;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension beschreibungBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.AktenschrittSatz(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Data.CompiledBinding beschreibungText = beschreibungBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                beschreibung.Bind(global::Avalonia.Controls.TextBlock.TextProperty, beschreibungText);
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)beschreibung).EndInit();

                // The button is the third and last child of the panel. Its theme comes from the
                // resource "Adminknopf".
                Avalonia.Controls.Button knopf = new Avalonia.Controls.Button();
                ((global::System.ComponentModel.ISupportInitialize)knopf).BeginInit();
                stapel.Children.Add(knopf);
                __context.PushParent(knopf);
                // The theme is resolved against StyledElement.ThemeProperty in the same way as the
                // "PsKopierbar" theme used elsewhere in this class.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension knopfThema = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("Adminknopf");
                __context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                object knopfThemaWert = knopfThema.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(knopf, knopfThemaWert);
                knopf.Padding = new global::Avalonia.Thickness(12, 6, 12, 6);
                knopf.FontSize = 13;
                // Left alignment stops the vertical StackPanel from stretching the button across
                // the full width, so it stays as wide as its content plus the padding of 12 on
                // each side.
                knopf.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Left;

                // The path has two steps: first the object from AktenschrittKnopf on the step,
                // then the value from EingriffknopfRot on that object. BindClass uses this value
                // to switch the style class "rot" on the button on or off.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension rotBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.AktenschrittKnopf(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Property(CompiledAvaloniaXaml.XamlIlHelpers.EingriffknopfRot(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = "class:rot";
                Avalonia.Data.CompiledBinding rotWert = rotBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                global::Avalonia.StyledElementExtensions.BindClass(knopf, "rot", rotWert, null);

                // This works the same way as the "rot" class, but reads EingriffknopfGruen for the
                // style class "gruen". Both classes are bound independently of each other.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension gruenBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.AktenschrittKnopf(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Property(CompiledAvaloniaXaml.XamlIlHelpers.EingriffknopfGruen(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = "class:gruen";
                Avalonia.Data.CompiledBinding gruenWert = gruenBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                global::Avalonia.StyledElementExtensions.BindClass(knopf, "gruen", gruenWert, null);

                // The button content comes from EingriffknopfText, reached through
                // AktenschrittKnopf. The target is ContentProperty, cast to
                // StyledProperty<object>.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension inhaltBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.AktenschrittKnopf(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Property(CompiledAvaloniaXaml.XamlIlHelpers.EingriffknopfText(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = (global::Avalonia.StyledProperty<object>)Avalonia.Controls.ContentControl.ContentProperty;
                Avalonia.Data.CompiledBinding inhaltWert = inhaltBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // The content binding is passed to SetzeInhalt rather than attached with Bind.
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeInhalt(knopf, inhaltWert);

                // This path does not start at the step's data context. It goes to the nearest
                // ancestor UserControl, reads that control's DataContext, casts it to
                // AdminpanelViewModel, and then reads the property from BenutzerSchrittCommand. As
                // a result, every step button invokes the same command, taken from the panel.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension befehlBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Ancestor(typeof(global::Avalonia.Controls.UserControl), 0).Property((global::Avalonia.Data.Core.IPropertyInfo)(global::Avalonia.StyledProperty<object>)global::Avalonia.StyledElement.DataContextProperty, global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).TypeCast<MibeNix.ViewModels.AdminpanelViewModel>().Property(CompiledAvaloniaXaml.XamlIlHelpers.BenutzerSchrittCommand(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = Avalonia.Controls.Button.CommandProperty;
                Avalonia.Data.CompiledBinding befehlWert = befehlBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // If no ancestor UserControl is found, or its DataContext is not an
                // AdminpanelViewModel, this path cannot produce a command.
                knopf.Bind(global::Avalonia.Controls.Button.CommandProperty, befehlWert);

                // A CompiledBindingExtension built with no path binds to the button's data context
                // itself. The command parameter is therefore the step object, which is how the
                // shared command can tell which step was clicked.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension parameterBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension();
                __context.ProvideTargetProperty = (global::Avalonia.StyledProperty<object>)Avalonia.Controls.Button.CommandParameterProperty;
                Avalonia.Data.CompiledBinding parameterWert = parameterBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // The parameter binding is passed to SetzeBefehlsparameter together with the
                // button.
                CompiledAvaloniaXaml.XamlDynamicSetters.SetzeBefehlsparameter(knopf, parameterWert);

                // Visibility is read from AktenschrittZeigeKnopf directly on the step, not through
                // AktenschrittKnopf, so a step can hide its button while the title and description
                // stay visible.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension sichtbarBindung = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.AktenschrittZeigeKnopf(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                __context.ProvideTargetProperty = Avalonia.Visual.IsVisibleProperty;
                Avalonia.Data.CompiledBinding sichtbarWert = sichtbarBindung.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // The visibility binding is attached last, after theme, classes, content, command
                // and parameter, and before the button is popped and ended.
                knopf.Bind(global::Avalonia.Visual.IsVisibleProperty, sichtbarWert);
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)knopf).EndInit();

                // The panel and then the border are popped and ended in reverse order of their
                // pushes.
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)stapel).EndInit();
                __context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__retval).EndInit();
                // The caller receives the Border, which holds all three step elements, as an
                // untyped object.
                return __retval;
            }

            /// <summary>
            /// Returns a new WrapPanel. Nothing beyond BeginInit and EndInit is set on it here: no
            /// properties, no children and no bindings.
            /// </summary>
            public static object BaueKnopfleiste(global::System.IServiceProvider serviceProvider)
            {
                CompiledAvaloniaXaml.XamlIlContext.Context<BenutzerTeil> __context = CreateContext(serviceProvider);
                // The panel is made the intermediate root, but it is never pushed as a parent,
                // because no resources or bindings are resolved for it.
                __context.IntermediateRoot = new Avalonia.Controls.WrapPanel();
                object __retval = __context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)__retval).BeginInit();
                ((global::System.ComponentModel.ISupportInitialize)__retval).EndInit();
                // The WrapPanel is returned as an untyped object, in the same way as the other
                // three methods.
                return __retval;
            }
        }
    }
}
