namespace MibeNix.Contracts.Jobs;

using System;

/// <summary>
/// Die Kennung einer Spielmeldung: eine GUID in der Schreibform „D“.
/// </summary>
public static class Ereigniskennung
{
    /// <summary>
    /// Eine neue Kennung als GUID in der Form, die <see cref="Ereigniskennung.Pruefe"/> annimmt.
    /// </summary>
    public static string Neu() => Guid.NewGuid().ToString("D");

    /// <summary>
    /// Die Kennung in der Schreibform der Prüfung, oder <c>null</c>, wenn sie keine ist: sechsunddreißig Zeichen im Format „D“ und nicht die leere GUID. Heraus kommt die kleingeschriebene Form.
    /// </summary>
    public static string? Pruefe(string? kennung)
    {
        // The length check rejects the braced and parenthesised forms before parsing; the empty
        // GUID is refused as well. Because the result is re-formatted, upper-case input comes back
        // lowercased.
        Guid wert;
        return kennung is null || kennung.Length != 36 || !Guid.TryParseExact(kennung, "D", out wert) || wert == Guid.Empty
            ? null
            : wert.ToString("D");
    }
}
