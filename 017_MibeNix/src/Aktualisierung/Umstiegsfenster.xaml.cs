using System.Windows;
using System.Windows.Media;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Das kleine Fenster, in dem man mitliest, was beim Umstieg gerade passiert. Es hat bewusst so wenig Oberflaeche wie irgend moeglich, weil dieser Vorgang nur gerade dazwischen liegt und nie der Hauptanlass war, hier reinzugehen.
/// </summary>
public partial class Umstiegsfenster : Window
{
    /// <summary>
    /// Must stay equal to the inner width of the bar track: window width 548 minus the two 28
    /// margins and the 1-pixel borders gives 490, so 452 leaves the bar short of the track; change
    /// both together.
    /// </summary>
    private const double Volle = 452; // Breite, auf die sich der Balken ganz fuellt.

    public Umstiegsfenster(bool nachBeta)
    {
        InitializeComponent();
        Kanal.Text = nachBeta ? "Open Beta" : "Stabile Fassung";
        Titel.Text = nachBeta ? "Die Open Beta wird eingerichtet" : "Die gewohnte Fassung wird wiederhergestellt";
        // Progress<T> captures the UI thread's context here, so reports from background work
        // arrive on the UI thread and may touch controls directly.
        Fortschritt = new Progress<double>(Zeige);
    }

    /// <summary>Ueber diesen Fortschritt meldet das Geschaeft auf, wie weit der Vorgang ist.</summary>
    public IProgress<double> Fortschritt { get; }

    private void Zeige(double anteil)
    {
        // Values outside 0..1 are clamped so the bar never overshoots or gets a negative width;
        // 0.5 gives 226 pixels and "50 %".
        var wert = Math.Clamp(anteil, 0, 1);
        Balken.Width = Volle * wert;
        Anteil.Text = $"{wert:P0}";
    }

    /// <summary>Benennt den Schritt, der gerade passiert, statt den Fortschritt nur als Balken stehen zu lassen.</summary>
    public void ZeigeSchritt(string text) => Beschreibung.Text = text;

    /// <summary>
    /// Zeigt den Grund, falls einer mitkommt, vor dem Hinweis, dass die Umstellung zurueckgenommen wurde, und faerbt den Balken rot.
    /// </summary>
    public void ZeigeFehler(string grund)
    {
        Titel.Text = "Das hat nicht geklappt";
        Beschreibung.Text = grund.Length > 0
            ? grund + " Die Umstellung wurde zurückgenommen, deine App startet wie gewohnt."
            : "Die Umstellung wurde zurückgenommen, deine App startet wie gewohnt.";
        // The red brush stays on the bar afterwards; nothing in this window resets it.
        Balken.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B));
        Balken.Width = Volle;
        Anteil.Text = "";
    }
}
