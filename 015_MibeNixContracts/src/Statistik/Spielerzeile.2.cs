using MibeNix.Contracts.Meldungen;

namespace MibeNix.Contracts.Statistik;

/// <summary>Statistik eines Spielers - beim exakten Namen und gleich beim ersten Ähnlichen.</summary>
public sealed record Spielerzeile(string Name, Trucksims Spiel, Spedition? Spedition, int Fahrten, int Reserven, double KmHeute, double KmWoche, double KmMonat, double KmJahr, System.DateTimeOffset Beigetreten, System.DateTimeOffset? LetzteFahrt);
