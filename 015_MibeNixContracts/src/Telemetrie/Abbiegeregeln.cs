namespace MibeNix.Contracts.Telemetrie;

using static Anzeigetext;

// Abbiegeregeln<para>
//
// Formuliert aus der Punktliste der Route einzelne Anweisungen: an genau der
// Stelle, an der ein neuer Weg beginnt, je nachdem, in welchem Winkel er dort
// abzweigt. Die Stellen sind in der Route bereits gesetzt (<see cref="Routenpunkt.VorKreuzung" />);
// der Art nach ergeben sie sich aus dem Knick, den der Weg dort macht. Der Knick wird nicht am
// einzelnen Stück gemessen, sonst schnitten die Wegstücke, die in der Wegpunktfolge oft aneinandergesetzt
// sind, bei jeder Kurve als Abbiegung aus.<para>
//
// Reine Berechnung, auf keinen Laufzeitbezug angewiesen.</para></para>
public static class Abbiegeregeln
{
    /// <summary>
    /// Anchor points for measuring the bend lie at least this many metres away, so short joined
    /// segments along a curve don't read as turns.
    /// </summary>
    public const float Messweg = 30f;
    private const float Rampenweite = 3000f;
    /// <summary>
    /// Walks back from the point until one is at least Messweg away; short of that it falls back to
    /// the first point, and at index 0 it returns null.
    /// </summary>
    private static Routenpunkt Zurueck(IReadOnlyList<Routenpunkt> punkte, int ab)
    {
        for (int stelle = ab - 1; stelle >= 0; stelle--)
        {
            if (Abstand(punkte[stelle], punkte[ab]) >= Messweg)
            {
                return punkte[stelle];
            }
        }
        return ab > 0 ? punkte[0] : null;
    }
    /// <summary>
    /// Mirror of Zurueck going forward; falls back to the last point, and returns null when nothing
    /// follows.
    /// </summary>
    private static Routenpunkt Voraus(IReadOnlyList<Routenpunkt> punkte, int ab)
    {
        for (int stelle = ab + 1; stelle < punkte.Count; stelle++)
        {
            if (Abstand(punkte[stelle], punkte[ab]) >= Messweg)
            {
                return punkte[stelle];
            }
        }
        return ab + 1 < punkte.Count ? punkte[punkte.Count - 1] : null;
    }
    private static double Abstand(Routenpunkt a, Routenpunkt b)
    {
        // Only X and Z count, so height plays no part in the distance. Example: (0,0) to (30,40)
        // gives 50.
        return Math.Sqrt((double)((a.X - b.X) * (a.X - b.X) + (a.Z - b.Z) * (a.Z - b.Z)));
    }

    // Unter HaltenAb Grad bleibt es beim Weg, ab AbbiegenAb wird abgebogen, ab WendenAb gewendet;
    // dazwischen liegt die leichte Abbiegung.
    private const double HaltenAb = 25;
    private const double AbbiegenAb = 60;
    private const double WendenAb = 150;

    /// <summary>
    ///     Knick zwischen dem eingehenden Kurs von <paramref name="vonA" /> nach <paramref name="bisA" /> und dem ausgehenden
    ///     von <paramref name="vonB" /> nach <paramref name="bisB" />, auf -180° bis 180° gebracht.
    /// </summary>
    public static double Knick(Routenpunkt vonA, Routenpunkt bisA, Routenpunkt vonB, Routenpunkt bisB)
    {
        // Example: an incoming course of 170 and an outgoing one of -170 give -340, which the
        // loops bring to 20.
        double eingehend = Kurs(vonA, bisA);
        double knick = Kurs(vonB, bisB) - eingehend;
        while (knick > 180)
        {
            knick -= 360;
        }
        while (knick < -180)
        {
            knick += 360;
        }
        return knick;
    }

