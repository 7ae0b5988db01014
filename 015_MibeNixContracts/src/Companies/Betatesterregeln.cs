/*
 * Gathers the beta program's limits and checks: length caps for texts, the minimum role for
 * viewing and deciding, and validation of star values and requested settings.
 */
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Regeln des Betatester-Programms</summary>
public static class Betatesterregeln
{
    public const int MotivationHoechstlaenge = 2000;
    public const int SterneKommentarHoechstlaenge = 1000;
    public const int AblehnungsgrundHoechstlaenge = 500;

    public static bool DarfSehen(Systemrolle rolle) => rolle >= Systemrolle.Mitarbeiter;

    /// <summary>Annehmen, ablehnen, sperren, entziehen.</summary>
    public static bool DarfEntscheiden(Systemrolle rolle) => rolle >= Systemrolle.Mitarbeiter;

    public static bool SterneGueltig(int sterne) => sterne is >= 1 and <= 5;

    /// <param name="wunsch">Die von der Pfadseite gewünschten Werte.</param>
    public static bool EinstellungGueltig(Betatestereinstellungenwunsch wunsch)
    {
        // Every value must lie in its range, and the warning must start before removal. With
        // removal after 30 days, the warning may start anywhere from 0 to 29.
        return wunsch.MindestAuftraege is >= 0 and <= 100_000
            && wunsch.MindestKontoTage is >= 0 and <= 3650
            && wunsch.SperreNachAblehnungTage is >= 0 and <= 3650
            && wunsch.EntzugNachTagenOhneBewertung is >= 1 and <= 3650
            && wunsch.WarnungAbTagen >= 0
            && wunsch.WarnungAbTagen < wunsch.EntzugNachTagenOhneBewertung;
    }
}
