/*
 * Avalonia user control whose content is built solely from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class StatistikAnsicht : UserControl
{
    /// <summary>
    /// Without this load at construction, the control would render with no content.
    /// </summary>
    public StatistikAnsicht() => AvaloniaXamlLoader.Load(this);
}
