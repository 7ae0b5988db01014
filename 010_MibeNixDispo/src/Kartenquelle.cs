/*
 * Exposes a Kartendienst as an IKartenquelle: it passes the map choice straight through, and
 * reduces a fetched view to its layout.
 */
using System.Threading.Tasks;
using MibeNix.Contracts.Karte;
using MibeNix.Services;

namespace MibeNix.Dispo;

public sealed class Kartenquelle : IKartenquelle
{
	private readonly Kartendienst kartendienst;

	public Kartenquelle(Kartendienst dienst) => kartendienst = dienst;

	public Kartenwahl Wahl => kartendienst.Wahl;

	public void Waehle(Kartenwahl wahl) => kartendienst.Waehle(wahl);

	public async Task<Kartenaufbau?> HoleAufbauAsync(string ordner)
	{
		Kartenblatt? inhalt = await kartendienst.HoleAnsichtAsync(ordner);
		// A missing view for the folder yields null rather than throwing.
		return inhalt?.Aufbau;
	}
}
