namespace MibeNix.ViewModels;

/// <summary>Ein wählbares Paket des Geschenk-Schlüssel-Blatts.</summary>
public sealed record Paketwahl(Contracts.Companies.OverlayPaket Paket, string Name);

/// <summary>Ein wählbarer Anlass des Geschenk-Schlüssel-Blatts.</summary>
public sealed record Anlasswahl(Contracts.Companies.Geschenkanlass Anlass, string Name);
