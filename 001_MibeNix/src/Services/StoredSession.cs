namespace MibeNix.Services;

/// <summary>
/// Eine gespeicherte Anmeldung: die Nummer des Kontos und der Sitzungsschlüssel dazu.
/// </summary>
public sealed record StoredSession(int UserId, string SessionKey);
