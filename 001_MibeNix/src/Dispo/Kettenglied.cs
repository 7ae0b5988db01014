using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Dispo;

/// Ein Glied der Kette eines Anhängers: ein Ort oder eine Fahrt zwischen zwei Orten.
public sealed partial class Kettenglied : ObservableObject
{
    [ObservableProperty]
    private bool _offen;

    [ObservableProperty]
    private Dispofahrer? _gewaehlterFahrer;

    private Kettenglied(Trailerzeile zeile, bool istOrt, string stadt, string firma, string oben, bool beladen, string vermerk,
        Etappe? etappe, IReadOnlyList<Dispofahrer> fahrerwahl)
    {
        Zeile = zeile;
        IstOrt = istOrt;
        Stadt = stadt;
        Firma = firma;
        Oben = oben;
        Beladen = beladen;
        Vermerk = vermerk;
        Etappe = etappe;
        Fahrerwahl = fahrerwahl;
        // The stage's own driver wins; without a match the row's driver is preselected, and with
        // neither the selection stays null.
        _gewaehlterFahrer = fahrerwahl.FirstOrDefault(fahrer => fahrer.Id == etappe?.FahrerId) ?? fahrerwahl.FirstOrDefault(fahrer => fahrer.Id == zeile.FahrerId);
    }

    public Trailerzeile Zeile { get; }
    public Fahrauftrag? Auftrag { get; init; }
    public Fahrauftragszuteilung? Zuteilung { get; init; }
    public bool IstOrt { get; }
    public string Stadt { get; }
    public string Firma { get; }
    public string Oben { get; }
    public bool Beladen { get; }
    public string Vermerk { get; }
    public Etappe? Etappe { get; }
    public IReadOnlyList<Dispofahrer> Fahrerwahl { get; }
    public bool Erster { get; init; }

    public bool IstFahrt => !IstOrt;
    public bool HatVermerk => Vermerk.Length > 0;

    /// Eine Leerfahrt hat keine Fracht.
    public string Frachtname => Beladen && Auftrag is not null ? Auftrag.Fracht : Uebersetzung.Text("Leerfahrt");

    /// Nur eine beladene Fahrt zeigt ihre Tonnen.
    public string Tonnentext => Beladen && Etappe is not null ? $"{Etappe.Tonnen:0.#} t" : "";

    /// Kilometer, Fälligkeit und Fahrer, leere Teile fallen samt Trenner weg.
    public string Infotext
    {
        get
        {
            // The same separator is used in the top line of a trip, so both texts read alike.
            const string Trenner = " · ";
            string[] teile =
            [
                Etappe?.Km is { } km ? $"{km:N0} km" : "",
                (Beladen && Auftrag?.FaelligAm is { } faellig) ? Uebersetzung.Text("bis {0:dd.MM.}", faellig) : "",
                Fahrer
            ];

            // Empty parts are dropped before joining, so no separator is ever doubled or left at
            // either end.
            return string.Join(Trenner, teile.Where(teil => teil.Length > 0));
        }
    }

    public string Firmatext => Firma.Length > 0 ? $"({Firma})" : "";

    /// Der Fahrer der Etappe, sonst der der Zeile.
    public string Fahrer => Etappe is { Fahrer.Length: > 0 } etappe ? etappe.Fahrer : Zeile.Fahrer;

    /// <summary>
    /// A stage without data never counts as being driven.
    /// </summary>
    public bool Faehrt => Etappe?.Faehrt ?? false;
    public string Fahrertext => Faehrt ? Uebersetzung.Text("{0}, fährt gerade", Fahrer) : Fahrer;

    /// Ein Fahrer ist nur wählbar, wenn es mehrere gibt und das Glied keine eigene Leerfahrt ist.
    public bool KannFahrerWaehlen => Zeile.KannPlanen && Zeile.FahrerFrei && Fahrerwahl.Count > 1 && Eigen is null;

    /// Die eigene Leerfahrt, zu der dieses Glied gehört.
    public Dispoleerfahrt? Eigen { get; init; }

    /// <summary>
    /// Deleting depends only on whether the row may be planned, unlike choosing a driver, which
    /// also needs a free driver and no own empty run.
    /// </summary>
    public bool KannLoeschen => Zeile.KannPlanen;

    public IReadOnlyList<Zuladeknopf> Zuladungen { get; set; } = [];
    public bool HatZuladungen => Zuladungen.Count > 0;

    public bool IstSammelladung { get; set; }

    /// Ein Ort in der Kette.
    public static Kettenglied Ort(Trailerzeile zeile, string stadt, string firma, bool erster = false) =>
             new(zeile, true, stadt.Length > 0 ? stadt : Uebersetzung.Text("unbekannt"), firma, "", false, "", null, []) { Erster = erster };

    /// Die Fracht einer Fahrt, und welche Ladung sie hat.
    public static Kettenglied Fahrt(Trailerzeile zeile, Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung, Etappe etappe, IReadOnlyList<Dispofahrer> fahrerwahl)
    {
        // The tonnage always goes first; the order id is inserted ahead of it only when the row
        // carries several orders, so a single-order row is not cluttered with its id.
        List<string> angaben = [etappe.Beladen ? $"{etappe.Tonnen:N0} t" : Uebersetzung.Text("Leer · 0 t")];
        if (zeile.Auftraege.Count > 1)
            angaben.Insert(0, $"#{auftrag.Id}");
        // Kilometres are shown only when the stage has them, so a stage without a distance shows
        // no empty part.
        if (etappe.Km is not null)
            angaben.Add(etappe.Kmtext);
        if (etappe.Beladen && auftrag.FaelligAm is { } faellig)
            angaben.Add(Uebersetzung.Text("bis {0:dd.MM.}", faellig));

        // A trip leaves town and firm empty; its display lives in the top line, and the load state
        // comes from the stage, not the order.
        return new(zeile, false, "", "", string.Join(" · ", angaben), etappe.Beladen, etappe.Vermerk, etappe, fahrerwahl) { Auftrag = auftrag, Zuteilung = zuteilung };
    }

    /// Die eigene Leerfahrt, mit ihrem Preis je Kilometer.
    public static Kettenglied Leerfahrt(Trailerzeile zeile, Dispoleerfahrt fahrt, IReadOnlyList<Dispofahrer> fahrerwahl) =>
             new(zeile, false, "", "", $"{Uebersetzung.Text("Leer · {0:N0} {1}/km", 18m, fahrt.Spiel == 1 ? "$" : "€")}", false, fahrt.Vermerk,
            fahrt.AlsEtappe(), fahrerwahl)
    { Eigen = fahrt };
}

/// Eine Zuladung zu einer Fahrt.
public sealed record Zuladeknopf(Kettenglied Glied, Fahrauftrag Auftrag, decimal Tonnen)
{
    /// <summary>
    /// One decimal at most: 12 shows as "12 t", 12.45 as "12.5 t".
    /// </summary>
    public string Text => $"+ {Auftrag.Fracht}, {Tonnen:0.#} t";

    public string Hinweis => Uebersetzung.Text("{0}, {1:0.#} t von {2} nach {3} dazuladen. Beides fährt in einer Fahrt, im Spiel mit dem Gewicht aller Frachten zusammen.", Auftrag.Fracht, Tonnen, Auftrag.Start, Auftrag.Ziel);
}
