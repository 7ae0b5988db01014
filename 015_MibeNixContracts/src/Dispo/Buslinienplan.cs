/*
 * Records for a driver's planned bus line with optional stops, and for requesting one; the display
 * texts are derived from the stored fields.
 */
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Dispo;

public sealed record Buslinienplan(
    int Id,
    int FahrerId,
    string Fahrer,
    string VonStadt,
    string NachStadt,
    DateTime Bis,
    string Notiz,
    Buslinienstatus Status,
    IReadOnlyList<string>? Halte = null)
{
    /// <summary>
    /// Null stops act as an empty list, so HatHalte and Strecke need no null checks.
    /// </summary>
    public IReadOnlyList<string> Haltliste => Halte ?? [];
    public bool KannEntfernen { get; init; }
    public bool HatHalte => Haltliste.Count > 0;

    public string Strecke => string.Join(" → ",
        new[] { VonStadt }.Concat(Haltliste).Append(NachStadt)
            .Select(stadt => Stadtanzeige.Name(stadt)));

    public string Statustext => Status switch
    {
        Buslinienstatus.Unterwegs => Anzeigetext.Text("Wird gerade gefahren"),
        Buslinienstatus.Gefahren => Anzeigetext.Text("Gefahren"),
        Buslinienstatus.Abgelaufen => Anzeigetext.Text("Frist abgelaufen"),
        _ => Anzeigetext.Text("Offen bis {0:dd.MM. HH:mm}", Bis.ToLocalTime())
    };
}

public sealed record Buslinienwunsch(
    int FahrerId,
    string VonStadt,
    string NachStadt,
    int Tage,
    string Notiz,
    IReadOnlyList<string>? Halte = null);
