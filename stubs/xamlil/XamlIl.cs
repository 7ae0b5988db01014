// Stand-in for the helper types of Avalonia's XAML compiler (CompiledAvaloniaXaml.XamlIlContext, XamlIlHelpers, XamlDynamicSetters), as the compiled-XAML forms of MibeNix.Oberflaeche call them.
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Spedition;

namespace CompiledAvaloniaXaml;

/// <summary>Steht für den Bauzusammenhang, den der XAML-Übersetzer den kompilierten Vorlagen mitgibt.</summary>
public class XamlIlContext
{
    public sealed class Context<T> : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IRootObjectProvider, IProvideValueTarget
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
public class XamlDynamicSetters
{
    public static void SetzeThema(StyledElement ziel, object? wert) => Setze(ziel, StyledElement.ThemeProperty, wert);

    public static void SetzeSchrift(TextBlock ziel, object? wert) => Setze(ziel, TextBlock.FontFamilyProperty, wert);

    public static void SetzeVordergrund(TextBlock ziel, object? wert) => Setze(ziel, TextBlock.ForegroundProperty, wert);

    public static void SetzeStrich(Shape ziel, object? wert) => Setze(ziel, Shape.StrokeProperty, wert);

    public static void SetzeInhalt(ContentControl ziel, object? wert) => Setze(ziel, ContentControl.ContentProperty, wert);

    public static void SetzeInhaltsvorlage(ContentControl ziel, object? wert) => Setze(ziel, ContentControl.ContentTemplateProperty, wert);

    protected static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}

/// <summary>Die Eigenschaftsangaben, die die kompilierten Vorlagen für ihre Bindungen rufen.</summary>
public class XamlIlHelpers
{
    public static IPropertyInfo BindungStringFormat() => new ClrPropertyInfo("StringFormat", bindung => ((CompiledBindingExtension)bindung).StringFormat, (bindung, wert) => ((CompiledBindingExtension)bindung).StringFormat = (string?)wert, typeof(string));

    public static IPropertyInfo BindungConverter() => new ClrPropertyInfo("Converter", bindung => ((CompiledBindingExtension)bindung).Converter, (bindung, wert) => ((CompiledBindingExtension)bindung).Converter = (IValueConverter?)wert, typeof(IValueConverter));

    public static IPropertyInfo XpoptionGewaehlt() => new ClrPropertyInfo("Gewaehlt", option => ((Xpoption)option).Gewaehlt, null, typeof(bool));

    public static IPropertyInfo XpoptionGesperrt() => new ClrPropertyInfo("Gesperrt", option => ((Xpoption)option).Gesperrt, null, typeof(bool));

    public static IPropertyInfo XpoptionWaehle() => new ClrPropertyInfo("Waehle", option => ((Xpoption)option).Waehle, null, typeof(ICommand));

    public static IPropertyInfo XpoptionAnzeige() => new ClrPropertyInfo("Anzeige", option => ((Xpoption)option).Anzeige, null, typeof(string));

    public static IPropertyInfo XpoptionFarbe() => new ClrPropertyInfo("Farbe", option => ((Xpoption)option).Farbe, null, typeof(string));

    public static IPropertyInfo KaufstadtStadt() => new ClrPropertyInfo("Stadt", stadt => ((Kaufstadt)stadt).Stadt, null, typeof(string));

    public static IPropertyInfo KaufstadtStufentext() => new ClrPropertyInfo("Stufentext", stadt => ((Kaufstadt)stadt).Stufentext, null, typeof(string));

    public static IPropertyInfo KaufstadtDlc() => new ClrPropertyInfo("Dlc", stadt => ((Kaufstadt)stadt).Dlc, null, typeof(string));

    public static IPropertyInfo KaufstadtBrauchtDlc() => new ClrPropertyInfo("BrauchtDlc", stadt => ((Kaufstadt)stadt).BrauchtDlc, null, typeof(bool));

    public static IPropertyInfo KaufstadtIstProMods() => new ClrPropertyInfo("IstProMods", stadt => ((Kaufstadt)stadt).IstProMods, null, typeof(bool));

    public static IPropertyInfo KaufstadtPreis() => new ClrPropertyInfo("Preis", stadt => ((Kaufstadt)stadt).Preis, null, typeof(decimal));
}
