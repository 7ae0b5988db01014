namespace MibeNix.Contracts.Companies;

/// <summary>
/// Trägt die Entscheidung über die Weitergabe ans Handy ein.
/// <para>
/// Sie gilt nur für die Handy-App.
/// </para>
/// </summary>
/// <param name="Textversion">{Handyregeln.AktuelleTextversion}</param>
/// <param name="ErklaerungGeoeffnet">
/// Wahr, sobald der Nutzer die Erklärung gesehen hat.
/// </param>
public sealed record Handykaufwunsch(
    string Textversion,
    bool   ErklaerungGeoeffnet);
