namespace MibeNix.ViewModels;

/// <summary>Ein Firmenhinweis mit Art, Titel und Text.</summary>
public sealed record Firmenhinweis(string Art, string Titel, string Text)
{
    /// <summary>Die Art ist „rot“.</summary>
    public bool Rot => Art == "rot";

    /// <summary>Die Art ist „gelb“.</summary>
    public bool Gelb => Art == "gelb";

    /// <summary>Die Art ist „gruen“.</summary>
    public bool Gruen => Art == "gruen";
};

/// <summary>Ein wählbarer Firmenchip.</summary>
public sealed record Firmenchip(string Schluessel, string Text, bool Gewaehlt)
{
    /// <summary>Nicht die aktuelle Wahl</summary>
    public bool Ungewaehlt => !Gewaehlt;
};
