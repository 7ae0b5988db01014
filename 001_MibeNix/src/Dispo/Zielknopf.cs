using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Dispo;

/// Ein Auftrag samt seiner Zuteilung.
public sealed record Trailerauftrag(Fahrauftrag Auftrag, Fahrauftragszuteilung Zuteilung);

/// Ein wählbares Ziel mit dem zugehörigen Auftrag.
public sealed record Zielknopf(Trailerzeile Zeile, Zielwahl Ziel, Fahrauftrag Auftrag)
{
    /// Die Zeile hat schon eine Zuteilung, dieser Auftrag aber noch keinen Eintrag.
    public bool IstAnschluss => Zeile.Zuteilung is not null && Eintrag is null;

    /// <summary>
    /// The order text is hidden only for a planned row whose single target belongs to an order
    /// already entered; with several targets or an add-on it stays, so buttons can be told apart.
    /// </summary>
    public string Auftragstext => Zeile.Zuteilung is not null && !IstAnschluss && Zeile.Ziele.Count <= 1 ? "" : Auftrag.Frachttext;
    public bool ZeigeAuftrag => Auftragstext.Length > 0;
    public string Stadt => Ziel.Stadt;
    public string Firma => Ziel.Firma;
    public bool Voll => Ziel.Voll;

    /// Der Eintrag der Zeile zu diesem Auftrag, falls vorhanden.
    public Trailerauftrag? Eintrag => Zeile.Eintrag(Auftrag);

    /// Ob der Auftrag am Ende der Kette startet.
    public bool AmStart => Disporegeln.StehtAmStart(Auftrag, Zeile.Ende);

    /// Am Start, während ein anderer Auftrag der Zeile noch offene Tonnen hat.
    public bool IstZwischentour => AmStart && Zeile.Auftraege.Any(eintrag => eintrag.Auftrag.Id != Auftrag.Id && Disporegeln.TonnenOffen(eintrag.Auftrag));

    public string Marke => IstZwischentour ? Uebersetzung.Text("Zwischentour") : "";

    public string Fracht => Auftrag.Fracht;
    public bool HatMarke => Marke.Length > 0;
    public string Firmatext => Firma.Length > 0 ? $"({Firma})" : "";

    /// <summary>
    /// The shown load is capped by the trailer's capacity; an order without tonnage counts as a
    /// full trailer, so 30 t on a 24 t trailer shows 24 t.
    /// </summary>
    public string Ladungstext => $"{Auftrag.Fracht} · {Math.Min(Zeile.Anhaenger.Kapazitaet, Auftrag.Tonnen ?? Zeile.Anhaenger.Kapazitaet):0.#} t";

    /// Kilometer und Preis des Auftrags.
    public string Wahlinfo => string.Join(" · ", new[] { Auftrag.Kmtext, Auftrag.Preistext }.Where(teil => teil.Length > 0));

    /// Der Planungsstand der Zeile für diesen Auftrag.
    private Fahrauftragszuteilung? Zuteilung => Zeile.Planungsstand(Auftrag);

    public string Hinweis
    {
        get
        {
            // The base text names the next load from the row's planning state for this order; the
            // prefixes below wrap it.
            string text = Uebersetzung.Text("Volle Fahrt, {0:N1} t nach {1}, {2}", Disporegeln.NaechsteLadung(Auftrag, Zuteilung), Ziel.Ort, Auftrag.Frachttext);
            // A stopover takes precedence over an add-on, so a button gets only one of the two
            // prefixes.
            if (IstZwischentour)
                text = Uebersetzung.Text("Zwischentour #{0}, der Anhänger fährt dafür nicht leer. {1}", Auftrag.Id, text);
            else if (IstAnschluss)
                text = Uebersetzung.Text("Nächste Fracht #{0} anhängen. {1}", Auftrag.Id, text);
            // A start away from the chain's end appends the empty run to the pickup, whichever
            // prefix was chosen.
            if (!AmStart)
                return Uebersetzung.Text("{0}. Vorher leer zur Abholung bei {1}, das legt die App selbst davor", text, Disporegeln.Ort(Auftrag.VonStadt, Auftrag.VonFirma));

            return text;
        }
    }
}
