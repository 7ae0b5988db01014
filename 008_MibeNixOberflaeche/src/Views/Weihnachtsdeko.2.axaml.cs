using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Views;

/// <summary>Platzhalter — "Kommt in Kürze".</summary>
public partial class Weihnachtsdeko : UserControl { }
