using MibeNix.Contracts.Diagnose;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Haelt nach den Pickupregeln (<see cref="Pickupregeln"/>) Ausschau und legt dann zur Selbstdiagnose
/// ein Protokoll an: je Auftrag hoechstens 15 Zeilen, danach Ruhe.
/// </summary>
public sealed class Pickupspur
{
    private readonly Fehlermelder _melder;

    private string _auftrag;
    private string _zuletzt;
    private int _gemeldet;

    public Pickupspur(Fehlermelder melder)
    {
        _melder = melder;
        _auftrag = "";
        _zuletzt = "";
    }

    /// <summary>ein neuer Auftrag ist entdeckt</summary>
    public event Action? NeuerAuftrag;

    /// <summary>prueft einen aktiven Telemetriestand und meldet neue Pickup-Zeilen.</summary>
    public void Beobachte(TelemetrieStand stand)
    {
        // Only active telemetry that the rules call a pickup is recorded; paused or signed-in
        // states are ignored.
        if (stand.Zustand != TelemetrieZustand.Aktiv || !Pickupregeln.IstPickup(stand)) return;

        string auftrag = "";
        // A new game job id resets the duplicate filter and the 15-line budget.
        if (stand.IstSpielauftrag)
        {
            auftrag = Pickupregeln.Auftragskennung(stand);
            if (auftrag != _auftrag)
            {
                _auftrag = auftrag;
                _zuletzt = "";
                _gemeldet = 0;
                NeuerAuftrag?.Invoke();
            }
        }
        else if (_auftrag.Length == 0) return;

        string kennung = Pickupregeln.Kennung(stand);
        // Identical consecutive states are logged once, and each job stops after 15 lines.
        if (kennung == _zuletzt || _gemeldet >= Pickupregeln.HoechstensJeAuftrag) return;
        _zuletzt = kennung;
        _gemeldet++;
        _melder.Melde(new Fehlermeldung("Pickup", "Spur", Pickupregeln.Zeile(stand))
        {
            Art = "Pickup", Spiel = stand.Spiel ?? "", Fracht = stand.Fracht, VonStadt = stand.VonStadt,
            NachStadt = stand.NachStadt, GeplantKm = stand.GeplantKm, RestKm = stand.RestKm,
            FrachtKg = stand.FrachtKg, AnhaengerDran = stand.AnhaengerDran, FrachtGeladen = stand.FrachtGeladen
        });
        if (!stand.IstSpielauftrag) _auftrag = "";
    }
}
