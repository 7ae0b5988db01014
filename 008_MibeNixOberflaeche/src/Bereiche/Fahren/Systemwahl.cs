namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Welche Verfahren am Rechner des Oberflächenprogramms laufen. Der TruckersMP-
/// Einstieg und das Legen einer Tour ins Spiel gehen nur unter Windows.
/// </summary>
public static class Systemwahl
{
    /// <summary>
    /// Evaluated once at type load; the platform does not change while running.
    /// </summary>
    public static bool TruckersMpMoeglich { get; } = OperatingSystem.IsWindows();

    public static bool TourLegenMoeglich { get; } = OperatingSystem.IsWindows();
}
