namespace MibeNix.Contracts.Telemetrie;

using static Anzeigetext;

// Ankunftszeit<para>
//
// Die Ankunftszeit bis zum Reiseziel: der Restweg über die Durchschnittsgeschwindigkeit. Liegt noch
// kein brauchbarer Schnitt vor, schätzt <see cref="Erstschaetzung" /> ihn aus dem Tempo oder aus dem
// üblichen Schnitt.<para>
//
// Eine Fahrtdauer über <see cref="HoechstdauerStunden" /> Stunden gilt nicht als plausibel und ergibt
// keine Ankunftszeit.</para></para>
public static class Ankunftszeit
{
    public const float MindesttempoKmh = 5f;

    public const float HoechstdauerStunden = 24f;

    public const double KorrekturMinuten = 2;

    public const double SprungMinuten = 1;

    public static double? RestMinuten(float restKm, float schnittKmh, float tempoKmh = 0f)
    {
        if (restKm <= 0f)
        {
            return null;
        }
        // Below MindesttempoKmh the measured average is ignored and an estimate is used instead.
        float schnitt = (schnittKmh >= MindesttempoKmh) ? schnittKmh : Erstschaetzung(restKm, tempoKmh);
        // No division by zero: the estimate is at least 5 × 5.5 or 549.
        float stunden = restKm / schnitt;
        if (stunden > HoechstdauerStunden)
        {
            return null;
        }
        double minuten = stunden * 60.0;
        // KorrekturMinuten is taken off, but only when more than that remains. Example: 90 km at
        // 60 km/h gives 90 minutes, shown as 88.
        return (minuten > KorrekturMinuten) ? (minuten - KorrekturMinuten) : minuten;
    }

    /// <summary>
    ///     Multiplikator auf das laufende Tempo, gestaffelt nach dem Restweg.
    /// </summary>
    public static float Faktor(float restKm)
    {
        // The steps go up at 100, 250, 500, 1000 and 2000 km, the same as in UeblicherSchnitt.
        if (restKm < 100f)
        {
            return 5.5f;
        }
        if (restKm < 250f)
        {
            return 8f;
        }
        if (restKm < 500f)
        {
            return 9.2f;
        }
        if (restKm < 1000f)
        {
            return 10.3f;
        }
        if (restKm < 2000f)
        {
            return 10.4f;
        }
        return 10.7f;
    }

    /// <summary>
    ///     Schätzung des Schnitts, solange noch keiner gemessen ist: das Tempo mal <see cref="Faktor" />,
    ///     ohne Tempo der <see cref="UeblicherSchnitt" />.
    /// </summary>
    public static float Erstschaetzung(float restKm, float tempoKmh = 0f)
    {
        if (tempoKmh >= MindesttempoKmh)
        {
            return tempoKmh * Faktor(restKm);
        }
        return UeblicherSchnitt(restKm);
    }

    /// <summary>
    ///     Der übliche Schnitt, gestaffelt nach dem Restweg. Siehe <see cref="Erstschaetzung" />.
    /// </summary>
    public static float UeblicherSchnitt(float restKm)
    {
        if (restKm < 100f)
        {
            return 549f;
        }
        if (restKm < 250f)
        {
            return 803f;
        }
        if (restKm < 500f)
        {
            return 925f;
        }
        if (restKm < 1000f)
        {
            return 1039f;
        }
        if (restKm < 2000f)
        {
            return 1089f;
        }
        return 1129f;
    }
    public static DateTime? Ankunft(DateTime jetzt, float restKm, float schnittKmh, float tempoKmh = 0f)
    {
        double? minuten = RestMinuten(restKm, schnittKmh, tempoKmh);
        return minuten.HasValue ? new DateTime?(jetzt.AddMinutes(minuten.Value)) : null;
    }
    public static string Uhrzeit(DateTime? ankunft)
    {
        return ankunft.HasValue ? ankunft.Value.ToString("HH:mm") : "";
    }
    public static string Dauer(double? minuten)
    {
        if (!minuten.HasValue)
        {
            return "";
        }
        // Example: 125.4 minutes rounds to 125 and shows as "2 h 05 min".
        int gesamt = (int)Math.Round(minuten.Value);
        if (gesamt >= 60)
        {
            return Text("{0} h {1:00} min", gesamt / 60, gesamt % 60);
        }
        return Text("{0} min", gesamt);
    }
    public static bool LohntSichZuAendern(DateTime? bisher, DateTime? neu)
    {
        if (!neu.HasValue)
        {
            return bisher.HasValue;
        }
        if (!bisher.HasValue)
        {
            return true;
        }
        // Changes of a minute or less are ignored so the display doesn't flicker.
        return Math.Abs((neu.Value - bisher.Value).TotalMinutes) > SprungMinuten;
    }
}
