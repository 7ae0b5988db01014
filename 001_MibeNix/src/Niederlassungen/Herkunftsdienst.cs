using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;
using MibeNix.Contracts.Companies;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Jede Rückgabe des inneren Dienstes wird mit der Herkunft versehen,
/// die <c>art</c> liefert — vom Client stammt sie nie.
/// Nichts am Inhalt dieser Rückgaben ändert sich — außer der Herkunft.
/// </summary>
internal sealed class Herkunftsdienst : INiederlassungsdienst
{
	/// <summary>
	/// Every call is passed through to this service; only the Herkunft fields of its results are
	/// replaced.
	/// </summary>
	private readonly INiederlassungsdienst Innen;
	/// <summary>
	/// Read again on each marking call, so a change of company type shows up in the next result
	/// without building a new decorator.
	/// </summary>
	private readonly Func<Firmenart> Art;

	public Herkunftsdienst(INiederlassungsdienst innen, Func<Firmenart> art)
	{
		Innen = innen;
		Art = art;
	}

	// --- die Herkunft setzen ---

	private Fahrzeugzeile Merke(Fahrzeugzeile fahrzeug, Firmenart herkunft) => fahrzeug with
	{
		Herkunft = herkunft,
		Werkstattauftrag = fahrzeug.Werkstattauftrag is { } auftrag ? auftrag with { Herkunft = herkunft } : null,
	};

	/// <summary>
	/// Art is read once per row, so a branch and all its trucks, trailers and their workshop orders
	/// always carry the same Herkunft.
	/// </summary>
	private Niederlassungszeile Merke(Niederlassungszeile zeile)
	{
		// One read here keeps the row consistent even if Art changes while the vehicle lists are
		// projected.
		Firmenart herkunft = Art();
		return zeile with
		{
			Herkunft = herkunft,
			Lkws = zeile.Lkws?.Select(fahrzeug => Merke(fahrzeug, herkunft)).ToArray(),
			Anhaengerliste = zeile.Anhaengerliste?.Select(fahrzeug => Merke(fahrzeug, herkunft)).ToArray(),
		};
	}

	/// <summary>
	/// An empty array gives an empty array; a null array from the inner service would throw in
	/// Select.
	/// </summary>
	private Niederlassungszeile[] Merke(Niederlassungszeile[] zeilen)
		=> zeilen.Select(zeile => Merke(zeile)).ToArray();

	/// <summary>
	/// Art is read per vehicle, so in the market two vehicles can carry different Herkunft if Art
	/// changes in between.
	/// </summary>
	private Kauffahrzeug Merke(Kauffahrzeug fahrzeug) => fahrzeug with { Herkunft = Art() };

	private Werkstattauftrag[] Merke(Werkstattauftrag[] auftraege)
	{
		// One read covers the whole list, so all orders returned together share one Herkunft.
		Firmenart herkunft = Art();
		return auftraege.Select(auftrag => auftrag with { Herkunft = herkunft }).ToArray();
	}

	// --- die Rückgaben — die Herkunft wird vor der Rückkehr gesetzt ---

	/// <summary>
	/// Das Blatt eines Slots — nur <see cref="Niederlassungsblatt.Meine"/>
	/// wird mit der Herkunft versehen.
	/// </summary>
	public async Task<Niederlassungsblatt> BlattAsync(int spiel, CancellationToken ct = default)
	{
		// Only Meine is remapped; every other part of the sheet is returned by the inner service
		// as it came.
		Niederlassungsblatt blatt = await Innen.BlattAsync(spiel, ct);
		return blatt with { Meine = Merke(blatt.Meine) };
	}

	/// <summary>Die Firmen einer Stadt — unverändert, ohne Herkunft.</summary>
	public Task<Kauffirma[]> FirmenAsync(int spiel, string stadt, CancellationToken ct = default)
		=> Innen.FirmenAsync(spiel, stadt, ct);

	/// <summary>Kauf und Nachtrag geben das gekaufte Blatt zurück — mit der Herkunft versehen.</summary>

	public async Task<Niederlassungszeile[]> KaufeAsync(int stadtId, string firma, CancellationToken ct = default)
		=> Merke(await Innen.KaufeAsync(stadtId, firma, ct));

	/// <summary>
	/// Like the other state-returning calls, the whole returned branch list is remapped, not just
	/// the row that changed.
	/// </summary>
	public async Task<Niederlassungszeile[]> FirmaNachtragenAsync(int id, string firma,
		CancellationToken ct = default)
		=> Merke(await Innen.FirmaNachtragenAsync(id, firma, ct));

