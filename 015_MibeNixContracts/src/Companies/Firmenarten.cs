using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Companies;

/// <summary>Der Rahmen, in dem eine Unternehmensart arbeitet. Das Busunternehmen faehrt nur ETS2.</summary>
public static class Firmenarten
{
    /// <summary>Die Kopfzeile, unter der die Fassung die Art des Unternehmens meldet, in dem der angemeldete Konto arbeitet.</summary>
    public const string Kopfzeile = "X-Firma";

    public const string NurEts = "Busunternehmen gibt es nur in Euro Truck Simulator 2.";

    public const string KeineLkw = "Im Busunternehmen gibt es keine Lkw, nur Busse.";
    public const string KeineAnhaenger = "Im Busunternehmen gibt es keine Anhänger.";
    public const string KeineFracht = "Frachtaufträge gibt es im Busunternehmen nicht.";

    public const string KeineBusse = "Busse gibt es nur im Busunternehmen.";

    public const string WechselWaehrendFahrt = "Während einer laufenden Fahrt lässt sich nicht umschalten. Beende oder brich die Fahrt zuerst ab.";
    /// <summary>Die Bezeichnung, die die Fassung in die Kopfzeile schreibt.</summary>
    public static string Kopfwert(Firmenart art) => art == Firmenart.Busunternehmen ? "bus" : "spedition";

    /// <summary>Die Art aus der Kopfzeile. Unbekannt oder fehlend ist null.</summary>
    public static Firmenart? AusKopf(string? wert) => (wert ?? "").Trim().ToLowerInvariant() switch
    {
        "bus" => Firmenart.Busunternehmen,
        "spedition" => Firmenart.Spedition,
        _ => null,
    };

    /// <summary>Die Firmenart aus ihrer Zahl. Unbekannt fällt auf die Spedition.</summary>
    public static Firmenart Gesund(int wert) => wert switch
    {
        (int) Firmenart.Busunternehmen => Firmenart.Busunternehmen,
        _ => Firmenart.Spedition,
    };

    /// <summary>
    /// Unknown values are named as a haulier, like Gesund.
    /// </summary>
    public static string Name(Firmenart art) => art switch
    {
        Firmenart.Busunternehmen => Anzeigetext.Text("Busunternehmen"),
        _ => Anzeigetext.Text("Spedition"),
    };

    /// <summary>Ob die Versicherung zu einer Unternehmensart passt. Im Busunternehmen passen nur die Busversicherungen.</summary>
    public static bool VersicherungPasst(Versicherungsart art, bool busunternehmen)
        => !busunternehmen || art is Versicherungsart.BusAlle or Versicherungsart.BusHaltestelle;

    public static string OhneBusunternehmen => Anzeigetext.Text("Busfahrten zählen nur in einem Busunternehmen. Gründe eins oder tritt einem bei, dann wird die Linie eingetragen.");
    public static string OhneSpedition => Anzeigetext.Text("Lkw-Fahrten zählen nur in einer Spedition. Gründe eine oder tritt einer bei, dann wird die Fahrt eingetragen.");
}
