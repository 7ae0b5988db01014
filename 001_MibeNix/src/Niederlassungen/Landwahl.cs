namespace MibeNix.Niederlassungen;

/// <summary>Ein wählbares Land mit Kürzel und der Zahl der freien Städte.</summary>
public sealed record Landwahl(string Land, string Kuerzel, int Anzahl)
{
	/// <summary>
	/// Exactly 1 uses the singular text; 0 and every other count use the plural form, e.g. 3 gives
	/// the text for "3 Städte frei".
	/// </summary>
	public string Anzahltext => Anzahl == 1
		? Uebersetzung.Text("1 Stadt frei")
		: Uebersetzung.Text("{0} Städte frei", Anzahl);
}
