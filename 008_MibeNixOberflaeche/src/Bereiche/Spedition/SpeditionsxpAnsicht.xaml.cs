/*
 * Avalonia user control with no logic or state of its own; it only builds its XAML-declared
 * layout.
 */
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionsxpAnsicht : UserControl
{
    public SpeditionsxpAnsicht()
    {
        // Loads the markup paired with this partial class; without this call the control shows no
        // content.
        InitializeComponent();
    }
}
