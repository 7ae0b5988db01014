namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Glaettet den Kraftstoffverbrauch über die Zeit. Rohwerte springen von Messzyklus zu
/// Messzyklus. Die Werteseite glaettet deshalb die Verbrauchswerte mit demselben Faktor wie
/// die Geschwindigkeit am Tacho (Reifenfahrt.Geschwindigkeitsglaettung.Gewicht).
///
/// Geteiltes Vertrag-DLL, weil der Test das Verhalten genau hier pruefen muss — in der
/// Werteseite selbst waere der Effekt optisch und nicht pruefbar.
///
/// Negative und nicht-endliche Rohwerte gelten als Aussetzer und werden uebergangen; der Wert
/// bleibt dann beim letzten Stand, bis <see cref="Vergiss"/> ihn zuruecksetzt.
/// </summary>
public sealed class Verbrauchsglaettung
{
    /// <summary>
    /// Anteil des neuen Rohwerts je Messung (25 Hz): 0,08 wirkt wie ein Filter von etwa
    /// 0,5 Sekunden Zeitkonstante und 1,5 Sekunden Einschwingen. Bewusst derselbe Faktor
    /// wie am Tacho (Reifenfahrt.Geschwindigkeitsglaettung.Gewicht).
    /// </summary>
    public const float Gewicht = 0.08f;

    /// <summary>Geglättter Wert; nur nach der ersten Messung sinnvoll (siehe <see cref="HatWert"/>).</summary>
    public float Wert { get; private set; }

    /// <summary>Mindestens ein Wert ist gesehen worden.</summary>
    public bool HatWert { get; private set; }

    /// <summary>Neuen Rohwert einpflegen; negative und nicht-endliche Werte zaehlen als Aussetzer.</summary>
    public void Merke(float wert)
    {
        // A reading that is NaN, infinite or below zero leaves Wert and HatWert untouched, so one
        // dropout never drags the smoothed value toward zero or poisons it with NaN.
        if (!float.IsFinite(wert) || wert < 0f)
            return;

        // The first valid reading is taken as is; blending it with the initial 0 would make the
        // display climb slowly from zero.
        if (!HatWert)
        {
            Wert = wert;
            HatWert = true;
            return;
        }

        // Each step moves 8 % of the gap: at Wert 10 and a reading of 20 the new value is 10 + 10
        // × 0.08 = 10.8.
        Wert += (wert - Wert) * Gewicht;
    }

    /// <summary>Verbrauch vergessen, wenn die Datenquelle wirklich keine Telemetrie mehr liefert.</summary>
    public void Vergiss()
    {
        // Both are reset together, so the next Merke starts fresh with its own reading again.
        Wert = 0f;
        HatWert = false;
    }
}
