using Avalonia.Controls;


namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht : UserControl
{
}
