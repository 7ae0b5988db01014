/*
 * Avalonia user control whose content comes entirely from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht : UserControl
{
    public PersonalAnsicht()
    {
        // Builds the declared control tree when the control is constructed.
        AvaloniaXamlLoader.Load(this);
    }
}
