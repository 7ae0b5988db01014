using CommunityToolkit.Mvvm.ComponentModel;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Eine einzelne Datei im Updatefenster. Eigene Klasse, weil der Fortschritt sich mitten im Lauf aendert
/// und die Liste dann genau diese Zeile neu zeichnen muss statt die ganze Liste.
/// </summary>
public sealed partial class DateiSchritt : ObservableObject
{
    /// <summary>
    /// Zustand starts as an empty string so the bound text never sees null.
    /// </summary>
    public DateiSchritt(string name, string zusatz = "", string pfad = "")
    {
        Name = name;
        Zusatz = zusatz;
        Pfad = pfad;
        _zustand = "";
    }

    public string Name { get; }

    /// <summary>Der Weg der Datei, an dem eine Meldung die Zeile wiedererkennt.</summary>
    public string Pfad { get; }

    /// <summary>Kurzer Zusatz hinter dem Namen, als eigene graue Kapsel gezeichnet.</summary>
    public string Zusatz { get; }

    /// <summary>
    /// Drives whether the grey capsule is shown; an empty Zusatz hides it.
    /// </summary>
    public bool HatZusatz => Zusatz.Length > 0;

    /// <summary>
    /// Thresholds use 1024-based units; values below 1 KB are shown as exact bytes, negative ones
    /// included.
    /// </summary>
    public static string Groessentext(long bytes) => bytes switch
    {
        >= 1024 * 1024 => $"{bytes / 1024.0 / 1024.0:N1} MB",
        >= 1024 => $"{bytes / 1024.0:N0} KB",
        _ => $"{bytes} B",
    };

    [ObservableProperty] private bool _fertig;
    [ObservableProperty] private double _anteil;
    [ObservableProperty] private string _zustand;
}
