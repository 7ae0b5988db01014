/*
 * Three sealed positional records hold immutable values with value-based equality and contain no
 * logic.
 */
namespace MibeNix.Oberflaeche.Handy;

public sealed record Applekauf(string Signiert, string Fehler);

public sealed record Appleidentitaet(string Token, string Nonce);

public sealed record Anmeldestufe(int Nummer, string Titel, string Text, bool Hier);
