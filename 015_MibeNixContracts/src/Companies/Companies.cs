/*
 * Immutable request and response records for companies: creating one (Firmenart defaults to
 * Spedition), changing its Firmenart, applying, leaving, and listing applications from either the
 * applicant's or the company's side.
 */
using System;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Companies;

// ------------------------------ Firmen ------------------------------

public sealed record CreateCompanyRequest(string Name, string Tag, string Description, Firmenart Art = Firmenart.Spedition);

/// <summary>
/// Ändert die Firmenart einer bestehenden Firma.
/// </summary>
public sealed record Firmenwechsel(Firmenart Art);

// ------------------------------ Bewerbungen ------------------------------

public sealed record ApplyRequest(int CompanyId, string Message);
/// <summary>
/// Unlike ApplyRequest, it has no CompanyId.
/// </summary>
public sealed record LeaveCompanyRequest(string Message); // Austrittsmitteilung

/// <summary>
/// Mirrors IncomingApplication, but names the company rather than the applicant.
/// </summary>
public sealed record MyApplication(
    int Id,
    int CompanyId,
    string CompanyName,
    string Message,
    ApplicationState State,
    DateTime CreatedAt);

/// <summary>Eingehende Bewerbung für den Vorstand, inkl. Bewerber-Profil (Avatar und Bewertungen).</summary>
public sealed record IncomingApplication(
    int Id,
    int UserId,
    string ApplicantName,
    string? ApplicantAvatarUrl,
    string Message,
    ApplicationState State,
    DateTime CreatedAt)
{
    /// <summary>
    /// Not a constructor parameter, so it stays null unless set with an initializer, as in new
    /// IncomingApplication(...) { Bewertung = b }.
    /// </summary>
    public Fahrerbewertung? Bewertung { get; init; }
}
