using MibeNix.Contracts.Jobs;

namespace MibeNix.Bausteine;

/// <summary>Die Auskunft der Flaggen je Spiel und Stadt; ohne Nachschlag gilt
/// "no_flag".</summary>
public static class Flaggenquelle
{
	public static Func<SpielArt, string, string>? Nachschlag { get; set; }

	public static event Action? Bereit;

	public static void MeldeBereit() => Bereit?.Invoke();

	/// <summary>
	/// Without a lookup, or when it returns null, the result is "no_flag".
	/// </summary>
	public static string Flagge(SpielArt spiel, string stadt)
		=> Nachschlag?.Invoke(spiel, stadt) ?? "no_flag";
}