    /// <summary>Der Kurs von einem Punkt zum anderen in Grad; im Knick heißt positiv links, negativ rechts.</summary>
    private static double Kurs(Routenpunkt von, Routenpunkt nach)
    {
        // Z is negated so the angle grows counterclockwise, which is what makes a positive bend
        // mean left.
        return Math.Atan2(nach.X - von.X, -(nach.Z - von.Z)) * 180 / Math.PI;
    }
    public static IReadOnlyList<Manoever> Aus(IReadOnlyList<Routenpunkt> punkte)
    {
        List<Manoever> manoever = new List<Manoever>();
        // The first and last points are never checked, because each check needs a neighbour on
        // both sides.
        for (int i = 1; i + 1 < punkte.Count; i++)
        {
            if (!punkte[i].VorKreuzung)
            {
                continue;
            }
            // A roundabout exit number is reported as it stands, without measuring the bend.
            if (punkte[i].Kreisausfahrt > 0)
            {
                manoever.Add(new Manoever(Manoeverart.Kreisverkehr, punkte[i].Restmeter, Strassenwechsel.Keiner, Herkunft(punkte, i), punkte[i].Kreisausfahrt));
                continue;
            }
            Routenpunkt vorigerAnker = Zurueck(punkte, i);
            // The outgoing course starts at i+1, so it is measured from the segment after the
            // junction point.
            Routenpunkt naechsterAnker = Voraus(punkte, i + 1);
            if (vorigerAnker == null || naechsterAnker == null)
            {
                continue;
            }
            double knick = Knick(vorigerAnker, punkte[i], punkte[i + 1], naechsterAnker);
            Strassenwechsel wechsel = Wechsel(punkte, i);
            Manoeverart? art = Art(knick);
            // A slight bend while merging from a ramp onto the motorway is dropped as no
            // instruction.
            if ((art == Manoeverart.LeichtRechts || art == Manoeverart.LeichtLinks) && Einfaedeln(punkte, i))
            {
                continue;
            }
            // Going onto the motorway always gives an instruction, even with a bend under 25
            // degrees; a bend of exactly zero counts as left.
            if (!art.HasValue && wechsel == Strassenwechsel.Auffahrt)
            {
                art = ((knick >= 0) ? Manoeverart.LeichtLinks : Manoeverart.LeichtRechts);
            }
            if (art.HasValue)
            {
                Manoeverart ausgegebene = art.Value;
                // A U-turn never carries a road change.
                manoever.Add(
                    new Manoever(
                        ausgegebene,
                        punkte[i].Restmeter,
                        (ausgegebene == Manoeverart.Wenden) ? Strassenwechsel.Keiner : wechsel,
                        Herkunft(punkte, i)));
            }
        }
        // The destination entry is added whenever there is at least one point, so a route with one
        // or two points yields only Ziel.
        if (punkte.Count > 0)
        {
            manoever.Add(new Manoever(Manoeverart.Ziel, punkte[punkte.Count - 1].Restmeter, Strassenwechsel.Keiner, Herkunft(punkte, punkte.Count - 1)));
        }
        return manoever;
    }
    public static Strassenwechsel Wechsel(IReadOnlyList<Routenpunkt> punkte, int stelle)
    {
        Strassenklasse von = punkte[stelle].Klasse;
        // The class two points ahead is compared, because one point after the junction can still
        // belong to it.
        if (von == Strassenklasse.Rampe || stelle + 2 >= punkte.Count)
        {
            return Strassenwechsel.Keiner;
        }
        Strassenklasse danach = NachDenRampen(punkte, stelle + 2);
        if (von == Strassenklasse.Autobahn)
        {
            return (danach == Strassenklasse.Autobahn) ? Strassenwechsel.Kreuz : Strassenwechsel.Ausfahrt;
        }
        if (danach == Strassenklasse.Autobahn)
        {
            return Strassenwechsel.Auffahrt;
        }
        // Leaving a Bundesstrasse by a ramp onto a Landstrasse or an urban road counts as an exit.
        bool steigtHinauf = von == Strassenklasse.Bundesstrasse && punkte[stelle + 2].Klasse == Strassenklasse.Rampe && (danach == Strassenklasse.Landstrasse || danach == Strassenklasse.Innerorts);
        return steigtHinauf ? Strassenwechsel.Ausfahrt : Strassenwechsel.Keiner;
    }
    public static Strassenklasse NachDenRampen(IReadOnlyList<Routenpunkt> punkte, int ab)
    {
        if (ab >= punkte.Count)
        {
            return Strassenklasse.Unbekannt;
        }
        // The result is Bundesstrasse if only Bundesstrasse and ramps follow within Rampenweite,
        // and Rampe if only ramps follow.
        Strassenklasse itReihe = Strassenklasse.Rampe;
        // The search ends once Restmeter has dropped by more than Rampenweite (3000) from the
        // start point.
        for (int stelle = ab; stelle < punkte.Count && punkte[ab].Restmeter - punkte[stelle].Restmeter <= Rampenweite; stelle++)
        {
            Strassenklasse klasse = punkte[stelle].Klasse;
            if (klasse == Strassenklasse.Innerorts || klasse == Strassenklasse.Landstrasse || klasse == Strassenklasse.Autobahn)
            {
                return punkte[stelle].Klasse;
            }
            if (punkte[stelle].Klasse == Strassenklasse.Bundesstrasse)
            {
                itReihe = Strassenklasse.Bundesstrasse;
            }
        }
        return itReihe;
    }
    public static bool Einfaedeln(IReadOnlyList<Routenpunkt> punkte, int stelle)
    {
        return punkte[stelle].Klasse == Strassenklasse.Rampe && stelle + 2 < punkte.Count && punkte[stelle + 2].Klasse == Strassenklasse.Autobahn;
    }
    public static Strassenklasse Herkunft(IReadOnlyList<Routenpunkt> punkte, int stelle)
    {
        // Goes backwards including the point itself; Unbekannt only if no earlier point has a
        // class.
        for (int hinter = stelle; hinter >= 0; hinter--)
        {
            if (punkte[hinter].Klasse != Strassenklasse.Unbekannt)
            {
                return punkte[hinter].Klasse;
            }
        }
        return Strassenklasse.Unbekannt;
    }
    public static Manoeverart? Art(double winkel)
    {
        double groesse = Math.Abs(winkel);
        if (groesse < HaltenAb)
        {
            return null;
        }
        if (groesse >= WendenAb)
        {
            return Manoeverart.Wenden;
        }
        if (groesse >= AbbiegenAb)
        {
            return (winkel > 0) ? Manoeverart.Links : Manoeverart.Rechts;
        }
        return (winkel > 0) ? Manoeverart.LeichtLinks : Manoeverart.LeichtRechts;
    }
}
