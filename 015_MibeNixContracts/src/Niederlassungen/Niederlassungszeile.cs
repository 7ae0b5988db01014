namespace MibeNix.Contracts.Niederlassungen;

using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Wartung;

/// <summary>
/// Eine Zeile der Niederlassungsliste des <i>aktuellen</i> Profils.
/// <br></br>
/// <c>LkwInWerkstatt</c>/<c>AnhaengerInWerkstatt</c> sind Zaehler, keine ID-Listen.
/// <br></br>
/// <c>Lkws</c> und <c>Anhaengerliste</c> sind die Fahrzeuglisten der Zeile und
/// duerfen fehlen; fehlende Listen gelten als leer.
/// </summary>
public sealed record Niederlassungszeile(
	int Id,
	string Stadt,
	string Land,
	int Spiel,
	string Firma,
	int Lkwplaetze,
	int Anhaengerplaetze,
	int Werkstattplaetze,
	int Lkw,
	int Anhaenger,
	System.DateTime Gekauft,
	Fahrzeugzeile[] Lkws = null,
	Fahrzeugzeile[] Anhaengerliste = null,
	int Lagerstufen = 1,
	Lagerkarte[] Lagerliste = null,
	// Tankstelle: 0 bei jeder Niederlassung ohne Tankstelle.
	int TankGroesseLiter = 0,
	decimal TankLiter = 0)
{
	/// <summary>
	/// This is not serialized, so after deserialization Herkunft holds the enum's default value
	/// until it is set with init.
	/// </summary>
	[JsonIgnore]
	public MibeNix.Contracts.Companies.Firmenart Herkunft { get; init; }

	/// <summary>
	/// Busunternehmen statt Niederlassung (siehe <see cref="Herkunft"/>).
	/// </summary>
	[JsonIgnore]
	public bool IstBusherkunft => Herkunft == MibeNix.Contracts.Companies.Firmenart.Busunternehmen;

	/// <summary>
	/// Schild der Zeile: Bus bei einem Busunternehmen, sonst Spedition.
	/// </summary>
	[JsonIgnore]
	public string Herkunftsschild =>
		IstBusherkunft
			? Anzeigetext.Text("Bus")
			: Anzeigetext.Text("Spedition");

	/// <summary>
	/// Lagerplätze - die Anzeige nennt die Regale.
	/// </summary>
	public int Lagerplaetze => Lagerstufen;

	/// <summary>
	/// Das Lager mit den eingetragenen Mengen. Leer heisst leer.
	/// </summary>
	public MibeNix.Contracts.Wartung.Lagerkarte[] Lager { get => Lagerliste ?? System.Array.Empty<MibeNix.Contracts.Wartung.Lagerkarte>(); init { Lagerliste = value; } }

	/// <summary>Eingelagerte Teile insgesamt (<c>Summe der Lagerkarte</c>).</summary>
	public int Teilezahl => Lager.Sum(k => k.Bestand);

	/// <summary>Nichts eingelagert.</summary>
	public bool LagerLeer => Teilezahl == 0;

	/// <summary>
	/// Lager.Length counts the stock cards, not the stored parts. For example, 2 cards with 4 shelf
	/// levels reads "2 / 4 Regale".
	/// </summary>
	public string Lagertext => Anzeigetext.Text("{0} / {1} Regale", Lager.Length, Lagerstufen);

	/// <summary>
	/// The singular text is used only for exactly one part. Zero parts reads "0 Teile eingelagert".
	/// </summary>
	public string Kartentext =>
		Teilezahl == 1
			? Anzeigetext.Text("1 Teil eingelagert")
			: Anzeigetext.Text("{0} Teile eingelagert", Teilezahl);

	/// <summary>
	/// Lager ausbaubar - bis zur Obergrenze.
	/// </summary>
	public bool LagerAusbaubar => Ausbauregeln.KannBauen(Ausbauart.Lagerplatz, Lagerstufen);

	/// <summary>Lkw-Stellplatz ausbaubar - bis Obergrenze.</summary>
	public bool LkwAusbaubar => Ausbauregeln.KannBauen(Ausbauart.Lkwplatz, Lkwplaetze);

	/// <summary>
	/// Auflieger-Stellplatz ausbaubar - bis Obergrenze.
	/// </summary>
	public bool AnhaengerAusbaubar => Ausbauregeln.KannBauen(Ausbauart.Anhaengerplatz, Anhaengerplaetze);

	/// <summary>
	/// Missing vehicle lists count as empty. Vehicles in the workshop are left out here and listed
	/// under Werkstatt instead.
	/// </summary>
	public Fahrzeugzeile[] Fuhrpark => (Lkws ?? System.Array.Empty<Fahrzeugzeile>()).Where(f => !f.InWerkstatt).ToArray();
	public Fahrzeugzeile[] Anhaengerpark => (Anhaengerliste ?? System.Array.Empty<Fahrzeugzeile>()).Where(f => !f.InWerkstatt).ToArray();

	/// <summary>
	/// Die Fahrzeuge in der Werkstatt, LKW und Auflieger zusammen:
	/// stillstehende zuerst, dann nach dem Eingang in die Werkstatt.
	/// </summary>
	public Fahrzeugzeile[] Werkstatt => (Lkws ?? System.Array.Empty<Fahrzeugzeile>()).Concat(Anhaengerliste ?? System.Array.Empty<Fahrzeugzeile>())
		.Where(f => f.InWerkstatt)
		.OrderByDescending(f => f.StehtStill)
		.ThenBy(f => f.InWerkstattSeit)
		.ToArray();

	/// <summary>
	/// Kein Fahrzeug in der Werkstatt.
	/// </summary>
	public bool KeineWerkstattfahrzeuge => Werkstatt.Length == 0;

	/// <summary>
	/// LKW und Auflieger, die gerade in der Werkstatt stehen.
	/// </summary>
	public int LkwInWerkstatt => (Lkws ?? System.Array.Empty<Fahrzeugzeile>()).Count(f => f.InWerkstatt);
	/// <summary>
	/// Only vehicles in the trailer list are counted, so a vehicle's list decides which count it
	/// adds to.
	/// </summary>
	public int AnhaengerInWerkstatt => (Anhaengerliste ?? System.Array.Empty<Fahrzeugzeile>()).Count(f => f.InWerkstatt);

	/// <summary>
	/// Hinweis, dass der Platz der Fahrzeuge in der Werkstatt reserviert
	/// bleibt; leer, wenn keins dort steht.
	/// </summary>
	public string Stellplatzhinweis
	{
		// Each call re-reads LkwInWerkstatt and AnhaengerInWerkstatt, and each of those re-scans
		// its list. The counts are derived from the lists, so a passed count cannot disagree with
		// them.
		get
		{
			if (LkwInWerkstatt == 0 && AnhaengerInWerkstatt == 0)
				return "";
			var teile = new List<string>();
			// Singular and plural use separate texts, so one LKW reads "ein LKW" and three read "3
			// LKW". A part is only added for a nonzero count.
			if (LkwInWerkstatt > 0) teile.Add(LkwInWerkstatt == 1 ? Anzeigetext.Text("ein LKW") : Anzeigetext.Text("{0} LKW", LkwInWerkstatt));
			if (AnhaengerInWerkstatt > 0) teile.Add(AnhaengerInWerkstatt == 1 ? Anzeigetext.Text("ein Anhänger") : Anzeigetext.Text("{0} Anhänger", AnhaengerInWerkstatt));
			// With 2 LKW and 1 trailer this joins to "2 LKW und ein Anhänger". With a single part
			// there is no joiner.
			return Anzeigetext.Text("{0} in der Werkstatt, der Platz bleibt reserviert", string.Join(Anzeigetext.Text(" und "), teile));
		}
	}

	/// <summary>
	/// Die belegten Werkstattplaetze.
	/// </summary>
	public int WerkstattBelegt => Werkstatt.Count(w => w.AnzahlPlaetze > 0);
	/// <summary>
	/// Only workshop vehicles with at least one place are counted, so 3 vehicles where one has zero
	/// places shows "2 / n".
	/// </summary>
	public string Werkstattplatztext => $"{WerkstattBelegt} / {Werkstattplaetze}";
	/// <summary>
	/// This uses &gt;= rather than ==, so occupancy above the slot count still reads as full. With
	/// zero workshop slots the workshop is always full.
	/// </summary>
	public bool WerkstattVoll => WerkstattBelegt >= Werkstattplaetze;

	/// <summary>
	/// Der Werkstattplatz ausbaubar - bis zur Obergrenze.
	/// </summary>
	public bool WerkstattAusbaubar => Ausbauregeln.KannBauen(Ausbauart.Werkstattplatz, Werkstattplaetze);

	/// <summary>
	/// Die Niederlassung hat eine Tankstelle, sobald ihre Groesse ueber 0 l liegt.
	/// </summary>
	public bool HatTankstelle => TankGroesseLiter > 0;

	/// <summary>
	/// Tankstelle ausbaubar - genau wie der Werkstattplatz.
	/// </summary>
	public bool TankstelleAusbaubar => Ausbauregeln.KannBauen(Ausbauart.Tankstelle, HatTankstelle ? 1 : 0);

	/// <summary>
	/// Die Ausbauschrittzahl aller Zaehler zusammen.
	/// </summary>
	public int Ausbauten => Ausbauregeln.Ausbauten(Lkwplaetze, Anhaengerplaetze, Werkstattplaetze, Lagerstufen, HatTankstelle);

	/// <summary>
	/// Die Tankstellenzeile.
	/// </summary>
	public string Tanktext => Tankstellenregeln.Tanktext(TankGroesseLiter, TankLiter);

	/// <summary>
	/// Bestellbares Diesel bis zum Behaelterrand.
	/// </summary>
	public int BestellbareLiter => Tankstellenregeln.Bestellbar(TankGroesseLiter, TankLiter, 5000);

	/// <summary>Der Behaelter nimmt nichts mehr auf - ab 500 l bestellbar.</summary>
	public bool TankVoll => HatTankstelle && BestellbareLiter < 500;

	/// <summary>
	/// LKW und Auflieger in einer Liste.
	/// </summary>
	public Fahrzeugzeile[] AlleFahrzeuge => (Lkws ?? System.Array.Empty<Fahrzeugzeile>()).Concat(Anhaengerliste ?? System.Array.Empty<Fahrzeugzeile>()).ToArray();

	/// <summary>
	/// Kurzname des Spiels: ATS oder ETS2.
	///<see cref="Spiel"/> bleibt die Protokollzahl.
	/// </summary>
	public string SpielKurz => Spiel == 1 ? "ATS" : "ETS2";

	/// <summary>
	/// Ort mit Land dahinter.
	/// </summary>
	public string Ort => string.IsNullOrEmpty(Land) ? Stadtanzeige.Name(Stadt) : Stadtanzeige.Name(Stadt) + ", " + Land;

	/// <summary>
	/// Without a company only the city name is shown. Otherwise the city and company are joined
	/// with " · ".
	/// </summary>
	public string Anzeige => string.IsNullOrEmpty(Firma) ? Stadtanzeige.Name(Stadt) : Stadtanzeige.Name(Stadt) + " · " + Firma;

	/// <summary>
	/// LKW und Auflieger je für sich.
	/// </summary>
	public string Belegung => Anzeigetext.Text("{0} von {1} LKW · {2} von {3} Anhänger", Lkw, Lkwplaetze, Anhaenger, Anhaengerplaetze);

	/// <summary>
	/// Voll - LKW allein genuegt.
	/// </summary>
	public bool Voll => Lkw >= Lkwplaetze;
	/// <summary>
	/// Lkw and Anhaenger are the passed counters, not the vehicle lists, so Leer can be true while
	/// Lkws still holds entries.
	/// </summary>
	public bool Leer => Lkw == 0 && Anhaenger == 0;

	/// <summary>
	/// Gekauft is converted to local time before formatting, so the shown day can differ from the
	/// stored UTC day around midnight.
	/// </summary>
	public string GekauftText => Anzeigetext.Text("seit {0:dd.MM.yyyy}", Gekauft.ToLocalTime());
}
