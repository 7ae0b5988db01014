using MibeNix.Contracts.Telemetrie;
using MibeNix.Fahrt;

namespace MibeNix.Uebergang;

/// <summary>Die <see cref="AltBruecke"/> als Fahrerquelle: die Fahrer der alten Fassung, in Fahrerstände gewandelt.</summary>
public sealed class AlteFahrerquelle : IFahrerquelle
{
	private readonly AltBruecke _bruecke;

	public AlteFahrerquelle(AltBruecke bruecke)
	{
		_bruecke = bruecke;
		_bruecke.FahrerGeaendert += fahrer => Geaendert?.Invoke(fahrer.Select(f => f.AlsStand()).ToArray());
	}

	/// <summary>Die neue Quelle geht vor.</summary>
	public bool Vorrangig => false;

	public IReadOnlyList<FahrerStand> Bekannt => _bruecke.Bekannt.Select(f => f.AlsStand()).ToArray();

	public event Action<IReadOnlyList<FahrerStand>>? Geaendert;

	/// <summary>Die alte Brücke kennt nur Fahrer einer Spedition; ohne Spedition startet sie nicht.</summary>
	public Task StarteAsync(Fahrtnutzer nutzer) =>
		nutzer.SpeditionId is int spedition ? _bruecke.StarteAsync(spedition) : Task.CompletedTask;

	public Task MeldeAsync(TelemetrieStand stand, Fahrtnutzer nutzer) =>
		_bruecke.MeldeAsync(stand, nutzer.Id, nutzer.Name, nutzer.AvatarUrl);
}
