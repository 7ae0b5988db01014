/*
 * Immutable record carrying one flag, with value-based equality.
 */
namespace MibeNix.Profil;

public sealed record Zustimmung(bool DetailGeoeffnet);
