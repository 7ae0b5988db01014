using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class WartungAnsicht : UserControl
{
}
