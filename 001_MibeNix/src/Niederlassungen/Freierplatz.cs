namespace MibeNix.Niederlassungen;

/// <summary>
/// Ein freier Platz einer Karte. Klickbar sind nur Stellplätze, und nur wenn
/// gekauft werden kann — sonst zeigen sie, was dort frei ist, und tun nichts.
/// </summary>
public sealed record Freierplatz(
	Niederlassungskarte Karte,
	bool Anhaenger,
	bool Werkstatt,
	bool KannKaufen
)
{
	/// <summary>
	/// Workshop wins over trailer, and trailer over bus, so a slot with both flags set reads as a
	/// workshop slot.
	/// </summary>
	public string Titel => Werkstatt
		? Uebersetzung.Text("Werkstattplatz frei")
		: Anhaenger
			? Uebersetzung.Text("Anhänger-Stellplatz frei")
			: Karte.Busunternehmen
				? Uebersetzung.Text("Bus-Stellplatz frei")
				: Uebersetzung.Text("LKW-Stellplatz frei");

	/// <summary>
	/// Without KannKaufen the subtitle is empty for every kind of slot, leaving only the title.
	/// </summary>
	public string Untertitel => Werkstatt
		? (KannKaufen ? Uebersetzung.Text("Fahrzeug öffnen und in die Werkstatt schicken") : "")
		: (KannKaufen
			? (Anhaenger
				? Uebersetzung.Text("Anhänger kaufen")
				: Karte.Busunternehmen
					? Uebersetzung.Text("Bus kaufen oder mieten")
					: Uebersetzung.Text("LKW kaufen oder mieten"))
			: "");

	public bool IstStellplatz => !Werkstatt;
	/// <summary>
	/// Workshop slots are never clickable, even when KannKaufen is true.
	/// </summary>
	public bool Klickbar => IstStellplatz && KannKaufen;
}
