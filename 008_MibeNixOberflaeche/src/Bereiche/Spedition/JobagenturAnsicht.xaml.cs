using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MibeNix.Gemeinsam.Modelle.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht : UserControl
{
}
