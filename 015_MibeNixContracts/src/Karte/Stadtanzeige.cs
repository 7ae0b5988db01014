using System.Linq;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Karte;

/// <summary>
/// Zeigt einen Stadtnamen so, wie der Spieler ihn in seiner Sprache erwartet: auf Deutsch
/// (Warschau statt Warszawa, Lissabon statt Lisboa) oder in der Schreibweise der Karte.
/// Die Stadtdaten selbst werden nicht angetastet.
/// </summary>
public static class Stadtanzeige
{
    // Trennt die Halte einer Strecke, damit jede einzelne Stadt herauszulesen bleibt.
    private const string Pfeil = " → ";

    /// <summary>
    /// In welcher Sprache der Spieler gerade spielt.
    /// Solange nichts eingesetzt ist, erscheint der Name, wie er in den Daten steht.
    /// </summary>
    public static Func<bool>? Deutsch { get; set; }

    /// <summary>
    /// Der Name, wie er gezeigt wird — nach den Spracheinstellungen übersetzt oder nicht.
    /// </summary>
    public static string Name(string? stadt)
    {
        // A null city becomes the empty string, so callers always get a string back.
        var name = stadt ?? "";
        // The language is asked on every call, so a switch in the settings shows up without a
        // restart; with no delegate set, the data name is returned untranslated.
        return Deutsch is { } wähleSprache ? Fuer(name, wähleSprache()) : name;
    }

    /// <summary>
    /// Die Schreibweise einer Stadt in der gewünschten Sprache; unbekannte Namen bleiben, wie sie
    /// sind, damit ein neuer Ort nicht leer auf dem Menü steht.
    /// </summary>
    public static string Fuer(string? stadt, bool deutsch)
    {
        // The German side looks the name up in the reverse table, the map side in the forward
        // table; a name already in the wanted spelling is not found and falls through to the
        // input.
        var name = deutsch ? Stadtnamen.Deutschname(stadt) : Stadtnamen.Kartenname(stadt);
        return name ?? stadt;
    }

    /// <summary>
    /// Eine Strecke, jeder Halt darin in der Schreibweise, in der er gezeigt wird.
    /// </summary>
    public static string Strecke(string? strecke)
    {
        // Splits on the same arrow it joins with, so a route of three stops yields three stops
        // again; a null route becomes one empty stop.
        return string.Join(Pfeil, (strecke ?? "").Split(Pfeil).Select(Halt));
    }

    /// <summary>
    /// Meint ein eingegebener Suchtext diese Stadt? Angezeigt wird der übersetzte Name, getippt
    /// werden darf auch der Datenname; beide treffen.
    /// </summary>
    public static bool Trifft(string? stadt, string wort)
    {
        // The raw data name is checked first, so typing "Warszawa" still finds a stop shown as
        // "Warschau".
        return (stadt ?? "").Contains(wort, StringComparison.CurrentCultureIgnoreCase)
            || Name(stadt).Contains(wort, StringComparison.CurrentCultureIgnoreCase);
    }

    private static string Halt(string halt)
    {
        // Was vor dem letzten Komma steht, bleibt erhalten; nur der Ort dahinter bekommt seine Schreibweise.
        var komma = halt.LastIndexOf(", ", StringComparison.Ordinal);
        // For "Lager 3, Wilna" the prefix "Lager 3, " stays as is and only "Wilna" is translated;
        // with no comma the whole stop is translated.
        return komma >= 0 ? halt[..(komma + 2)] + Name(halt[(komma + 2)..]) : Name(halt);
    }
}
