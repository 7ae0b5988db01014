namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein zusammengefasster Eintrag im Prüflogbuch eines Kontos.
/// </summary>
public sealed class Aktenlog
{
    /// <summary>Wie oft es vorgekommen ist.</summary>
    public int Anzahl { get; init; }
    public DateTime Zuletzt { get; init; }

    /// <summary>Die Zeile, wie sie am Konto steht.</summary>
    public string Zeile => Anzahl == 1 ? $"{Bereich} · {Aktion} · 1 Mal" : $"{Bereich} · {Aktion} · {Anzahl} Mal";
    public string Bereich { get; init; } = "";
    public string Aktion { get; init; } = "";
}
