namespace MibeNix.Contracts.Companies;

/// <summary>Die Stufe einer Ankündigung; die Zahl wird so gespeichert.</summary>
public enum Ankuendigungsstufe
{
    Hinweis,
    Wichtig,
    Wartung,
    Fix,
    Changelog,
    Dringend,
    Warnung,
    Info,
    Normal = Hinweis,
    Information = Hinweis,
}
