namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ob die Spedition für den eigenen LKW des Fahrers per Tankkarte den
/// Sprit zahlt.
/// </summary>
public sealed record Tankkartenwunsch(bool An);

/// <summary>
/// Absender und Texte rund um die Tankkarte.
/// </summary>
public static class Tankkartenregeln
{
    /// <summary>
    /// Shown as the sender of fuel payments on the account statement.
    /// </summary>
    public const string Absender = "Tankstelle";

    /// <summary>Der Verwendungszweck der Zahlung. Ohne Stadt steht er
    /// immer noch auf dem Kontoauszug, mit Stadt erkennt der Fahrer
    /// den Kauf.</summary>
    public static string Bezug(string name, string stadt) =>
        string.IsNullOrWhiteSpace(stadt)
            ? "Sprit eigener LKW " + name
            : "Sprit eigener LKW " + name + ", ab " + stadt;

    /// <summary>
    /// Der Satz, der auf der Tankseite unter dem Schalter steht.
    /// </summary>
    public static string Hinweis =>
        Anzeigetext.Text(
            "Nur für den eigenen LKW: Mit Tankkarte zahlt die Spedition " +
            "den Sprit. Ohne zahlt ihn der Fahrer selbst und setzt ihn von " +
            "der Steuer ab.");
}
