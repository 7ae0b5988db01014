/*
 * Fixed list of nine languages, used to check and normalise a language code, with a fallback to
 * "de".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Auth;

  public static class Sprachen
  {
      public static readonly IReadOnlyList<Sprache> Alle =
      [
          new Sprache("de", "Deutsch"),
          new Sprache("en", "English"),
          new Sprache("nl", "Nederlands"),
          new Sprache("pl", "Polski"),
          new Sprache("fr", "Français"),
          new Sprache("es", "Español"),
          new Sprache("it", "Italiano"),
          new Sprache("cs", "Čeština"),
          new Sprache("tr", "Türkçe"),
      ];

      /// <summary>
      /// Case is ignored but whitespace is not, so " DE " fails; null or blank input returns false.
      /// </summary>
      public static bool IstBekannt(string kennung) =>
          !string.IsNullOrWhiteSpace(kennung) && Alle.Any(s => string.Equals(s.Kennung, kennung, StringComparison.OrdinalIgnoreCase));

      /// <summary>
      /// "EN" becomes "en", while "xx" or null becomes "de".
      /// </summary>
      public static string Saeubere(string kennung) =>
          IstBekannt(kennung) ? kennung.Trim().ToLowerInvariant() : "de";
  }
