using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Ziele
{
    /// <summary>Ein Platz auf der Tafel der Sammlung.</summary>
    /// <param name="Platz">Der Platz, von 1 an.</param>
    /// <param name="Name">Der Name, wie er auch sonst gezeigt wird.</param>
    /// <param name="Km">Die gefahrenen Kilometer.</param>
    /// <param name="Betrag">Der Beitrag.</param>
    /// <param name="Anteil">Anteil am Spitzenwert, 0 bis 1, für den Strich hinter der Zahl.</param>
    /// <param name="IchSelbst">Ob das die eigene Zeile ist, für die Hervorhebung.</param>
    /// <param name="InKilometern">Ob das Ziel in Kilometern gerechnet wird; dann verschwindet der Beitrag.</param>
    /// <param name="Zeichen">Das Zeichen der Einheit des Beitrags.</param>
    public sealed record Zielrang(
        int Platz,
        string Name,
        decimal Km,
        decimal Betrag,
        double Anteil,
        bool IchSelbst,
        bool InKilometern,
        string Zeichen)
    {
        /// <summary>Der Platz als Text.</summary>
        public string Platztext => $"{Platz}";

        /// <summary>Die Kilometer mit Einheit.</summary>
        public string Kilometertext => Anzeigetext.Text("{0:N0} km", Km);

        /// <summary>Der Beitrag mit Einheit, aber nur dort, wo der Beitrag für den Rang etwas hergibt.</summary>
        public string Betragtext => InKilometern ? "" : $"{Betrag:N0} {Zeichen}";
    }
}
