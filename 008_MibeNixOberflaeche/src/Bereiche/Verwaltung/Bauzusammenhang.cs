using Avalonia;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>Was der XAML-Lader einem Bauteil als Zusammenhang gibt: den Elternstapel, die Wurzel und die gerade gesetzte Eigenschaft.</summary>
internal sealed class Bauzusammenhang(IServiceProvider dienste) : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget
{
    private readonly List<object> _eltern = [];

    public object? IntermediateRoot { get; set; }

    public object? ProvideTargetProperty { get; set; }

    public IEnumerable<object> Parents => Enumerable.Reverse(_eltern)
        .Concat((dienste.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlParentStackProvider)?.Parents ?? []);

    public object TargetObject => _eltern.Count > 0 ? _eltern[^1] : IntermediateRoot!;

    public object TargetProperty => ProvideTargetProperty!;

    public void PushParent(object elter) => _eltern.Add(elter);

    public void PopParent() => _eltern.RemoveAt(_eltern.Count - 1);

    public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : dienste.GetService(art);
}

/// <summary>Das Binden mit Anker, wie es die Bauteile rufen; der Anker trägt bei Bauteilen im Baum nichts bei.</summary>
internal static class Bauanker
{
    public static void Bind(this AvaloniaObject ziel, AvaloniaProperty eigenschaft, BindingBase bindung, object anker) => ziel.Bind(eigenschaft, bindung);
}
