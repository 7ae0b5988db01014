using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Auth;

  /// <summary>
  /// Profil des aktuell angemeldeten Nutzers. CompanyTag ist der [TAG] fuer
  /// Name-Tag und Status-Bar; ist CompanyId null, ist der Nutzer als Freischaffender
  /// noch keiner Firma zugeordnet.
  ///
  /// Die Firmen-Spalten beschreiben den AKTIVEN Ansichtskontext (Fahrer-Prinzip §3): bei einer
  /// Konzerntochter eine Firma, bei einer Konzernmutter leer (Firmenart.Konzern). Die tatsaechliche
  /// Zugehoerigkeit liegt in Firmenart + die beiden eigenen Betriebe (SpeditionId/BusunternehmenId).
  /// </summary>
  public sealed record SessionUser(
      int Id,
      string DisplayName,
      string SteamId,
      string AvatarUrl,
      int? CompanyId,
      int? RoleId,
      string Language,
      bool TtsEnabled,
      long Permissions,
      string RoleName,
      bool IsOwner,
      bool NeedsOnboarding,
      string? CompanyTag = null,
      string? CompanyName = null,
      Systemrolle Systemrolle = Systemrolle.Keine,
      bool Zweitfenster = false,
      Firmenart Firmenart = Firmenart.Spedition,
      int? SpeditionId = null,
      string? SpeditionName = null,
      int? BusunternehmenId = null,
      string? BusunternehmenName = null)
  {
      /// <summary>Der aktive Kontext gehoert zu einem Busunternehmen.</summary>
      public bool ImBusunternehmen => CompanyId.HasValue && Firmenart == Firmenart.Busunternehmen;

      /// <summary>Beide eigenen Betriebe haengen am Konto: der Kontext laesst sich umschalten.</summary>
      public bool KannUmschalten => SpeditionId.HasValue && BusunternehmenId.HasValue;

      /// <summary>Adminpanel-Zugang nach Systemrolle.</summary>
      public bool DarfInsAdminpanel => Systemrollen.DarfInsAdminpanel(Systemrolle);

      /// <summary>Name samt Firmen-Tag.</summary>
      public string Anzeigename =>
          string.IsNullOrWhiteSpace(CompanyTag) ? DisplayName : $"[{CompanyTag}] {DisplayName}";
  }
