/*
 * Loads the control's markup and holds templates that show entries as text bound to Titel inside a
 * wrapping panel.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using MibeNix.Contracts.Umfragen;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin.Vm;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class UmfragenTeil : UserControl
{
    public UmfragenTeil()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Accepts any object type, and Titel is resolved by name at runtime.
    /// </summary>
    private static readonly IDataTemplate EintragVorlage = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Titel"));
        return text;
    });

    /// <summary>
    /// Each call returns a new WrapPanel instance.
    /// </summary>
    private static readonly ITemplate<Panel?> EintragsFlaeche = new FuncTemplate<Panel?>(() => new WrapPanel());
}
