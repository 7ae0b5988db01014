namespace MibeNix.Contracts.Updates;

/// <summary>
/// REQ-UPD-007: Die Paketliste eines Updates: seine Version und die Dateien, gegen
/// die ein Update prueft.
/// </summary>
public sealed record Paketliste(string Version, IReadOnlyList<Paketdatei> Dateien)
{
    /// <summary>
    /// The sum covers every listed file, not just the ones that differ from the device.
    /// </summary>
    public long Gesamtgroesse => Dateien.Sum(datei => datei.Groesse);
}
