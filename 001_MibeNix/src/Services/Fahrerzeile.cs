/*
 * Holds one driver's latest live report as settable properties and turns it into a display state
 * through AlsStand. AlsStand picks the state from the game key and the pause flag and works out
 * route progress. It also blanks job, bus, position, mode, chain and trailer-part values when no
 * job is held or no game is reported, so stored values are only shown where they apply.
 */
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Zeile der Live-Telemetrie: EIN Fahrer mit seiner letzten Meldung; <see cref="AlsStand"/> macht daraus
/// einen <see cref="FahrerStand"/>.
/// </summary>
public sealed class Fahrerzeile
{
    public int UserId { get; set; }

    public int CompanyId { get; set; }

    public bool IstPartner { get; set; }

    public bool IstBetaTester { get; set; }

    public string? AvatarUrl { get; set; }
    public int Rahmen { get; set; }
    public int Effekt { get; set; }
    public int Titel { get; set; }
    public DateTime? AnfangSeit { get; set; }
    public DateTime? DabeiSeit { get; set; }
    public int Team { get; set; }
    public int Advent { get; set; }
    public bool Werbung { get; set; }

    public string LogoUrl { get; set; } = "";
    public string Kuerzel { get; set; } = "";
    public string DisplayName { get; set; } = "";

    /// <summary>
    /// Empty means no game: the state is Angemeldet and the game name is null. "ATS" in any letter
    /// case gives American Truck Simulator, and any other non-empty key gives Euro Truck Simulator
    /// 2.
    /// </summary>
    public string Game { get; set; } = "";

    public string CargoName { get; set; } = "";

    public string CargoKategorie { get; set; } = "";

    public string SourceCity { get; set; } = "";

    public string DestCity { get; set; } = "";

    public string SourceCompany { get; set; } = "";

    public string DestCompany { get; set; } = "";

    /// <summary>LKW-Marke</summary>
    public string LkwMarke { get; set; } = "";

    /// <summary>LKW-Name</summary>
    public string LkwName { get; set; } = "";

    public string Rollenfarbe { get; set; } = "";

    public string Modus { get; set; } = "";

    public string Kette { get; set; } = "";

    /// <summary>
    /// Shown only while in game; otherwise AlsStand hands over an empty array.
    /// </summary>
    public double[] Anhaengerteile { get; set; } = Array.Empty<double>();

    public bool Bus { get; set; }

    public bool Busfahrzeug { get; set; }

    public string NaechsterHalt { get; set; } = "";

    public int Fahrgaeste { get; set; }

    public int Verspaetung { get; set; }

    public float SpeedKmh { get; set; }
    public bool HasJob { get; set; }
    /// <summary>
    /// Divided by 1000 in AlsStand, so 18500 becomes 18.5 tonnes, and only while HasJob is set.
    /// </summary>
    public float CargoKg { get; set; }

    public int AuftragId { get; set; }

    public float NavDistKm { get; set; }
    public float PlannedKm { get; set; }

    public float WearTotal { get; set; }

    public float TrailerWear { get; set; }
    public float FuelPct { get; set; }
    public float CargoDamage { get; set; }
    public bool IsPaused { get; set; }
    public bool HasTruck { get; set; }
    public bool HasTrailer { get; set; }

    public DateTime UpdatedAt { get; set; }

    public double? WeltX { get; set; }

    public double? WeltZ { get; set; }

    public float Richtung { get; set; }

    /// <summary>im Spiel, sobald ein Spiel gemeldet ist</summary>
    public bool ImSpiel => Game.Length > 0;

    /// <summary>
    /// Counts a vehicle as present when either the truck or trailer flag is set, or fuel or wear is
    /// above zero. Together with ImSpiel it sets the four known flags for trailer, tank, truck and
    /// cargo.
    /// </summary>
    public bool FahrzeugDa => HasTruck || HasTrailer || FuelPct > 0 || WearTotal > 0;

