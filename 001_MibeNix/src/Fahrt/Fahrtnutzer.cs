namespace MibeNix.Fahrt;

/// <summary>Wer an dieser Fahrt hängt.</summary>
/// <param name="Id">Nummer des Nutzers.</param>
/// <param name="Name">Anzeigename des Nutzers.</param>
/// <param name="AvatarUrl">Adresse des Profilbilds.</param>
/// <param name="SpeditionId">Nummer der eigenen Spedition (<see langword="null"/> für alles andere).</param>
public sealed record Fahrtnutzer(int Id, string Name, string AvatarUrl, int? SpeditionId);
