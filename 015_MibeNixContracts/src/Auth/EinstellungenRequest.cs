/*
 * Immutable record pairing a Sprache string with a Sprachausgabe flag.
 */
namespace MibeNix.Contracts.Auth;

  public sealed record EinstellungenRequest(
      string Sprache,
      bool Sprachausgabe
  );
