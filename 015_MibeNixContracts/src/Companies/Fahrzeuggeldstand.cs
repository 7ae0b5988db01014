/*
 * Holds one month's own-truck kilometres per game and turns them into display text. Gross amounts
 * come from Fahrzeuggeldregeln.Brutto at each game's rate, and the flags decide whether the rate
 * line and the running total appear.
 */
using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Companies;

/// <summary>Wie viel Fahrzeuggeld im Monat bisher mit dem eigenen Lkw angefallen ist.</summary>
public sealed record Fahrzeuggeldstand(
    int Jahr,
    int Monat,
    double KmEts,
    double KmAts,
    bool Laeuft,
    int Lohntag = 1,
    bool HatEigenenLkw = false,
    bool OhneSpedition = false
)
{
    public DateTime Monatsanfang => new DateTime(Jahr, Monat, 1);

    public decimal BruttoEts => Fahrzeuggeldregeln.Brutto(KmEts, Fahrzeuggeldregeln.SatzEts);

    public decimal BruttoAts => Fahrzeuggeldregeln.Brutto(KmAts, Fahrzeuggeldregeln.SatzAts);

    public bool ZeigeSatz => !OhneSpedition;

    public bool ZeigeStand => !OhneSpedition && HatEigenenLkw;

    public string Satzzeile => OhneSpedition ? "" : Fahrzeuggeldregeln.Satzzeile;

    public string Betragtext
    {
        get
        {
            // Dollars appear alone only when ATS has kilometres and ETS has none; with no ATS
            // kilometres euros are shown, so zero kilometres still give a zero euro amount.
            if (KmAts > 0 && KmEts <= 0)
                return Anzeigetext.Text("{0:N2} $", BruttoAts);
            if (!(KmAts > 0))
                return Anzeigetext.Text("{0:N2} €", BruttoEts);

            return Anzeigetext.Text("{0:N2} € · {1:N2} $", BruttoEts, BruttoAts);
        }
    }

    /// <summary>
    /// When not running, the line names the start month of the kilometre allowance instead of a
    /// total.
    /// </summary>
    public string Standzeile => Laeuft
        ? Anzeigetext.Text("{0} bisher: {1:N0} km mit eigenem LKW, {2} brutto.", Steuerregeln.Monatswort(Monatsanfang), KmEts + KmAts, Betragtext)
        : Anzeigetext.Text("Ab 1. {0} zählt jeder Kilometer mit dem eigenen LKW.", Steuerregeln.Monatswort(Kilometergeldregeln.Beginn.ToDateTime(TimeOnly.MinValue)));
}
