namespace MibeNix.Contracts.Karte;

/// <summary>Was im Landesband des Kennzeichens steht.</summary>
public enum Bandart
{
    EuSterne,
    Flagge,
    NurZeichen,
    Keines,
    Sternenkreis = EuSterne,
}

/// <summary>Auf welcher Seite des Schilds das Band sitzt.</summary>
public enum Bandseite { Links, Rechts }
