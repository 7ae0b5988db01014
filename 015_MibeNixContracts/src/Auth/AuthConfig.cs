/*
 * Immutable record carrying the terms version, the language list and the display-name length
 * bounds.
 */
namespace MibeNix.Contracts.Auth;

  public sealed record AuthConfig(
      string TermsVersion,
      string[] Languages,
      int DisplayNameMinLength,
      int DisplayNameMaxLength
  );
