namespace MibeNix.Contracts.Companies;

public sealed record Shopartikel(Shopprodukt Produkt, string Name, string Laufzeit, int PreisCents, string[] Inhalt, bool Empfohlen = false)
{
    public string Preistext => Shopregeln.Preistext(PreisCents);
    /// <summary>
    /// Every product except the phone app counts as an overlay.
    /// </summary>
    public bool IstOverlay => Produkt != Shopprodukt.HandyApp;

    // Eine Zeile je Bullet, dasselbe Bild im Web und in der App.
    public string Inhalttext => string.Join("\n", Inhalt.Select(zeile => "• " + zeile));

    // Nur Laufzeitpakete haben Monate, alles andere 0. Der Monatspreis ist der
    // gerundete Preis je Monat.
    public int Monate => Shopregeln.Paket(Produkt) is { } paket ? Overlaypakete.Info(paket).Monate : 0;
    public string Monatetext => Monate == 1 ? "1 Monat" : $"{Monate} Monate";
    /// <summary>
    /// Rounded to the nearest cent, with halves going up. For example, 1000 cents over 3 months
    /// gives (1000 + 1) / 3 = 333.
    /// </summary>
    public string Monatspreistext => Monate > 0 ? Shopregeln.Preistext((PreisCents + Monate / 2) / Monate) : "";
}

// Eine Zeile der Vergleichsmatrix: der Text und je Paket ein Zeichen.
public sealed record Shopvergleichszeile(string Text, bool[] Drin)
{
    /// <summary>
    /// One sign per package, in the same order as Drin.
    /// </summary>
    public IReadOnlyList<string> Zeichen => [.. Drin.Select(drin => drin ? "✓" : "nein")];
}

public sealed record Shoplinkwunsch(Shopprodukt? Produkt, int? EmpfaengerId = null);
public sealed record Shopempfaenger(int Id, string Name, string Spedition);
