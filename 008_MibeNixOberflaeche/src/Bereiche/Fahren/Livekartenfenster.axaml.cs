using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>Die Live-Karte als eigenes Fenster, die Fahrerkarte, mit der Wahl zwischen den beiden Spielen.</summary>
public partial class Livekartenfenster : Window
{
    /// <summary>
    /// The XAML gives each radio button its own group, so which game is selected follows only from
    /// the IstEts2 and IstAts bindings.
    /// </summary>
    public Livekartenfenster() => InitializeComponent();
}
