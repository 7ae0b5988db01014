namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Ein einzelner Wartungs- oder Schadenposten eines Werkstattauftrags.
///
/// <para>Ein Posten hat eine Art (<see cref="Werkstattpostenart"/>), eine Dauer in
/// Stunden, Kosten, einen Erledigt-Status und – für Schadenposten – die Id der
/// angehängten Schadenmeldung.</para>
/// </summary>
/// <remarks>
/// Kosten von 0 oder weniger stehen für ein Teil aus dem Lager.
/// Mitbestellt (<see cref="Mitbestellt"/>) kennzeichnet einen Posten, dessen Teil
/// mitbestellt wurde; die Kosten werden dann mit diesem Hinweis angezeigt.
/// </remarks>
public sealed record Werkstattposten(
    int Id,
    Werkstattpostenart Art,
    string Name,
    int Stunden,
    decimal Kosten,
    bool Erledigt,
    Ersatzteil? Teil = null,
    int? SchadenId = null,
    float Anteil = 0f,
    bool Mitbestellt = false)
{
    /// <summary>Das Bild des Postens – das Bild des Teils, sonst das Bild der Art.</summary>
    public string Bild => Teil is { } teil
        ? Ersatzteilkatalog.Art(teil).Bild
        : Werkstattauftragsregeln.Bild(Art);

    /// <summary>Ob der Posten ein Bild hat.</summary>
    public bool HatBild => Bild.Length > 0;

    /// <summary>Die Dauer in lesbarer Form.</summary>
    public string Stundentext => Werkstattauftragsregeln.Stundentext(Stunden);

    /// <summary>Die Kosten in lesbarer Form; ein Teil aus dem Lager kostet 0.</summary>
    public string Kostentext => Kosten <= 0
        ? Anzeigetext.Text("Teil aus dem Lager")
        : Mitbestellt
            ? Anzeigetext.Text("{0:N0} (Teil mitbestellt)", Kosten)
            : Kosten.ToString("N0");
}
