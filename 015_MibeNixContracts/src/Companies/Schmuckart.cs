namespace MibeNix.Contracts.Companies;

/// <summary>Die Art eines Schmuckstücks im Profil.</summary>
public enum Schmuckart
{
    Rahmen,
    Effekt,
    Titel,

    Ohr = Rahmen,
    Kette = Effekt,
}
