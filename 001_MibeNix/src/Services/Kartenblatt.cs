namespace MibeNix.Services;

/// <summary>
/// Eine Karte, die ein anderes Spiel hochlädt: die <b>Kartengrenzen</b> im
/// Spielgitter und die <b>Orte</b> darauf, dazu die Firmen und Kartenpunkte.
/// </summary>
public sealed class Kartenblatt
{
    private Dictionary<string, Spielort> _schlichte;

    /// <summary>Bis zu welchem Abstand von der Stadt eine Firma ihr zugeordnet wird.</summary>
    public const float HoechsterAbstand = 2500;

    /// <param name="grenzen">Die Spielgrenzen der Karte.</param>
    public Kartenblatt(Kartengrenzen grenzen, IReadOnlyList<Spielort> orte, IReadOnlyList<Firmenort> firmen,
        IReadOnlyList<Kartenpunkt> punkte)
    {
        Grenzen = grenzen;
        Orte = orte;
        Firmen = firmen;
        Punkte = punkte;
    }

    public Contracts.Karte.Kartenaufbau Aufbau { get; init; }
    public Kartengrenzen Grenzen { get; }
    public IReadOnlyList<Spielort> Orte { get; }
    public IReadOnlyList<Firmenort> Firmen { get; }
    public IReadOnlyList<Kartenpunkt> Punkte { get; }

    /// <summary>Sucht den Spielort zu einem Stadtnamen der Zustellung.</summary>
    public Spielort Finde(string stadt)
    {
        if (string.IsNullOrWhiteSpace(stadt))
            return null;

        var gesucht = stadt.Trim();
        // The order of attempts matters: exact name, then the mapped map name, then substring
        // matches in either direction. A looser match is only tried when every stricter one
        // failed, so a short place name cannot shadow an exact hit.
        var treffer = Orte.FirstOrDefault(o => string.Equals(o.Name, gesucht, StringComparison.OrdinalIgnoreCase))?? Orte.FirstOrDefault(o => string.Equals(o.Name, Contracts.Karte.Stadtnamen.Kartenname(gesucht), StringComparison.OrdinalIgnoreCase))

            ?? Orte.FirstOrDefault(o => o.Name.Contains(gesucht, StringComparison.OrdinalIgnoreCase))?? Orte.FirstOrDefault(o => gesucht.Contains(o.Name, StringComparison.OrdinalIgnoreCase));
        if (treffer != null)
            return treffer;

        var schlicht = Contracts.Karte.Stadtnamen.Schlicht(gesucht);
        if (schlicht.Length == 0)
            return null;

        // The simplified-name lookup is built on the first call that gets this far and then
        // reused, so it assumes Orte does not change afterwards. When several places simplify to
        // the same key, the first in list order wins, and places whose simplified name is empty
        // are left out.
        _schlichte ??= Orte
            .GroupBy(o => Contracts.Karte.Stadtnamen.Schlicht(o.Name))
            .Where(gruppe => gruppe.Key.Length > 0)
            .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.First(), StringComparer.Ordinal);

        return _schlichte.GetValueOrDefault(schlicht);
    }

    /// <summary>
    /// Legt die Niederlassungsmeldungen über die Karte. Mehrere Meldungen zu
    /// derselben Stadt und Firma werden eine Markierung.
    ///
    /// Die Markierung wird auf die Firma gelegt, zu der die Niederlassung gehört;
    /// ist keine zu finden, auf die Stadt.
    /// </summary>
    public IReadOnlyList<Niederlassungsort> Niederlassungsorte(IEnumerable<Contracts.Niederlassungen.Kartenniederlassung> liste)
    {
        var orte = new List<Niederlassungsort>();
        // Reports are grouped on trimmed, lower-cased city and company, so differences in case or
        // spacing do not produce separate markers; a missing company groups as empty.
        foreach (var gruppe in liste.GroupBy(n => (Stadt: n.Stadt.Trim().ToLowerInvariant(), Firma: (n.Firma ?? "").Trim().ToLowerInvariant())))
        {
            var erste = gruppe.First();
            var ort = Finde(erste.Stadt);
            // Reports whose city cannot be found are dropped without a marker.
            if (ort == null)
                continue;

            var firma = FindeFirma(erste.Firma, ort);
            orte.Add(new Niederlassungsort(firma?.X ?? ort.X, firma?.Z ?? ort.Z, ort.Name, erste.Firma,
                gruppe.OrderByDescending(n => n.Eigene).ThenBy(n => n.Spedition, StringComparer.CurrentCulture).ToList()));
        }
        return orte;
    }

    /// <summary>
    /// Sucht die Firma, der eine Niederlassung in der Stadt gehört. Bei mehreren
    /// passenden die der Stadt nächste, höchstens <see cref="HoechsterAbstand"/> entfernt.
    ///
    /// Erst eine Firma, deren Anzeige genau passt, und erst wenn das nicht geht,
    /// eine, deren Name von ferne passt.
    /// </summary>
    public Firmenort FindeFirma(string firma, Spielort naheBei)
    {
        if (string.IsNullOrWhiteSpace(firma))
            return null;

        // An exact match on the display name is preferred even when a loosely matching site lies
        // closer.
        return Naechste(firma, naheBei, genau: true) ?? Naechste(firma, naheBei, genau: false);
    }

    private Firmenort Naechste(string firma, Spielort naheBei, bool genau)
    {
        Firmenort bester = null;
        var abstand = float.MaxValue;

        foreach (var f in Firmen)
        {
            var passt = genau ? Contracts.Karte.Firmenzuordnung.PasstGenau(f.Anzeige, firma): Contracts.Karte.Firmenzuordnung.Passt(f.Name, firma);
            if (!passt)
                continue;

            var d = Abstand(f, naheBei);
            // Abstand returns the squared distance, so the limit is squared too; comparing against
            // HoechsterAbstand itself would allow sites far beyond 2500 units. A site exactly at
            // the limit still counts, while a tie with the current best keeps the earlier site in
            // list order.
            if (d > HoechsterAbstand * HoechsterAbstand || d >= abstand)
                continue;

            abstand = d;
            bester = f;
        }
        return bester;
    }

    private static float Abstand(Firmenort firma, Spielort stadt)
    {
        var dx = firma.X - stadt.X;
        var dz = firma.Z - stadt.Z;
        return dx * dx + dz * dz;
    }
}
