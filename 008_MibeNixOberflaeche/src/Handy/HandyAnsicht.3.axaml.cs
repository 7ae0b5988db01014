using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyAnsicht : UserControl
{
}
