/*
 * Builds one fixed-width row for the branch sheet view: a two-column grid whose left column stacks
 * four text blocks and whose right column shows a single formatted number. Every visible value
 * except the fixed "ProMods" label comes from compiled bindings to properties of the row's data
 * source, and styling comes from static resources looked up by key. Construction follows one
 * strict pattern per element: begin initialisation, attach it to its parent, push it onto the
 * context's parent stack, set properties and bindings, pop it, then end initialisation. Two of the
 * stacked labels are shown or hidden by boolean bindings, so the left column may show between two
 * and four lines.
 */
namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen
{
    using System;

    public partial class NiederlassungsblattAnsicht
    {
        private partial class XamlClosure_38
        {
            /// <summary>
            /// Creates a new, independent control tree on each call from the given service provider
            /// and returns its root grid. Bindings are attached but not yet evaluated here; they
            /// produce values once the grid gets a data context.
            /// </summary>
            public static global::System.Object Build_6(global::System.IServiceProvider provider)
            {
                // The context carries the parent stack and the current target property. Markup
                // extensions created below read both when they resolve their values, so every
                // PushParent must be matched by a PopParent in the same nesting order.
                global::CompiledAvaloniaXaml.XamlIlContext.Context<global::MibeNix.Oberflaeche.Bereiche.Niederlassungen.NiederlassungsblattAnsicht> context = CreateContext(provider);
                // The grid is stored as the intermediate root so that resource lookups made while
                // its children are built can walk up to it.
                context.IntermediateRoot = new global::Avalonia.Controls.Grid();
                var gridTypeResolver = context.IntermediateRoot as global::System.ComponentModel.ISupportInitialize;
                // BeginInit defers the control's initialisation work until the matching EndInit
                // near the end, after all children and properties are in place.
                gridTypeResolver?.BeginInit();
                global::Avalonia.Controls.Grid grid = (global::Avalonia.Controls.Grid)context.IntermediateRoot;
                context.PushParent(grid);
                // With a fixed width of 240, the star column gets whatever the auto column leaves
                // over. For example, if the price text needs 50 units plus its 10-unit left
                // margin, the left stack gets 180.
                grid.Width = 240;
                var parent2 = grid;
                var parent3 = grid;
                // Capacity 2 matches the two definitions added next: column 0 is star-sized and
                // column 1 is auto-sized.
                global::Avalonia.Controls.ColumnDefinitions columnDefinitions = new global::Avalonia.Controls.ColumnDefinitions();
                columnDefinitions.Capacity = 2;
                columnDefinitions.Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1, global::Avalonia.Controls.GridUnitType.Star)));
                columnDefinitions.Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(0, global::Avalonia.Controls.GridUnitType.Auto)));
                parent3.ColumnDefinitions = columnDefinitions;
                global::Avalonia.Controls.Controls controls = parent2.Children;
                global::Avalonia.Controls.StackPanel stackPanel = new global::Avalonia.Controls.StackPanel();
                var stackTypeResolver = stackPanel as global::System.ComponentModel.ISupportInitialize;
                stackTypeResolver?.BeginInit();
                // The stack panel has no Grid.Column set, so it stays in column 0. It is added to
                // the grid before its own children are built, which keeps resource lookups able to
                // reach the grid through the parent chain.
                controls.Add(stackPanel);
                global::Avalonia.Controls.StackPanel stackPanel2 = stackPanel;
                global::Avalonia.Controls.StackPanel stackPanel3 = stackPanel2;
                context.PushParent(stackPanel3);
                global::Avalonia.Controls.StackPanel parent7 = stackPanel3;
                var controls2 = stackPanel3.Children;
                // First line of the stack: a text block bound to the source's Stadt property and
                // passed through the Anzeige.Stadt converter.
                global::Avalonia.Controls.TextBlock textBlock = new global::Avalonia.Controls.TextBlock();
                var textblockTypeResolver = textBlock as global::System.ComponentModel.ISupportInitialize;
                textblockTypeResolver?.BeginInit();
                controls2.Add(textBlock);
                global::Avalonia.Controls.TextBlock textBlock2 = textBlock;
                global::Avalonia.Controls.TextBlock textBlock3 = textBlock2;
                context.PushParent(textBlock3);
                global::Avalonia.Controls.TextBlock textBlock4 = textBlock3;
                global::Avalonia.Controls.TextBlock textBlock5 = textBlock3;
                global::Avalonia.AvaloniaProperty<string> text = global::Avalonia.Controls.TextBlock.TextProperty;
                // The compiled path has a single property step. Its accessor subscribes to
                // INotifyPropertyChanged on the source, so the text refreshes whenever the source
                // raises a change for that property.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension markupExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.KaufstadtStadt(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                markupExtension.Converter = Bausteine.Anzeige.Stadt;
                global::Avalonia.Controls.TextBlock textBlock6 = textBlock4;
                // ProvideTargetProperty is set only around the ProvideValue call so the extension
                // knows which property it serves. It is then reset to null so that a later
                // extension cannot pick up a stale target.
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Data.CompiledBinding textBinding = markupExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                textBlock5.Bind(text, textBinding);
                global::Avalonia.Controls.TextBlock textBlock7 = textBlock6;
                // A static resource is resolved once at build time. Replacing the resource under
                // this key later does not update a text block that has already been built.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension markupExtension2 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsFont");
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.FontFamilyProperty;
                global::System.Object staticSetter = markupExtension2.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeSchrift(textBlock7, staticSetter);
                textBlock6.FontSize = 14;
                textBlock6.FontWeight = global::Avalonia.Media.FontWeight.SemiBold;
                // Because this block sits in the star column, a name longer than the space left
                // over is cut off with an ellipsis instead of pushing the price column aside.
                textBlock6.TextTrimming = global::Avalonia.Media.TextTrimming.CharacterEllipsis;
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension markupExtension3 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsBrushTextPrimary");
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.ForegroundProperty;
                global::System.Object staticSetter2 = markupExtension3.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeVordergrund(textBlock6, staticSetter2);
                // The pop has to come before EndInit so that the parent stack again ends at the
                // stack panel when the next sibling is created.
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock3).EndInit();
                // Second line of the stack: text bound to KaufstadtStufentext, with no converter
                // or format.
                global::Avalonia.Controls.Controls controls3 = parent7.Children;
                global::Avalonia.Controls.TextBlock textBlock8 = new global::Avalonia.Controls.TextBlock();
                var textblockTypeResolver2 = textBlock8 as global::System.ComponentModel.ISupportInitialize;
                textblockTypeResolver2?.BeginInit();
                controls3.Add(textBlock8);
                global::Avalonia.Controls.TextBlock textBlock9 = textBlock8;
                // textBlock3 is reused as the current-element variable for each later text block.
                // Each EndInit still targets that block's own alias, so every BeginInit is paired
                // with exactly one EndInit.
                textBlock3 = textBlock9;
                context.PushParent(textBlock3);
                global::Avalonia.Controls.TextBlock textBlock10 = textBlock3;
                global::Avalonia.Controls.TextBlock textBlock11 = textBlock3;
                global::Avalonia.AvaloniaProperty<string> text2 = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension markupExtension4 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.KaufstadtStufentext(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Data.CompiledBinding textBinding2 = markupExtension4.ProvideValue(context);
                context.ProvideTargetProperty = null;
                textBlock11.Bind(text2, textBinding2);
                global::Avalonia.Controls.TextBlock textBlock12 = textBlock10;
                // The "PsMessname" resource is requested for ThemeProperty, so this block takes
                // its look from that theme. Its font size is then set directly to 11.5.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension markupExtension7 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsMessname");
                context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                global::System.Object staticSetter3 = markupExtension7.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(textBlock12, staticSetter3);
                textBlock10.FontSize = 11.5;
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock9).EndInit();
                // Third line of the stack: a requirement label whose text comes from KaufstadtDlc,
                // wrapped in a format pattern, and whose visibility follows KaufstadtBrauchtDlc.
                global::Avalonia.Controls.Controls controls6 = parent7.Children;
                global::Avalonia.Controls.TextBlock textBlock22 = new global::Avalonia.Controls.TextBlock();
                var textblockTypeResolver5 = textBlock22 as global::System.ComponentModel.ISupportInitialize;
                textblockTypeResolver5?.BeginInit();
                controls6.Add(textBlock22);
                global::Avalonia.Controls.TextBlock textBlock23 = textBlock22;
                textBlock3 = textBlock23;
                context.PushParent(textBlock3);
                global::Avalonia.Controls.TextBlock textBlock24 = textBlock3;
                global::Avalonia.Controls.TextBlock textBlock25 = textBlock3;
                global::Avalonia.AvaloniaProperty<string> text4 = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension requirementBinding = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.KaufstadtDlc(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension markupExtension5 = requirementBinding;
                // The binding extension is pushed as a parent while the format text is resolved,
                // so the nested TextExtension sees the binding as its owner. It is popped before
                // the binding itself is provided.
                context.PushParent(markupExtension5);
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension = markupExtension5;
                // The TextExtension receives the raw pattern with a {0} placeholder. What it
                // returns becomes the binding's StringFormat, and the cast below requires that
                // return value to be a string.
                global::MibeNix.Oberflaeche.Bausteine.TextExtension markupExtension6 = new global::MibeNix.Oberflaeche.Bausteine.TextExtension("braucht {0}");
                context.ProvideTargetProperty = global::CompiledAvaloniaXaml.XamlIlHelpers.BindungStringFormat();
                global::System.Object stringFormatHost = markupExtension6.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // StringFormat must be set before ProvideValue at 116, because the produced
                // binding takes its settings from the extension at that moment.
                compiledBindingExtension.StringFormat = (global::System.String)stringFormatHost;
                context.PopParent();
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Data.CompiledBinding textBinding4 = requirementBinding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                textBlock25.Bind(text4, textBinding4);
                global::Avalonia.Controls.TextBlock textBlock26 = textBlock24;
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension themeExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsMessname");
                context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                global::System.Object staticSetter7 = themeExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(textBlock26, staticSetter7);
                textBlock24.FontSize = 11.5;
                // When KaufstadtBrauchtDlc is false, the block is hidden and the stack closes up
                // around it. The text binding above stays attached either way.
                global::Avalonia.AvaloniaProperty<bool> isVisible = global::Avalonia.Visual.IsVisibleProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension markupExtension8 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.KaufstadtBrauchtDlc(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                context.ProvideTargetProperty = global::Avalonia.Visual.IsVisibleProperty;
                global::Avalonia.Data.CompiledBinding isVisibleBinding = markupExtension8.ProvideValue(context);
                context.ProvideTargetProperty = null;
                textBlock24.Bind(isVisible, isVisibleBinding);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock23).EndInit();
                // Fourth line of the stack: a fixed "ProMods" label that is visible only while
                // KaufstadtIstProMods is true.
                global::Avalonia.Controls.Controls controls4 = parent7.Children;
                global::Avalonia.Controls.TextBlock textBlock13 = new global::Avalonia.Controls.TextBlock();
                var textblockTypeResolver3 = textBlock13 as global::System.ComponentModel.ISupportInitialize;
                textblockTypeResolver3?.BeginInit();
                controls4.Add(textBlock13);
                global::Avalonia.Controls.TextBlock textBlock14 = textBlock13;
                textBlock3 = textBlock14;
                context.PushParent(textBlock3);
                // The literal text is assigned directly, not bound, so it is the same on every row
                // and only its visibility changes.
                textBlock3.Text = "ProMods";
                global::Avalonia.Controls.TextBlock textBlock15 = textBlock3;
                global::Avalonia.Controls.TextBlock textBlock16 = textBlock3;
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension markupExtension9 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsMessname");
                context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                global::System.Object staticSetter4 = markupExtension9.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(textBlock16, staticSetter4);
                textBlock15.FontSize = 11.5;
                global::Avalonia.AvaloniaProperty<bool> isVisible2 = global::Avalonia.Visual.IsVisibleProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension markupExtension10 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.KaufstadtIstProMods(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                context.ProvideTargetProperty = global::Avalonia.Visual.IsVisibleProperty;
                global::Avalonia.Data.CompiledBinding isVisibleBinding2 = markupExtension10.ProvideValue(context);
                context.ProvideTargetProperty = null;
                textBlock15.Bind(isVisible2, isVisibleBinding2);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock14).EndInit();
                // This pop removes the stack panel, so the next element is built with the grid as
                // its parent. All four stacked blocks have ended initialisation by this point.
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)stackPanel2).EndInit();
                // The right-hand block is added straight to the grid's children and placed in
                // column 1 at 169.
                global::Avalonia.Controls.Controls controls5 = parent2.Children;
                global::Avalonia.Controls.TextBlock textBlock17 = new global::Avalonia.Controls.TextBlock();
                var textblockTypeResolver4 = textBlock17 as global::System.ComponentModel.ISupportInitialize;
                textblockTypeResolver4?.BeginInit();
                controls5.Add(textBlock17);
                global::Avalonia.Controls.TextBlock textBlock18 = textBlock17;
                textBlock3 = textBlock18;
                context.PushParent(textBlock3);
                global::Avalonia.Controls.Grid.SetColumn(textBlock3, 1);
                // Top alignment keeps the number level with the first stacked line, not centred
                // against the stack's full height.
                textBlock3.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Top;
                // A 10-unit left margin separates the number from the ellipsis-trimmed text in
                // column 0, and the auto column's measured width includes it.
                textBlock3.Margin = new global::Avalonia.Thickness(10, 0, 0, 0);
                global::Avalonia.Controls.TextBlock textBlock19 = textBlock3;
                global::Avalonia.Controls.TextBlock textBlock20 = textBlock3;
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension markupExtension11 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsFont");
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.FontFamilyProperty;
                global::System.Object staticSetter5 = markupExtension11.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeSchrift(textBlock20, staticSetter5);
                textBlock19.FontSize = 13;
                textBlock19.FontWeight = global::Avalonia.Media.FontWeight.SemiBold;
                global::Avalonia.Controls.TextBlock textBlock21 = textBlock19;
                // The accent brush sets this number apart from the primary-coloured name in column
                // 0.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension markupExtension12 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsBrushAccent");
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.ForegroundProperty;
                global::System.Object staticSetter6 = markupExtension12.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeVordergrund(textBlock21, staticSetter6);
                global::Avalonia.AvaloniaProperty<string> text3 = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension markupExtension13 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.KaufstadtPreis(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                // "{0:N0}" formats the bound KaufstadtPreis value as a number with group
                // separators and no decimals. For example, 12345.6 becomes "12,346" under an
                // English culture, with separators and rounding following the current culture.
                markupExtension13.StringFormat = "{0:N0}";
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Data.CompiledBinding textBinding3 = markupExtension13.ProvideValue(context);
                context.ProvideTargetProperty = null;
                textBlock19.Bind(text3, textBinding3);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock18).EndInit();
                // The final pop leaves the parent stack as it was on entry. EndInit on the grid
                // then completes initialisation for the whole tree before it is returned.
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)grid).EndInit();
                // The caller receives the grid as an object. Each call returns a separate
                // instance, with bindings of its own.
                return grid;
            }
        }
    }
}
