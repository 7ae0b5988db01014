using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    /// <summary>Steht für den Bauzusammenhang, den der XAML-Übersetzer den kompilierten Vorlagen dieses Bereichs mitgibt.</summary>
    internal class XamlIlContext
    {
        internal sealed class Context<T> : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IRootObjectProvider, IProvideValueTarget
        {
            private readonly IServiceProvider? _eltern;
            private readonly List<object> _stapel = new();

            public Context(IServiceProvider? eltern)
            {
                _eltern = eltern;
                RootObject = (eltern?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject;
            }

            public object? RootObject { get; set; }
            public object? IntermediateRoot { get; set; }
            public object? ProvideTargetProperty { get; set; }

            public void PushParent(object eltern) => _stapel.Add(eltern);

            public void PopParent() => _stapel.RemoveAt(_stapel.Count - 1);

            /// <summary>Die Eltern von innen nach außen, danach die des aufrufenden Zusammenhangs, zuletzt die Anwendung.</summary>
            public IEnumerable<object> Parents => Enumerable.Reverse(_stapel)
                .Concat((_eltern?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlParentStackProvider)?.Parents ?? [])
                .Concat(Application.Current is { } anwendung ? [anwendung] : []);

            object IRootObjectProvider.RootObject => RootObject ?? IntermediateRoot!;
            object IRootObjectProvider.IntermediateRootObject => IntermediateRoot ?? RootObject!;
            object IProvideValueTarget.TargetObject => _stapel.LastOrDefault()!;
            object IProvideValueTarget.TargetProperty => ProvideTargetProperty!;

            public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : _eltern?.GetService(art);
        }
    }

    /// <summary>Setzt den Wert einer Eigenschaft, der aus einer Ressource oder Bindung kommt.</summary>
    internal class XamlDynamicSetters
    {
        public static void yss(StyledElement ziel, object? wert) => Setze(ziel, StyledElement.ThemeProperty, wert);

        public static void ysu(TextBlock ziel, object? wert) => Setze(ziel, TextBlock.FontFamilyProperty, wert);

        public static void ysv(Border ziel, object? wert) => Setze(ziel, Border.BackgroundProperty, wert);

        public static void ysx(TextBlock ziel, object? wert) => Setze(ziel, TextBlock.ForegroundProperty, wert);

        public static void ytb(Button ziel, object? wert) => Setze(ziel, Button.CommandParameterProperty, wert);

        public static void ytf(ContentControl ziel, object? wert) => Setze(ziel, ContentControl.ContentProperty, wert);

        private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            if (wert is BindingBase bindung)
                ziel.Bind(eigenschaft, bindung);
            else
                ziel.SetValue(eigenschaft, wert);
        }
    }
}

namespace MibeNix.Oberflaeche.Bereiche.Spedition.CompiledAvaloniaXaml
{
    /// <summary>Die Namen, unter denen die kompilierten Vorlagen die Helfer dieses Bereichs rufen.</summary>
    internal class XamlIlContext : Spedition.XamlIlContext { }

    internal class XamlDynamicSetters : Spedition.XamlDynamicSetters { }

    internal class XamlIlHelpers : Spedition.XamlIlHelpers { }
}
