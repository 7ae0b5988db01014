/*
 * Immutable records for a dispatch view, covering drivers, trailers and one snapshot that bundles
 * them with orders and market offers, plus the German display text built from them.
 */
namespace MibeNix.Contracts.Dispo;

public sealed record Dispofahrer(int Id, string Name, string Anhaenger = "", decimal AnhaengerTonnen = 0m,
    DateTime? PauseBisUtc = null)
{
    public string Anzeige => Anhaenger.Length > 0 ? $"{Name} ({Anhaenger}, {AnhaengerTonnen:N0} t)" : Name;

    /// <summary>
    /// Text appears only while the pause end lies after the given time; SpecifyKind treats the
    /// stored value as UTC so ToLocalTime shifts it even if its kind is unset.
    /// </summary>
    public string Pausentext(DateTime jetztUtc) =>
        PauseBisUtc is { } bis && bis > jetztUtc
            ? Anzeigetext.Text("Pause bis {0:HH:mm} Uhr", DateTime.SpecifyKind(bis, DateTimeKind.Utc).ToLocalTime())
            : "";
}

public sealed record Dispoanhaenger(int Id, int Spiel, string Name, string Kennzeichen, decimal Kapazitaet,
    Ladungsart Ladung, string Stadt, int? FahrerId, string Fahrer, string Firma = "", string Land = "")
{
    public string Anzeige
    {
        get
        {
            // Parts are joined with " · ", and empty plate, city or driver parts are skipped.
            var teile = new List<string> { $"{Name}, {Kapazitaet:N0} t" };
            if (Kennzeichen.Length > 0) teile.Add(Kennzeichen);
            if (Stadt.Length > 0) teile.Add($"steht in {Disporegeln.Ort(Stadt, Firma)}");
            if (Fahrer is { Length: > 0 }) teile.Add("Fahrer " + Fahrer);
            return string.Join(" · ", teile);
        }
    }
}

public sealed record Dispoansicht(Fahrauftrag[] Auftraege, Frachtangebot[] Markt, Dispofahrer[] Fahrer,
    Dispoanhaenger[] Anhaenger, bool DarfPlanen, Disponiederlassung[]? Niederlassungen = null,
    Dispoleerfahrt[]? Leerfahrten = null, Kartendlc[]? Dlcs = null, Angebotsstelle[]? Angebotsstellen = null)
{
    /// <summary>
    /// Empty snapshot with planning disabled; the optional arrays stay null.
    /// </summary>
    public static readonly Dispoansicht Leer = new([], [], [], [], false);
}
