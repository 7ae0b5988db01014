/*
 * Code-behind for an Avalonia user control whose constructor loads its matching XAML markup into
 * itself.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht : UserControl
{
    public JobagenturAnsicht()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Left out of coverage measurement because it only hands loading to the Avalonia XAML loader.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
