/*
 * Display rows for XP entries and blocks, each deriving a flag that inverts its boolean.
 */
namespace MibeNix.ViewModels;

public sealed record Xpzeile(string Wann, string Quelle, string Xp, string Grund, string Von, bool Plus)
{
    public bool Minus => !Plus;
}

public sealed record Xpsperrzeile(string Name, string Art, string Grund, bool Geschenk)
{
    public bool Sperre => !Geschenk;
}