    /// <summary>
    /// Die Zeile als Anzeigestand: angemeldet, Fahrt laeuft oder pausiert, dazu Auftrag, Fahrzeug,
    /// Schmuck und Busangaben.
    /// </summary>
    public FahrerStand AlsStand()
    {
        // Without a game the state is Angemeldet even if IsPaused is set; the pause flag only
        // matters once a game is reported.
        TelemetrieZustand zustand = !ImSpiel ? TelemetrieZustand.Angemeldet
            : IsPaused ? TelemetrieZustand.Pausiert
            : TelemetrieZustand.Aktiv;
        // Share of the planned route already driven, e.g. 400 planned and 100 remaining gives
        // (400-100)/400 = 0.75. A remaining distance above the plan clamps to 0. A zero plan or a
        // negative remaining distance gives 0 and avoids dividing by zero.
        float anteil = PlannedKm > 0 && NavDistKm >= 0 ? Math.Clamp((PlannedKm - NavDistKm) / PlannedKm, 0, 1) : 0;
        // Speed uses Math.Round's default midpoint-to-even rule, so 42.5 becomes 42. The truck
        // text joins only the non-empty parts, so a brand with no name gives just the brand. Bus
        // details need both HasJob and Bus, while Busfahrzeug is also true in game for a vehicle
        // flagged as a bus without a job.
        return new(UserId, DisplayName, AvatarUrl, zustand, Spielname, (int)Math.Round(SpeedKmh))
        {
            Kuerzel = Kuerzel,
            FirmaId = CompanyId,
            IstPartner = IstPartner,
            IstBetaTester = IstBetaTester,
            Fracht = HasJob ? CargoName : "",
            FrachtTonnen = HasJob ? CargoKg / 1000 : 0,
            FrachtKategorie = HasJob ? CargoKategorie : "",
            AuftragId = AuftragId,
            VonStadt = HasJob ? SourceCity : "",
            NachStadt = HasJob ? DestCity : "",
            VonFirma = HasJob ? SourceCompany : "",
            NachFirma = HasJob ? DestCompany : "",
            GeplantKm = PlannedKm,
            RestKm = NavDistKm,
            Fortschritt = anteil,
            SchadenLkw = WearTotal,
            SchadenAnhaenger = TrailerWear,
            AnhaengerBekannt = ImSpiel && FahrzeugDa,
            TankAnteil = FuelPct,
            TankBekannt = ImSpiel && FahrzeugDa,
            LkwBekannt = ImSpiel && FahrzeugDa,
            SchadenFracht = CargoDamage,
            FrachtBekannt = ImSpiel && FahrzeugDa,
            Lkw = string.Join(" ", new[] { LkwMarke, LkwName }.Where(t => t.Length > 0)),
            Modus = ImSpiel ? Modus : "",
            Rollenfarbe = Rollenfarbe ?? "",
            Schmuck = new(Rahmen, Effekt, Titel, AnfangSeit, DabeiSeit, Team, Advent),
            LogoUrl = LogoUrl,
            Werbung = Werbung,
            Bus = HasJob && Bus,
            Busfahrzeug = ImSpiel && (Busfahrzeug || (HasJob && Bus)),
            NaechsterHalt = HasJob && Bus ? NaechsterHalt : "",
            Fahrgaeste = HasJob && Bus ? Fahrgaeste : 0,
            Verspaetung = HasJob && Bus ? Verspaetung : 0,
            WeltX = ImSpiel ? WeltX : null,
            WeltZ = ImSpiel ? WeltZ : null,
            Richtung = Richtung,
            Kette = ImSpiel ? Kette : "",
            Anhaengerteile = ImSpiel ? Anhaengerteile : Array.Empty<double>(),
        };
    }

    /// <summary>
    /// Spielname aus dem Spielkennzeichen; fehlendes Kennzeichen ergibt keinen Namen.
    /// </summary>
    private string? Spielname => Game.Equals("ATS", StringComparison.OrdinalIgnoreCase) ? "American Truck Simulator"
        : Game.Length > 0 ? "Euro Truck Simulator 2" : null;
}
