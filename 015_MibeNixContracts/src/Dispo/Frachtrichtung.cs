namespace MibeNix.Contracts.Dispo;

/// <summary>Die Richtung einer <see cref="Frachtzuordnung"/>.</summary>
public static class Frachtrichtung
{
    public const int Versand = Rueckfrachtregeln.Verlaedt;
    public const int Annahme = Rueckfrachtregeln.NimmtAn;
}
