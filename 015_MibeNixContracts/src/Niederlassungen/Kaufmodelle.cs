using System;
using System.Linq;
using System.Text.Json.Serialization;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Niederlassungen;

/// <summary>Ein Fahrzeug aus dem Bestand, was der Kauf am Hof zeigt.</summary>
public sealed record Kauffahrzeug(int Id, int Spiel, string Marke, string Modell, string Dlc, long PreisCents, bool IstAnhaenger, float Tonnage = 0f, bool Kuehl = false, bool IstMod = false)
{
    /// <summary>
    /// Aus welchem Firmensatz das Angebot kommt; wird nicht mitgespeichert.
    /// </summary>
    [JsonIgnore]
    public Firmenart Herkunft { get; init; }
    /// <summary>
    /// Only the bus origin is told apart; every other Firmenart shows as Spedition.
    /// </summary>
    [JsonIgnore]
    public bool IstBusherkunft => Herkunft == Firmenart.Busunternehmen;
    [JsonIgnore]
    public string Herkunftsschild => IstBusherkunft ? Anzeigetext.Text("Bus") : Anzeigetext.Text("Spedition");
    public decimal Preis => PreisCents / 100m;
    /// <summary>
    /// Marke and Modell must not be null, because Length is read on them; empty parts are left out,
    /// so no extra space appears.
    /// </summary>
    public string Kennung => string.Join(" ", new[] { Marke, Modell }.Where(teil => teil.Length > 0));
    public string Zeichen => Spiel == 1 ? "$" : "€";
    /// <summary>
    /// Zero or negative PreisCents both show as free rather than as an amount.
    /// </summary>
    public string Preistext => PreisCents > 0 ? $"{Preis:N0} {Zeichen}" : Anzeigetext.Text("kostenlos");
    /// <summary>
    /// Only "base", in any letter case, counts as no DLC; an empty Dlc counts as needing one.
    /// </summary>
    public bool BrauchtDlc => !string.Equals(Dlc, "base", StringComparison.OrdinalIgnoreCase);
    public string Zusatz => IstAnhaenger
        ? (Kuehl
            ? Anzeigetext.Text("{0:N0} t · Kühlauflieger", Tonnage)
            : Anzeigetext.Text("{0:N0} t", Tonnage))
        : "";
}

/// <summary>
/// Der Kaufauftrag für ein Angebot an einer Niederlassung, auf Wunsch als Miete.
/// </summary>
public sealed record Fahrzeugkauf(int NiederlassungId, int DefinitionId, bool Anhaenger, string Eigenname = null, string Kennzeichen = null, bool AlsMiete = false, bool FuerMich = false);