	public async Task<Niederlassungszeile[]> LoeseAufAsync(int id, CancellationToken ct = default)
		=> Merke(await Innen.LoeseAufAsync(id, ct));

	/// <summary>
	/// Der Markt: LKW und Anhänger werden mit der Herkunft versehen, nichts
	/// am Inhalt ändert sich.
	/// </summary>
	public async Task<Fahrzeugmarkt> MarktAsync(int spiel, CancellationToken ct = default)
	{
		// Lkw and Anhaenger are assumed non-null here; a null list would throw in Select.
		Fahrzeugmarkt markt = await Innen.MarktAsync(spiel, ct);
		return markt with
		{
			Lkw = markt.Lkw.Select(zeile => Merke(zeile)).ToArray(),
			Anhaenger = markt.Anhaenger.Select(zeile => Merke(zeile)).ToArray(),
		};
	}

	/// <summary>Die Fahrer — unverändert.</summary>
	public Task<Fahrerwahl[]> FahrerAsync(CancellationToken ct = default)
		=> Innen.FahrerAsync(ct);

	/// <summary>Kauf, Aufnahme, Zuweisung, Verkauf und Umzug geben den Stand zurück — mit der Herkunft versehen.</summary>
	public async Task<Niederlassungszeile[]> FahrzeugKaufenAsync(Fahrzeugkauf kauf, CancellationToken ct = default)
		=> Merke(await Innen.FahrzeugKaufenAsync(kauf, ct));


	/// <summary>
	/// Returns a single vehicle rather than a branch list, so it uses the per-vehicle overload.
	/// </summary>
	public async Task<Kauffahrzeug> LkwAufnehmenAsync(Fahrzeugaufnahme aufnahme, CancellationToken ct = default)
		=> Merke(await Innen.LkwAufnehmenAsync(aufnahme, ct));

	public async Task<Niederlassungszeile[]> ZuweisenAsync(Fahrzeugzuweisung zuweisung,
		CancellationToken ct = default)
		=> Merke(await Innen.ZuweisenAsync(zuweisung, ct));

	public async Task<Niederlassungszeile[]> VerkaufeAsync(Fahrzeugverkauf verkauf, CancellationToken ct = default)
		=> Merke(await Innen.VerkaufeAsync(verkauf, ct));

	public async Task<Niederlassungszeile[]> VerschiebeAsync(Fahrzeugumzug umzug, CancellationToken ct = default)
		=> Merke(await Innen.VerschiebeAsync(umzug, ct));

	public async Task<Niederlassungszeile[]> LoeseMieteAbAsync(Mietabloese abloese, CancellationToken ct = default)
		=> Merke(await Innen.LoeseMieteAbAsync(abloese, ct));

	public async Task<Niederlassungszeile[]> AusbauenAsync(Ausbauwunsch wunsch, CancellationToken ct = default)
		=> Merke(await Innen.AusbauenAsync(wunsch, ct));

	public async Task<Niederlassungszeile[]> DieselBestellenAsync(Dieselbestellung bestellung,
		CancellationToken ct = default)
		=> Merke(await Innen.DieselBestellenAsync(bestellung, ct));

	public async Task<Niederlassungszeile[]> WerkstattAsync(Werkstattwunsch wunsch, CancellationToken ct = default)
		=> Merke(await Innen.WerkstattAsync(wunsch, ct));

	/// <summary>Die Werkstattverwaltung — die Herkunft wird auch dort gesetzt.</summary>
	public async Task<Werkstattauftrag[]> WerkstattauftraegeAsync(CancellationToken ct = default)
		=> Merke(await Innen.WerkstattauftraegeAsync(ct));

	public async Task<Niederlassungszeile[]> WerkstattauftragErteilenAsync(Werkstattauftragswunsch wunsch,
		CancellationToken ct = default)
		=> Merke(await Innen.WerkstattauftragErteilenAsync(wunsch, ct));

	/// <summary>
	/// Taking over or cancelling an order returns the order list, which is remapped the same way as
	/// WerkstattauftraegeAsync.
	/// </summary>
	public async Task<Werkstattauftrag[]> WerkstattauftragUebernehmenAsync(int id, CancellationToken ct = default)
		=> Merke(await Innen.WerkstattauftragUebernehmenAsync(id, ct));

	public async Task<Werkstattauftrag[]> WerkstattauftragAbbrechenAsync(int id, CancellationToken ct = default)
		=> Merke(await Innen.WerkstattauftragAbbrechenAsync(id, ct));
}
