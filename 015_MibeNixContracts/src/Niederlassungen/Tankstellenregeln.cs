using System;
using System.Linq;

namespace MibeNix.Contracts.Niederlassungen;

/// <summary>Der Diesel-Tank jeder Niederlassung: Größe, Preis und wie viel noch bestellt werden kann.</summary>
public static class Tankstellenregeln
{
    /// <summary>Fassungsvermögen, in Litern.</summary>
    public const int TankGroesseLiter = 20000;

    /// <summary>Schrittweite einer Bestellung, in Litern.</summary>
    public const int BestellschrittLiter = 5000;

    /// <summary>Kleinste Bestellmenge, in Litern.</summary>
    public const int MindestbestellungLiter = 500;

    /// <summary>Grundpreis je Liter in Euro.</summary>
    public const decimal GrosshandelEuro = 1.12m;

    /// <summary>Grundpreis je Liter in Dollar.</summary>
    public const decimal GrosshandelDollar = 0.80m;

    /// <summary>Größte Abweichung vom Grundpreis, als Anteil.</summary>
    public const decimal Tagesschwankung = 0.04m;

    /// <summary>Der Einkaufspreis, je Liter in der Währung des Standortes. Schwankt von Tag zu Tag um den Grundpreis.</summary>
    public static decimal Grosshandel(bool ats, DateOnly tag)
    {
        // Euro is the base price unless the site is ATS, where the dollar price applies.
        decimal basis = ats ? GrosshandelDollar : GrosshandelEuro;
        // Nach der Tagesnummer statt nach einer Zufallszahl: derselbe Tag ergibt überall denselben Preis.
        decimal welle = (tag.DayNumber % 9 - 4) / 4m;
        // The price stays within ±Tagesschwankung of the base. For euro that is 1.12 × 0.96 =
        // 1.0752 up to 1.12 × 1.04 = 1.1648, which round to 1.075 and 1.165.
        return decimal.Round(basis * (1m + Tagesschwankung * welle), 3);
    }

    /// <summary>So viel kann bestellt werden – was im Tank noch Platz hat, gedeckelt auf das, was gewünscht war.</summary>
    public static int Bestellbar(int tankGroesse, decimal tankLiter, int gewuenscht)
    {
        // Any fraction of a litre counts as occupied. A tank holding 19999.2 l counts as 20000, so
        // nothing is free.
        int frei = tankGroesse - (int)Math.Ceiling(tankLiter);
        // A negative request or an overfull tank gives 0. The result never exceeds the tank size.
        return Math.Clamp(Math.Min(gewuenscht, frei), 0, tankGroesse);
    }

    /// <summary>Was eine Bestellung dieser Menge kostet, am angegebenen Tag.</summary>
    public static decimal Bestellpreis(int liter, bool ats, DateOnly tag) =>
        decimal.Round(liter * Grosshandel(ats, tag), 2);

    /// <summary>Der Füllstand des Tanks als kurzer Text.</summary>
    public static string Tanktext(int tankGroesse, decimal tankLiter) => tankGroesse > 0
        ? Anzeigetext.Text("{0:N0} / {1:N0} l", tankLiter, tankGroesse)
        : Anzeigetext.Text("keine Tankstelle");
}
