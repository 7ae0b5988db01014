namespace MibeNix.Contracts.Companies;

/// <summary>Speditionsgründung angefragt.</summary>
public sealed record Speditionsgrund(string Grund);

/// <summary>Adminrollenwahl angefragt.</summary>
public sealed record Adminrollenwahl(int RolleId);

/// <summary>Inhaberwahl angefragt.</summary>
public sealed record Inhaberwahl(int UserId);

/// <summary>Auflösewunsch angefragt.</summary>
public sealed record Aufloesewunsch(string Name, string Grund);

/// <summary>Teamkassenbuchung angefragt.</summary>
public sealed record Teambuchung(long Cents, bool Ats, string Grund);
