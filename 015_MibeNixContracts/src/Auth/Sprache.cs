/*
 * Immutable record pairing a language code (Kennung) with its display name.
 */
namespace MibeNix.Contracts.Auth;

  public sealed record Sprache(string Kennung, string Name);
