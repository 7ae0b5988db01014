/*
 * Avalonia user control whose constructor builds its layout from XAML.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyDispoAnsicht : UserControl
{
  public HandyDispoAnsicht()
  {
    // Must run first so controls named in the XAML exist.
    InitializeComponent();
  }
}
