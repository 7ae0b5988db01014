namespace MibeNix.Contracts.Companies;

/// <summary>
/// Merkt ein Apple-Konto.
/// </summary>
/// <param name="Token">Die Nummer, die zusammen mit dem Kauf von Apple zurückkommt.</param>
public sealed record Applekonto(Guid Token);
