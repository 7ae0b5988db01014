using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class BenutzerTeil : UserControl { }
