using Avalonia.Controls;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>
/// Layout and bindings live in StatistikAnsicht.xaml; this class adds no behavior.
/// </summary>
public partial class StatistikAnsicht : UserControl
{
}
