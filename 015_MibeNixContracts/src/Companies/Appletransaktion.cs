namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine gekaufte Transaktion {Applekaufwunsch.SignierteTransaktion}.
/// </summary>
/// <param name="UrsprungsId">Die Kennung der ursprünglichen Transaktion.</param>
/// <param name="KontoToken">
/// Das Konto, zu dem der Kauf gehört.
/// </param>
/// <param name="Umgebung">Wo der Kauf stattfand.</param>
/// <param name="WiderrufenAm">
/// Leer, solange der Kauf gilt. Sonst zählt der Kauf nicht mehr
/// {Applekaufregeln.Beanstandung}.
/// </param>
public sealed record Appletransaktion(
    string    BundleId,
    string    ProduktId,
    string    TransaktionsId,
    string    UrsprungsId,
    Guid?     KontoToken,
    string    Umgebung,
    DateTime  GekauftAm,
    DateTime? WiderrufenAm)
{
    /// <summary>
    /// Ob der Kauf aus Apples Prüfumgebung kommt.
    /// </summary>
    public bool IstTest => Umgebung == Applekaufregeln.Testumgebung;
}
