namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Ein Fahrauftrag der Dispo-Liste, mit allen zugehörigen Zuteilungen.
/// </summary>
public sealed record Fahrauftrag(
    int Id,
    int Spiel,
    string VonStadt,
    string VonFirma,
    string NachStadt,
    string NachFirma,
    string Fracht,
    decimal? Tonnen,
    int? Km,
    long? PreisCents,
    Ladungsart Ladung,
    string Bemerkung,
    DateTime? FaelligAm,
    Fahrauftragszustand Zustand,
    decimal TonnenGefahren,
    long AusgezahltCents,
    long StrafeCents,
    long LoeschstrafeCents,
    Fahrauftragszuteilung[] Zuteilungen,
    int ErstelltVon,
    string Ersteller,
    DateTime ErstelltAm,
    int Preisart = 0,
    int? RueckfrachtZu = null,
    int? NurAnhaengerId = null,
    int AufschubTage = 0)
{
    /// <summary>Start und Ziel des Auftrags für die Anzeige.</summary>
    public string Strecke => $"{Start} → {Ziel}";

    /// <summary>Wahr wenn der Auftrag nach hinten verschoben wurde.</summary>
    public bool Aufgeschoben => AufschubTage > 0;

    /// <summary>Abzug, der beim Aufschub vom Preis abgezogen wird.</summary>
    public long Aufschubabzug => Disporegeln.Aufschubabzug(PreisCents ?? 0);

    /// <summary>Der Abzug formatiert, mit Währungszeichen des Spiels.</summary>
    public string Aufschubabzugtext => $"{(decimal)Aufschubabzug / 100m:N0} {Zeichen}";

    /// <summary>
    /// Both ends are formatted by Disporegeln.Ort from city and company; Strecke joins them with an
    /// arrow.
    /// </summary>
    public string Start => Disporegeln.Ort(VonStadt, VonFirma);
    public string Ziel => Disporegeln.Ort(NachStadt, NachFirma);

    /// <summary>Alle Etappen aller Fahrer zusammen.</summary>
    public IEnumerable<Etappe> AlleEtappen => Zuteilungen.SelectMany(zuteilung => zuteilung.Etappen);

    /// <summary>Tonnen, die über Etappen eingetragen wurden (Hinfracht).</summary>
    public decimal TonnenGeplant => AlleEtappen.Where(etappe => etappe.Beladen).Sum(etappe => etappe.Tonnen);

    /// <summary>
    /// Sind alle nötigen Tonnen auf den Etappen eingetragen? Ohne Tonnenangabe gilt der
    /// Auftrag als geplant, sobald es mindestens eine beladene Etappe gibt.
    /// </summary>
    public bool FertigGeplant
    {
        get
        {
            // A tonnage of null or zero or below counts as no tonnage, so such an order is planned
            // as soon as one loaded leg exists.
            if (Tonnen is { } tonnen && tonnen > 0)
            {
                // Only loaded legs count towards TonnenGeplant, so empty runs never complete the
                // plan; overplanning, e.g. 30 t planned against 25 t, still counts as planned.
                return TonnenGeplant >= tonnen;
            }

            // With no loaded leg, an order without tonnage stays unplanned even if unloaded legs
            // exist.
            return AlleEtappen.Any(etappe => etappe.Beladen);
        }
    }

    /// <summary>Gefahrene Kilometer der Hinfracht aus den Etappen, feste Kilometerangabe sonst.</summary>
    public int KmGesamt
    {
        get
        {
            // The sum comes from loaded legs once any exist; the fixed Km is used only when there
            // are none.
            var hin = AlleEtappen.Where(etappe => etappe.Beladen).ToList();
            // Legs without Km add 0, so two loaded legs with 400 and null give 400 and do not fall
            // back to Km.
            return hin.Count > 0 ? hin.Sum(etappe => etappe.Km ?? 0) : Km ?? 0;
        }
    }

    /// <summary>Kilometer für die Anzeige, leer bei null.</summary>
    public string KmGesamttext => KmGesamt > 0 ? Anzeigetext.Text("{0:N0} km", KmGesamt) : "";

    /// <summary>Planstand nach Erledigung, Planung und Fälligkeit zum Tag der Anzeige.</summary>
    public Planstand Stand(DateTime heute) =>
        Ueberfaellig(heute)
            ? Planstand.Ueberfaellig
            : IstErledigt || FertigGeplant
                ? Planstand.Geplant
                : Planstand.Offen;

    /// <summary>Kurzform des Spiels für Anzeigen.</summary>
    public string SpielKurz => Spiel == 1 ? "ATS" : "ETS2";

    /// <summary>Währungszeichen nach Spiel: Dollar im ATS, sonst Euro.</summary>
    public string Zeichen => Spiel == 1 ? "$" : "€";

    /// <summary>Fracht mit Tonnen, für die Anzeige.</summary>
    public string Frachttext => Tonnen is { } t ? Anzeigetext.Text("{0}, {1:N1} t", Fracht, t) : Fracht;

    /// <summary>Preis mit Zeichen des Spiels, leer bei null.</summary>
    public string Preistext => PreisCents is { } preis ? $"{(decimal)preis / 100m:N0} {Zeichen}" : "";

    /// <summary>Kilometer für die Anzeige, leer bei null.</summary>
    public string Kmtext => Km is { } kilometer ? Anzeigetext.Text("{0:N0} km", kilometer) : "";

    /// <summary>Ladungsart für die Anzeige.</summary>
    public string Ladungstext => Ladungsarten.Name(Ladung);

    /// <summary>Noch zu fahrende Tonnen.</summary>
    public decimal TonnenOffen => Math.Max(0, (Tonnen ?? 0) - TonnenGefahren);

    /// <summary>Fortschritt für die Anzeige, leer ohne Tonnenangabe.</summary>
    public string Fortschrittstext => Tonnen is { } ladung && ladung > 0
        ? Anzeigetext.Text("{0:N1} von {1:N1} t gefahren", TonnenGefahren, ladung)
        : "";

    /// <summary>
    /// An empty Zuteilungen array is valid; Zustandstext then shows "0 Fahrer" for a taken-over
    /// order, since only exactly one allocation names the driver.
    /// </summary>
    public bool HatZuteilungen => Zuteilungen.Length > 0;
    /// <summary>
    /// Only open and taken-over orders can become overdue in Ueberfaellig, which puts overdue ahead
    /// of planned in Stand.
    /// </summary>
    public bool IstOffen => Zustand == Fahrauftragszustand.Offen;
    public bool IstUebernommen => Zustand == Fahrauftragszustand.Uebernommen;
    /// <summary>
    /// Finished orders always report as planned in Stand, whatever their legs show.
    /// </summary>
    public bool IstErledigt => Zustand == Fahrauftragszustand.Erledigt;
    /// <summary>
    /// Bemerkung must not be null here; an empty string means no remark.
    /// </summary>
    public bool HatBemerkung => Bemerkung.Length > 0;

    /// <summary>Fälligkeit formatiert, mit Hinweis auf den Aufschub.</summary>
    public string Faelligtext =>
        FaelligAm is { } termin
            ? Aufgeschoben ? Anzeigetext.Text("bis {0:dd.MM.yyyy}, verschoben", termin) : Anzeigetext.Text("bis {0:dd.MM.yyyy}", termin)
            : Anzeigetext.Text("ohne Termin");

    /// <summary>Zustand für die Anzeige.</summary>
    public string Zustandstext => Zustand switch
    {
        Fahrauftragszustand.Offen => Anzeigetext.Text("noch niemand zugeteilt"),
        Fahrauftragszustand.Uebernommen => Zuteilungen.Length == 1
            ? Anzeigetext.Text("zugeteilt an {0}", Zuteilungen[0].Fahrer)
            : Anzeigetext.Text("zugeteilt an {0} Fahrer", Zuteilungen.Length),
        Fahrauftragszustand.Erledigt => Anzeigetext.Text("erledigt"),
        _ => Anzeigetext.Text("gelöscht"),
    };

    /// <summary>
    /// Wahr sobald der Auftrag begonnen ist, also Tonnen gefahren wurden oder eine
    /// Etappe als erledigt steht.
    /// </summary>
    public bool Begonnen => TonnenGefahren > 0 || AlleEtappen.Any(etappe => etappe.Erledigt);

    /// <summary>Abzug, der beim Löschen eines begonnenen Auftrags einbehalten wird.</summary>
    public long Loeschstrafe => Begonnen ? Disporegeln.Loeschstrafe(PreisCents ?? 0) : 0;

    /// <summary>Die Strafe formatiert, mit Währungszeichen des Spiels.</summary>
    public string Loeschstrafetext => $"{(decimal)Loeschstrafe / 100m:N0} {Zeichen}";

    /// <summary>Ist der Auftrag noch offen oder übernommen und sein Termin verstrichen.</summary>
    public bool Ueberfaellig(DateTime heute) =>
        (IstOffen || IstUebernommen) && FaelligAm is { } termin && termin.Date < heute.Date;

    /// <summary>Wahr wenn diesem Nutzer eine Zuteilung des Auftrags gehört.</summary>
    public bool FaehrtMit(int nutzer) => Zuteilungen.Any(zuteilung => zuteilung.FahrerId == nutzer);

    /// <summary>Wahr wenn der Anhänger einer der Zuteilungen dieses Auftrags ist.</summary>
    public bool HatAnhaenger(int anhaengerId) => Zuteilungen.Any(zuteilung => zuteilung.AnhaengerId == anhaengerId);

    /// <summary>Bezeichnung des Hinauftrags für die Anzeige, leer wenn keiner hinterlegt ist.</summary>
    public string Rueckfrachttext => RueckfrachtZu is { } hin ? Anzeigetext.Text("Rückfracht zu #{0}", hin) : "";

    /// <summary>
    /// Wahr wenn der Auftrag für den gegebenen Anhänger zugeteilt werden darf.
    /// Eine Rückfracht verlangt denselben Anhänger wie ihr Hinauftrag, es sei denn,
    /// der Anhänger ist ihr vorgeschrieben oder bereits zugeteilt.
    /// </summary>
    public bool DarfAnhaenger(int anhaengerId, IEnumerable<Fahrauftrag> alle)
    {
        // Only a return load is restricted; any order without RueckfrachtZu accepts every trailer.
        if (RueckfrachtZu is { } hinId)
        {
            // A trailer prescribed by NurAnhaengerId, or one already on an allocation of this
            // order, passes without looking at the outbound order.
            if (NurAnhaengerId != anhaengerId && !HatAnhaenger(anhaengerId))
            {
                // Otherwise the trailer must sit on an allocation of the outbound order in the
                // given list. If that order is not in the list, the answer is false, so the caller
                // must pass the full set including it.
                return alle.Any(auftrag => auftrag.Id == hinId && auftrag.HatAnhaenger(anhaengerId));
            }
        }

        // Also reached when the trailer passed one of the exceptions above.
        return true;
    }
}
