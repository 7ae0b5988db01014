namespace MibeNix.Contracts.Dispo
{
    /// <summary>
    /// Bündelt die Eingaben zum Anlegen einer Leerfahrt: Hänger, Fahrer und Zielort.
    /// </summary>
    /// <param name="AnhaengerId">Hängerschlüssel.</param>
    /// <param name="FahrerId">Schlüssel des Fahrers.</param>
    /// <param name="NachStadt">Ziel-Stadt.</param>
    /// <param name="NachFirma">Menschenlesbarer Firmenname der Ziel-Niederlassung.</param>
    public sealed record Leerfahrtwunsch(
        int AnhaengerId,
        int FahrerId,
        string NachStadt,
        string NachFirma);
}
