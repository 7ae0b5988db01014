/*
 * Display records and helpers that format UTC instants as local dd.MM.yyyy dates.
 */
using MibeNix.Contracts.Companies;
using System;

namespace MibeNix.ViewModels;

public sealed record Schluesselfeld(string Name, string Wert);

public sealed record Paketwahl(OverlayPaket Paket, string Name);

public sealed record Anlasswahl(Geschenkanlass Anlass, string Name);

public static class Schluesseltage
{
    /// <summary>
    /// SpecifyKind forces the input to count as UTC whatever its Kind before converting to local
    /// time.
    /// </summary>
    public static string Tag(DateTime utc)
        => $"{DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}";

    /// <summary>
    /// Yields a date only for an end strictly after now; a missing or past end gives null.
    /// </summary>
    public static string? Laeuftbis(DateTime? bisUtc, DateTime jetztUtc)
        => bisUtc is { } ende && ende > jetztUtc ? Tag(ende) : null;
}
