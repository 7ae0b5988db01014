/*
 * Takes each raw telemetry image and returns without acting on it.
 */
namespace MibeNix.Services;

public static class TelemetrieSpur
{
    public static void Schreibe(Rohbild roh)
    {
    }
}
