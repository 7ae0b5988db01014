namespace MibeNix.Ansage
{
    /// <summary>
    /// Was der Ansager aus den Einstellungen braucht – und nicht mehr.
    /// </summary>
    public interface IAnsageregeln
    {
        /// <summary>
        /// When false, nothing is spoken at all.
        /// </summary>
        bool An { get; }
        /// <summary>
        /// A language prefix such as "de"; empty means no preference.
        /// </summary>
        string Sprache { get; }
        Ansagestimme Stimme { get; }
        int Lautstaerke { get; }
    }
}
