/*
 * A search term qualifies once its trimmed text reaches Mindestlaenge characters; null counts as
 * empty.
 */
namespace MibeNix.Contracts.Companies;

public static class Suchregeln
{
    public const int TrefferJeTabelle = 15;
    public const int Mindestlaenge    = 2;

    public static bool Taugt(string? suche) => (suche ?? "").Trim().Length >= Mindestlaenge;
}
