namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Eine noch offene Fahrt des aktiven Auftrags: ihre Art, Start und Ziel samt Firma, die Tonnen und die Fracht.
/// </summary>
public sealed record Planfahrt(Etappenart Art, string Von, string VonFirma, string Nach, string NachFirma, decimal Tonnen, string Fracht)
{
    /// <summary>Ob die Fahrt eine Beladefahrt ist.</summary>
    public bool Beladen => Art == Etappenart.Beladen;
}
