namespace MibeNix.Contracts.Companies;

/// <summary>
/// Der Handy-Stand eines Benutzers: gekauft, Ende der Probezeit, gekoppeltes Geraet samt Zeitpunkt und Freigabe (ohne Angabe keine Freigabe).
/// </summary>
public sealed record Handystand(bool Gekauft, DateTime? ProbeBisAm, string? Geraet, DateTime? GekoppeltAm, bool Freigegeben = false)
{
    /// <summary>In der Probezeit, nicht gekauft, aber das Probe-Datum liegt in der Zukunft.</summary>
    public bool InProbezeit => !Gekauft && ProbeBisAm is { } bis && bis > DateTime.UtcNow;

    /// <summary>Frei fuer Handys im Netz: gekauft oder in der Probezeit.</summary>
    public bool Frei => Gekauft || InProbezeit;

    /// <summary>Tage bis zum Ende der Probezeit (ab jetzt aufgerundet), 0 wenn gekauft oder ohne laufende Probezeit.</summary>
    public int ProbetageUebrig
    {
        // Rounding up means 1.2 remaining days shows as 2, and any remaining fraction shows as at
        // least 1.
        get
        {
            if (Gekauft) return 0;
            // An expired or missing trial date gives 0, never a negative count.
            if (ProbeBisAm is not { } bis || bis <= DateTime.UtcNow) return 0;
            return (int)Math.Ceiling((bis - DateTime.UtcNow).TotalDays);
        }
    }

    /// <summary>Ein Geraet ist eingetragen.</summary>
    public bool HatHandy => !string.IsNullOrEmpty(Geraet);
}

/// <summary>
/// Eine offene Handykopplung: der Code und bis wann er gilt.
/// </summary>
public sealed record Handykopplung(string Code, DateTime GueltigBisAm);
