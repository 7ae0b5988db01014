namespace MibeNix.Contracts.Companies;

/// <summary>
/// Kurzübersicht einer Firma.
/// </summary>
public sealed record CompanySummary(
    int Id,
    string Name,
    string Tag,
    string Description,
    int MemberCount,
    bool AcceptsApplications,
    string? LogoUrl = null,
    Firmenart Art = Firmenart.Spedition);
