/*
 * Normalizes a display size percentage to the nearest multiple of 5 between 80 and 160, with zero
 * or negative input meaning 100. It then derives a scale factor and a label that reads Normal at
 * 100.
 */
namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Gemeinsame Regeln für die Anzeigegröße in Prozent.
/// </summary>
public static class Darstellungsregeln
{
    public const int Standard = 100;
    public const int Kleinste = 80;
    public const int Groesste = 160;
    public const int Schritt = 5;

    public static int SaeubereGroesse(int prozent)
    {
        if (prozent <= 0)
        {
            return Standard;
        }

        // For example, 112 / 5 = 22.4 rounds to 22, giving 110, while 200 stays 200 and is clamped
        // to 160.
        return System.Math.Clamp(
            (int)(System.Math.Round(prozent / (double)Schritt) * Schritt),
            Kleinste,
            Groesste);
    }

    public static double Faktor(int prozent) =>
        SaeubereGroesse(prozent) / (double)Standard;

    public static string Text(int prozent)
    {
        int sauber = SaeubereGroesse(prozent);
        return sauber == Standard
            ? Anzeigetext.Text("Normal")
            : Anzeigetext.Text("{0} %", new object[] { sauber });
    }
}
