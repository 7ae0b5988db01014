using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Wo ein Fahrzeug sein Bild hat, nach der Reihenfolge in <see cref="Fahrzeugbild"/>.
/// </summary>
public static class Fahrzeugbildsuche {
	private static readonly ConcurrentDictionary<string, string?> Gefunden = new();

	/// <summary>
	/// Legt Bilder vor dem Zusammenbau an die Hand. Ohne Zuweisung geschieht nichts.
	/// </summary>
	public static Func<IReadOnlyList<object>, Task> LadeVorAsync { get; set; } = _ => Task.CompletedTask;

	/// <summary>Der Pfad zum Bild eines Fahrzeugs oder Kaufangebots, <c>null</c> wenn es keines gibt.</summary>
	public static string? Pfad(object? wert) {
		string? pfad = wert switch {
			Fahrzeugzeile fahrzeug => Suche(fahrzeug.Spiel, fahrzeug.IstAnhaenger, fahrzeug.Marke, fahrzeug.Modell),
			Kauffahrzeug angebot => Suche(angebot.Spiel, angebot.IstAnhaenger, angebot.Marke, angebot.Modell),
			_ => null,
		};
		return pfad;
	}

	/// <remarks>
	/// Ohne Eintrag heisst ohne Bild, auch wenn eines nachgelegt wird, bis der Planer neu gestartet ist.
	/// </remarks>
	private static string? Suche(int spiel, bool anhaenger, string marke, string modell) {
		// The cache key covers game, trailer flag, make and model. A make containing '|' could
		// collide with a model split at another point.
		string schluessel = $"{spiel}|{anhaenger}|{marke}|{modell}";
		if (Gefunden.TryGetValue(schluessel, out string? vorhanden)) {
			return vorhanden;
		}
		string ordner = Path.Combine(
			AppContext.BaseDirectory,
			"Assets",
			"Fahrzeuge",
			Fahrzeugbild.Ordner(spiel, anhaenger).Replace('/', Path.DirectorySeparatorChar)
		);
		// The model-specific file names are tried in the order Fahrzeugbild gives them, and the
		// first one that exists wins. Only when none exists does the fallback to any picture of
		// the make apply.
		string? gefunden = Fahrzeugbild.Dateien(marke, modell)
				.Select(name => Path.Combine(ordner, name))
				.FirstOrDefault(File.Exists)
			?? Markenbild(ordner, marke, anhaenger);
		// A null result is cached as well, so a missing picture is not looked up on disk again.
		Gefunden[schluessel] = gefunden;
		return gefunden;
	}

	/// <summary>
	/// Irgendein Bild der Marke, wenn zum Modell keines da ist, das erste nach dem Dateinamen.
	/// </summary>
	private static string? Markenbild(string ordner, string marke, bool anhaenger) {
		// Trailers and an empty make never get a make fallback.
		if (anhaenger || marke.Trim().Length == 0 || !Directory.Exists(ordner)) {
			return null;
		}
		// The make's file name built with an empty model, plus "_", becomes the prefix for any
		// model of that make.
		string muster = Path.GetFileNameWithoutExtension(Fahrzeugbild.Datei(marke, "")) + "_";
		// Ordinal sorting gives the same pick on every machine, regardless of culture.
		return Directory.EnumerateFiles(ordner, muster + "*.png").OrderBy(datei => datei, StringComparer.Ordinal).FirstOrDefault();
	}
}
