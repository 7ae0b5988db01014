using System.Globalization;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Auftragswache;

/// <summary>
/// Merkt sich den Tachostand je Fahrzeug und beim Auftragsstart in einer Datei neben der Startspur.
/// </summary>
public sealed class Tachomerker(string? pfad = null)
{
    private readonly string _pfad = pfad ?? Path.Combine(Startspur.Ordner, "tachostand.txt");
    private readonly Dictionary<string, float> _staende = [];
    private bool _gelesen;

    /// <summary>Bis zu so vielen Kilometern seit dem gemerkten Stand gilt das Fahrzeug als kaum gefahren.</summary>
    public const float FrischBisKm = 10f;

    /// <summary>
    /// Der Stand wird erst neu geschrieben, wenn er sich um mindestens so viele Kilometer geändert hat.
    /// </summary>
    public const float SchreibschrittKm = 1f;

    public void Merke(TelemetrieStand stand)
    {
        if (stand.TachoKm <= 0)
        {
            return;
        }
        Lies();
        var schluessel = Lkw(stand);
        // Readings that moved less than 1 km in either direction are not written, which limits
        // file writes while driving.
        if (_staende.TryGetValue(schluessel, out var letzter) && Math.Abs(stand.TachoKm - letzter) < SchreibschrittKm)
        {
            return;
        }
        _staende[schluessel] = stand.TachoKm;
        Schreibe();
    }

    /// <summary>
    /// Merkt sich den Tachostand beim Start eines Auftrags; frühere Auftragsstände werden verworfen.
    /// </summary>
    public void MerkeAuftragstart(int auftragId, TelemetrieStand stand)
    {
        if (stand.TachoKm <= 0)
        {
            return;
        }
        Lies();
        // Only one job start is kept at a time; older job entries are removed before the new one
        // is stored.
        foreach (var schluessel in _staende.Keys.Where(schluessel => schluessel.StartsWith(AuftragPraefix)).ToList())
        {
            _staende.Remove(schluessel);
        }
        _staende[AuftragSchluessel(auftragId, stand)] = stand.TachoKm;
        Schreibe();
    }

    /// <summary>Der beim Start des Auftrags gemerkte Tachostand dieses Fahrzeugs, wenn er nicht über
    /// dem jetzigen liegt.</summary>
    public float? AuftragstartFuer(int auftragId, TelemetrieStand stand)
    {
        if (stand.TachoKm <= 0)
        {
            return null;
        }
        Lies();
        if (!_staende.TryGetValue(AuftragSchluessel(auftragId, stand), out var start))
        {
            return null;
        }
        // A stored start above the current reading, for example after the truck was changed or
        // reset, is treated as unknown.
        return start > 0 && start <= stand.TachoKm ? start : null;
    }

    /// <summary>Liegt der Stand höchstens <see cref="FrischBisKm"/> über dem gemerkten Stand dieses
    /// Fahrzeugs?</summary>
    public bool KaumGefahren(TelemetrieStand stand)
    {
        if (stand.TachoKm <= 0)
        {
            return false;
        }
        Lies();
        if (!_staende.TryGetValue(Lkw(stand), out var beiLetzterFahrt))
        {
            return false;
        }
        var abgelesen = stand.TachoKm - beiLetzterFahrt;
        // Example: stored 1000, now 1008 gives true; now 1011 or 995 gives false.
        return abgelesen is >= 0 and <= FrischBisKm;
    }

    private static string AuftragSchluessel(int auftragId, TelemetrieStand stand)
        => $"{AuftragPraefix}{auftragId}|{Lkw(stand)}";

    private const string AuftragPraefix = "Auftrag|";

    /// <summary>
    /// A truck is named by game, make, model and plate; two trucks with the same four values share
    /// one entry.
    /// </summary>
    private static string Lkw(TelemetrieStand stand)
        => $"{stand.Spiel}|{stand.LkwMarke}|{stand.LkwName}|{stand.Kennzeichen}";

    private void Lies()
    {
        if (_gelesen)
        {
            return;
        }
        // Set before the read, so a failed read is not tried again; the stored data then counts as
        // empty for the rest of the run.
        _gelesen = true;
        try
        {
            if (!File.Exists(_pfad))
            {
                return;
            }
            foreach (var zeile in File.ReadAllLines(_pfad))
            {
                // The last tab splits key from value, so a key may itself contain tabs.
                var tabstop = zeile.LastIndexOf('\t');
                if (tabstop > 0 && float.TryParse(zeile[(tabstop + 1)..], NumberStyles.Float,
                        CultureInfo.InvariantCulture, out var stand))
                {
                    _staende[zeile[..tabstop]] = stand;
                }
            }
        }
        catch (Exception laufzeitFehler) when (laufzeitFehler is IOException or UnauthorizedAccessException)
        {
            // Eine unlesbare Datei gilt als leer.
            _staende.Clear();
        }
    }

    private void Schreibe()
    {
        try
        {
            var ordner = Path.GetDirectoryName(_pfad);
            if (!string.IsNullOrEmpty(ordner))
            {
                Directory.CreateDirectory(ordner);
            }
            // The whole dictionary is rewritten each time, using the invariant culture so that
            // Lies can parse it back.
            File.WriteAllLines(_pfad, _staende.Select(eintrag => eintrag.Key + "\t" + eintrag.Value.ToString(CultureInfo.InvariantCulture)));
        }
        catch (Exception laufzeitFehler) when (laufzeitFehler is IOException or UnauthorizedAccessException)
        {
            // Ein nicht geschriebener Stand geht verloren; die Wache läuft weiter.
        }
    }
}
