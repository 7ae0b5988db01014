using System;

namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Teile der Ladung, die unterwegs zu Bruch gehen.
/// </summary>
public static class Frachtschaden
{
    /// <summary>
    /// Wie viele Teile der Ladung unterwegs zu Bruch gehen, mindestens eins, höchstens die ganze Menge. Liegt der Bruchteil
    /// über einem halben Teil, kommt mit halber Wahrscheinlichkeit eins dazu.
    /// </summary>
    public static int Zerlegt(int menge, float schadenProzent, Random wuerfel)
    {
        // No stock or no damage means no breakage; otherwise at least one part breaks.
        if (menge <= 0 || schadenProzent <= 0) { return 0; }

        // Values over 100 % count as total loss.
        float quote = Math.Clamp(schadenProzent, 0f, 100f) / 100f;
        float soll = menge * quote;
        // Rounding up already covers any fraction, so 10 × 23 % = 2.3 gives 3.
        int kaufmaennisch = (int)Math.Ceiling(soll);
        // With a fraction over one half, the coin toss can add one more: 2.7 gives 3 or 4.
        if (soll - Math.Floor(soll) > 0.5 && wuerfel.NextDouble() < 0.5)
        {
            kaufmaennisch++;
        }
        // The clamp keeps the extra part within the quantity and forces at least one.
        return Math.Clamp(kaufmaennisch, 1, menge);
    }
}
