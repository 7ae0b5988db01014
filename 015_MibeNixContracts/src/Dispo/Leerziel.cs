namespace MibeNix.Contracts.Dispo
{
    /// <summary>
    /// Ein Eintrag der Leerfahrt-Zielauswahl:
    /// entweder eine Niederlassung (<see cref="IstNiederlassung"/> = <see langword="true"/>)
    /// oder ein Auftrag (<see cref="IstNiederlassung"/> = <see langword="false"/>,
    /// <see cref="Auftrag"/> gesetzt).
    /// </summary>
    /// <param name="Stadt">Stadtname.</param>
    /// <param name="Firma">Menschenlesbarer Firmen- bzw. Ortsname.</param>
    /// <param name="IstNiederlassung">Gibt an, ob der Eintrag eine Niederlassung ist.</param>
    /// <param name="Waehlbar">Gibt an, ob der Eintrag ausgewählt werden kann.</param>
    /// <param name="Hinweis">Freier Anzeige-Text.</param>
    /// <param name="Auftrag">Der Auftrag, falls <see cref="IstNiederlassung"/> =
    /// <see langword="false"/>; sonst <see langword="null"/>.</param>
    public sealed record Leerziel(
        string Stadt,
        string Firma,
        bool IstNiederlassung,
        bool Waehlbar,
        string Hinweis,
        Fahrauftrag? Auftrag)
    {
        /// <summary>
        /// Ort aus <see cref="Stadt"/> und <see cref="Firma"/>.
        /// </summary>
        public string Ort => Disporegeln.Ort(Stadt, Firma);

        /// <summary>
        /// Anzeige der Art: <c>"Niederlassung"</c> (<see cref="IstNiederlassung"/>),
        /// <c>"Abholung #&lt;id&gt;"</c> bei einem Auftrag, sonst leer.
        /// </summary>
        public string Art => IstNiederlassung ? Anzeigetext.Text("Niederlassung") : (Auftrag is { } a ? Anzeigetext.Text("Abholung #{0}", a.Id) : "");
    }
}
