using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto;

/// <summary>
/// Steams Anmeldeseite in Ansichtsform: oben Logo und Überschrift, danach eine knappe
/// Anleitung und die Schaltfläche, die den Anmeldevorgang anstößt. Solange der
/// Rückweg wartet, erscheinen eine Fortschrittsanzeige und eine Schaltfläche zum
/// Abbrechen; ein Fehler nennt den Grund in Sichtweite. Die Beschriftung kommt
/// aus den Sprachdateien. Die Farben und Abstände entstammen den gemeinsamen Ressourcen.
/// </summary>
public partial class AnmeldungAnsicht : UserControl
{
    /// <summary>Wurzelteil entsteht aus der Entwurfsdatei beim Bauen.</summary>
    public AnmeldungAnsicht()
    {
        // Loads the markup. Its bindings expect an AnmeldungViewModel as DataContext, and this
        // view never sets one itself.
        InitializeComponent();
    }
}
