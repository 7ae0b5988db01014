namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Wie eine Jobzeitlauf-Strecke dem Anteil folgt: füllen, leeren oder als Marke fahren.</summary>
public enum Jobzeitlaufart
{
	Fuellen,
	Leeren,
	Fahren,
}
