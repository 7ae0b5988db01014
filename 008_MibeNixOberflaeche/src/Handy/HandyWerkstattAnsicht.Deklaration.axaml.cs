using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyWerkstattAnsicht : UserControl {
}
