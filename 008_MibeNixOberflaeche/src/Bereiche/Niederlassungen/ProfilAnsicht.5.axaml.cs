using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class ProfilAnsicht : UserControl
{
}
