namespace MibeNix.Contracts.Dispo
{
    /// <summary>
    /// Eine angelegte Leerfahrt. Sie hat <em>keine</em> Fracht und kein Gewicht.
    /// </summary>
    /// <param name="Id">Datenbank-ID des Datensatzes.</param>
    /// <param name="AnhaengerId">Hängerschlüssel.</param>
    /// <param name="FahrerId">Schlüssel des Fahrers.</param>
    /// <param name="Fahrer">Lesbarer Fahrername.</param>
    /// <param name="Spiel">Spiel (0 = EDS, 1 = ATS).</param>
    /// <param name="Kettenstelle">Reihenfolge innerhalb einer Leerfahrtenkette.</param>
    /// <param name="VonStadt">Start-Stadt.</param>
    /// <param name="VonFirma">Menschenlesbarer Firmenname am Start.</param>
    /// <param name="NachStadt">Ziel-Stadt.</param>
    /// <param name="NachFirma">Menschenlesbarer Firmenname am Ziel.</param>
    /// <param name="Begonnen">Gibt an, ob die Leerfahrt bereits begonnen wurde.</param>
    /// <param name="Vermerk">Freier Notiztext. Leer, sofern nicht gesetzt.</param>
    /// <param name="Km">Gefahrene Strecke oder <c>null</c>, sofern unbekannt.</param>
    public sealed record Dispoleerfahrt(
        int Id,
        int AnhaengerId,
        int FahrerId,
        string Fahrer,
        int Spiel,
        long Kettenstelle,
        string VonStadt,
        string VonFirma,
        string NachStadt,
        string NachFirma,
        bool Begonnen,
        string Vermerk = "",
        int? Km = null)
    {
        /// <summary>
        /// Bildet diese Leerfahrt als <see cref="Etappe"/> der Art
        /// <see cref="Etappenart.LeerZurueck"/> ab, ohne Gewicht.
        /// </summary>
        public Etappe AlsEtappe() => new Etappe(
            Id, 0, Etappenart.LeerZurueck, VonStadt, NachStadt, 0m, false,
            VonFirma, NachFirma, Km, Vermerk, FahrerId, Fahrer, false, Kettenstelle, Begonnen);
    }
}
