using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Contracts.Companies;

/// <summary>Ein Privat-LKW des Spielers, Geldbeträge in Cent (H7).</summary>
/// <remarks>Preise und Knopftexte werden hier fertig aufgelöst, sodass ein Konsument sie nur einbettet.</remarks>
public sealed record Privatwagen(
    int Id,
    int Spiel,
    string Name,
    float TotalKm,
    long KaufpreisCents,
    DateTime VersichertBis,
    bool Gesperrt,
    bool Aktiv,
    float Motor = 0f,
    float Getriebe = 0f,
    float Kabine = 0f,
    float Fahrgestell = 0f,
    float Reifen = 0f)
{
    /// <summary>
    /// Only Spiel 1 counts as Ats; every amount and the header marker are formatted according to
    /// this flag.
    /// </summary>
    public bool Ats => Spiel == 1;

    /// <summary>
    /// The sale value depends only on the purchase price and total kilometres and is recomputed on
    /// every read, so it follows TotalKm without being stored.
    /// </summary>
    public long VerkaufCents => Verkaufsregeln.ErloesCents(KaufpreisCents, TotalKm);

    /// <summary>
    /// The contribution depends only on the game flag, not on the truck's price, wear or lock
    /// state.
    /// </summary>
    public long BeitragCents => Privatlkwregeln.Beitrag(Ats);

    /// <summary>
    /// Priced from the five wear values only, without the workshop's tyre availability that
    /// HausCents passes on. ZeigeReparatur and Reparaturknopf both read this value.
    /// </summary>
    public long ReparaturCents =>
        Privatlkwregeln.Reparatur(Motor, Getriebe, Kabine, Fahrgestell, Reifen);

    /// <summary> Die Reparatur-Schaltfläche erscheint nur, wenn eine Reparatur etwas kostet (24.0).</summary>
    public bool ZeigeReparatur => ReparaturCents > 0;

    /// <summary>Die höchste Abnutzung der fünf Teile, in Prozent (21.0).</summary>
    public float HoechsterVerschleiss =>
        new[] { Motor, Getriebe, Kabine, Fahrgestell, Reifen }.Max();

    /// <summary> Der Knopftext für die Reparatur in der Werkstatt (22.0).</summary>
    public string Reparaturknopf => Anzeigetext.Text("In der Werkstatt reparieren, {0}", Privatlkwregeln.Betrag(ReparaturCents, Ats));

    /// <summary>Der Preis einer Reparatur in dieser Niederlassung (23.2).</summary>
    public long HausCents(Privatwerkstatt werkstatt)
        => Privatlkwregeln.Hausreparatur(Motor, Getriebe, Kabine, Fahrgestell, Reifen, werkstatt.ReifenDa);

    /// <summary> Der Knopftext für die Reparatur vor Ort (23.2), mit dem Namen der Stadt der Niederlassung.</summary>
    public string Hausknopf(Privatwerkstatt werkstatt)
        => Anzeigetext.Text("In {0} reparieren, {1}", Stadtanzeige.Name(werkstatt.Stadt), Privatlkwregeln.Betrag(HausCents(werkstatt), Ats));

    /// <summary>Die Kopfzeile der Lieferwagen-Liste mit Kurswert-Marker (G1, G2, G4).</summary>
    public string Kopf => Name + " (" + Privatlkwregeln.Kuerzel(Ats) + ")";

    /// <summary>Die Zustandszeile des gewählten Wagens (G2-1).</summary>
    public string Zustandtext => Gesperrt
        ? Anzeigetext.Text("Gesperrt, Versicherung nicht bezahlt. {0} im Monat", Privatlkwregeln.Betrag(BeitragCents, Ats))
        : Anzeigetext.Text("{0:N0} km, Verschleiß bis {1:N0} %, versichert bis {2:dd.MM.}, {3} im Monat", TotalKm, HoechsterVerschleiss, VersichertBis.ToLocalTime(), Privatlkwregeln.Betrag(BeitragCents, Ats));

    /// <summary>Der Schaltertext, der den aktiven LKW zeigt (G1, G2-2).</summary>
    public string Schaltertext => Aktiv ? Anzeigetext.Text("Ich fahre mit diesem LKW") : Anzeigetext.Text("Mit diesem LKW fahren");

    /// <summary>Der Beitragsknopf (G1).</summary>
    public string Versicherungsknopf => Anzeigetext.Text("Versicherung zahlen, {0}", Privatlkwregeln.Betrag(BeitragCents, Ats));

    /// <summary>Der Verkaufsknopf am Wagen (G1).</summary>
    public string Verkaufsknopf => Anzeigetext.Text("Verkaufen für {0}", Privatlkwregeln.Betrag(VerkaufCents, Ats));

    /// <summary>
    /// The share comes from the kilometres alone, separately from VerkaufCents, and is formatted
    /// with P0 as a fraction, so 0.45 is shown as about "45 %" in the current culture's style.
    /// </summary>
    public string Verkaufsfrage => Anzeigetext.Text("{0} für {1} verkaufen? Das sind {2:P0} vom Kaufpreis.", Name, Privatlkwregeln.Betrag(VerkaufCents, Ats), Verkaufsregeln.Restwertanteil(TotalKm));
}
