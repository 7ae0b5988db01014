using System;

namespace MibeNix.Contracts.Updates;

/// <summary>
/// Die Entscheidung darüber, ob ein Update anzubieten ist.
/// Hier steht sie einmal; beide Stellen rufen sie.
/// </summary>
public static class Updateregeln
{
	/// <summary>
	/// Fast alle Fassungen führen vier Bausteine, die eine lassen den letzten offen.
	/// Fehlt auch der dritte, ist <see cref="Version.Build"/> <c>-1</c>; dann zählt <c>0</c>.
	/// Ohne Anpassung meldet <c>1.4.2</c> ein Update, weil es älter ist als das gemerkte
	/// <c>1.4.2.0</c>.
	/// </summary>
	public static Version Dreistellig(this Version fassung)
		=> new Version(fassung.Major, fassung.Minor, Math.Max(fassung.Build, 0));

	/// <summary>
	/// Eine neuere Versionsnummer behält Vorrang. Der Stand entscheidet nur zwischen Fassungen
	/// gleicher Nummer.
	/// </summary>
	/// <param name="bekannt">
	/// Der Stand, den die Geschichte als angewendet kennt; leer, solange sie das noch nicht weiß.
	/// </param>
	public static Updatelage Beurteile(Version angeboten, Version eigene, string? stand, string? bekannt)
	{
		var angeboteneFassung = Dreistellig(angeboten);
		var eigeneFassung = Dreistellig(eigene);

		// A higher number wins before the stand is looked at; a lower offered number never reports
		// anything.
		if (angeboteneFassung > eigeneFassung)
		{
			return Updatelage.NeuereVersion;
		}

		if (angeboteneFassung < eigeneFassung)
		{
			return Updatelage.Nichts;
		}

		// Gleiche Nummer: erst der Stand zeigt, ob sich etwas geändert hat.
		if (stand is null or { Length: 0 })
		{
			return Updatelage.Nichts;
		}

		// With a stand but nothing remembered yet, the result asks to store the stand first rather
		// than to update, so a first run offers no update.
		if (bekannt is not { Length: > 0 })
		{
			return Updatelage.ErstMerken;
		}

		// Stands compare ignoring case, so "AB12" and "ab12" count as the same build.
		return string.Equals(bekannt, stand, StringComparison.OrdinalIgnoreCase)
			? Updatelage.Nichts
			: Updatelage.NeuerStand;
	}
}
