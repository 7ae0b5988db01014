/*
 * Builds the display row for one trailer: the constructor takes its orders with their assignments,
 * the drivers, all freight orders, its own empty trips and the branches, and derives the row's
 * state once. It first settles permissions and the allowed drivers, then builds the chain of
 * places and trips. Targets, empty-trip targets and the return freight are all computed from the
 * chain's last place (Ende), so that order of steps must stay. Texts and kilometre sums read the
 * finished chain. Form selections cascade, each level preselecting the first option of the next,
 * and UebernimmAnzeige carries open panels and choices over into a rebuilt row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Karte;

namespace MibeNix.Dispo;

// Anzeigezeile eines Anhängers: Disponent und Fahrer greifen auf dieselben Knöpfe zu.
public sealed partial class Trailerzeile : ObservableObject
{
    // Fester Fahrer des Anhängers; Id 0 heißt: Fahrer je Fahrt wählen
    [ObservableProperty]
    private Dispofahrer? _festerFahrer;

    [ObservableProperty]
    private bool _festOffen;

    /// <summary>
    /// Only a dispatcher gets a list: the synthetic "nobody" entry with Id 0 followed by all
    /// drivers. Everyone else gets an empty list, so KannFestenFahrerAendern is false for them.
    /// </summary>
    public IReadOnlyList<Dispofahrer> Festwahl { get; }

    public bool KannFestenFahrerAendern => Festwahl.Count > 1;

    public string Festtext
    {
        get
        {
            // Reads the driver stored on the trailer, not FesterFahrer, so a selection that has
            // not been saved yet does not change this text.
            string fahrer = Anhaenger.Fahrer ?? "";
            return fahrer.Length > 0
                ? Uebersetzung.Text("Fest bei {0}. Nur diese Person bekommt die Fahrten.", fahrer)
                : Uebersetzung.Text("Kein fester Fahrer. Du wählst bei jeder Fahrt, wer fährt.");
        }
    }

    // Rückfrachtwahl: Start, Ladung, Ziel
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeRueckfrachtwahl))]
    [NotifyPropertyChangedFor(nameof(Rueckfrachttitel))]
    [NotifyPropertyChangedFor(nameof(Rueckfrachtpreis))]
    private Rueckfrachtauswahl? _rueckfrachtauswahl;

    /// <summary>
    /// The three return freight fields are filled top-down by the OnChanged handlers at the end of
    /// the class, and KannRueckfrachtAnlegen only becomes true once all three are set.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannRueckfrachtAnlegen))]
    private Rueckfrachtstart? _rueckstart;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannRueckfrachtAnlegen))]
    private Rueckfrachtladung? _rueckladung;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannRueckfrachtAnlegen))]
    private string? _rueckziel;

    // Zielformular: Start, Ladung, Ziel, Firma
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeFrachtwahl))]
    [NotifyPropertyChangedFor(nameof(Frachtwahltitel))]
    [NotifyPropertyChangedFor(nameof(KannFahrerWaehlen))]
    private Frachtabhier? _frachtabhier;

    /// <summary>
    /// Like the return freight fields, the four freight form fields cascade from Frachtabhier down
    /// to Eigenfirma.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannFrachtAnlegen))]
    private Frachtstart? _eigenstart;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannFrachtAnlegen))]
    private Frachtwahl? _eigenladung;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannFrachtAnlegen))]
    [NotifyPropertyChangedFor(nameof(Frachtpreis))]
    private Frachtziel? _eigenziel;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannFrachtAnlegen))]
    private string? _eigenfirma;

    // Aufgeklappte Zielwahl
    [ObservableProperty]
    private bool _zieleOffen;

    [ObservableProperty]
    private Dispofahrer? _gewaehlterFahrer;

    [ObservableProperty]
    private bool _aufgeklappt;

    public Trailerzeile(Dispoanhaenger anhaenger, IReadOnlyList<Trailerauftrag> auftraege, bool disponent,
        IEnumerable<Dispofahrer> fahrer, IReadOnlyList<Fahrauftrag> alle, int nutzer,
        IReadOnlyList<Dispoleerfahrt> leerfahrten, IReadOnlyList<Disponiederlassung> niederlassungen)
    {
        // Must be set before BaueKette, which turns each own empty trip into a chain link.
        Leerfahrten = leerfahrten;
        // The last entry supplies Auftrag and Zuteilung; with no entries both are null and the row
        // counts as free.
        Trailerauftrag? letzter = auftraege.Count > 0 ? auftraege[^1] : null;
        Fahrauftrag? auftrag = letzter?.Auftrag;
        Fahrauftragszuteilung? zuteilung = letzter?.Zuteilung;
        Anhaenger = anhaenger;
        Auftraege = auftraege;
        Auftrag = auftrag;
        Zuteilung = zuteilung;
        KannEntfernen = auftrag != null && Disporegeln.DarfZuteilungEntfernen(auftrag, disponent);
        // Planning needs a dispatcher, and once the row has an order the rules must also allow
        // changing its stages.
        KannPlanen = disponent && (auftrag == null || Disporegeln.DarfEtappenAendern(auftrag, disponent));
        // Without an assignment the driver is free only if the trailer has no fixed driver.
        FahrerFrei = zuteilung == null ? anhaenger.FahrerId == null : Disporegeln.DarfFahrerWaehlen(zuteilung);
        Fahrerwahl = zuteilung == null
            ? Disporegeln.ErlaubteFahrer(anhaenger, fahrer)
            : Disporegeln.ErlaubteFahrer(zuteilung, fahrer);
        // BaueKette reads Fahrerwahl and Leerfahrten, and SetzeZuladungen reads Kette and
        // KannPlanen, so all of these must already be set.
        Kette = BaueKette();
        SetzeZuladungen(alle);
        Dispofahrer? feststehend = fahrer.FirstOrDefault(kandidat => kandidat.Id == FahrerId);
        // Stays empty while any link is driving; otherwise it holds the current driver's pause
        // text at the current UTC time, or stays empty if no driver matches FahrerId.
        Pausentext = Kette.Any(glied => glied.Faehrt) ? "" : feststehend?.Pausentext(DateTime.UtcNow) ?? "";
        // Ziele and Leerziele read Ende, which depends on Kette, so they can only be built after
        // the chain.
        Ziele = BaueZiele(alle);
        // OrderBy on a bool sorts false first, so targets that are not branches come before
        // branches.
        Leerziele = KannPlanen
            ? Leerfahrtregeln.Leerziele(anhaenger, Ende, niederlassungen, alle)
                .OrderBy(ziel => ziel.IstNiederlassung)
                .Select(ziel => new Leerzielknopf(this, ziel))
                .ToList()
            : new List<Leerzielknopf>();
        // Takes the first order of the row, in entry order, for which a return freight is
        // possible.
        Rueckfrachthin = KannPlanen
            ? auftraege.Select(eintrag => eintrag.Auftrag)
                .FirstOrDefault(kandidat => Rueckfrachtregeln.Moeglich(kandidat, anhaenger.Id, alle))
            : null;
        ZieleOffen = false;
        // Vorbelegung: der angemeldete Nutzer, sonst der erste erlaubte Fahrer
        GewaehlterFahrer = Fahrerwahl.FirstOrDefault(kandidat => kandidat.Id == nutzer) ?? Fahrerwahl.FirstOrDefault();
        Festwahl = disponent
            ? new[] { new Dispofahrer(0, Uebersetzung.Text("Niemand, Fahrer je Fahrt wählen"), "", 0, null) }
                .Concat(fahrer).ToList()
            : Array.Empty<Dispofahrer>();
        // A trailer without a fixed driver maps to 0 and so selects the "nobody" entry; for
        // non-dispatchers Festwahl is empty and this stays null.
        FesterFahrer = Festwahl.FirstOrDefault(kandidat => kandidat.Id == (anhaenger.FahrerId ?? 0));
    }

    public Dispoanhaenger Anhaenger { get; }
    public IReadOnlyList<Trailerauftrag> Auftraege { get; }
    public Fahrauftrag? Auftrag { get; }
    public Fahrauftragszuteilung? Zuteilung { get; }

    public int AnhaengerId => Anhaenger.Id;
    public int Spiel => Anhaenger.Spiel;
    public string SpielKurz => Spiel == 1 ? "ATS" : "ETS2";
    public int FahrerId => Zuteilung?.FahrerId ?? Anhaenger.FahrerId ?? 0;
    public string Fahrer => Zuteilung?.Fahrer ?? Anhaenger.Fahrer ?? Uebersetzung.Text("kein fester Fahrer");
    public bool FahrerFrei { get; }

    public string Kennzeichen => Anhaenger.Kennzeichen.Length > 0 ? Anhaenger.Kennzeichen : Anhaenger.Name;

    public string Laenderkuerzel => Laenderkennung.Kuerzel(
        Anhaenger.Land.Length > 0 ? Anhaenger.Land : Zuteilung?.Heimatland, Spiel == 1);

    public string Anhaengertext => $"{Anhaenger.Name}, {Anhaenger.Kapazitaet:N0} t";

    public string Anhaengerart => $"{Ladungsarten.Name(Anhaenger.Ladung)}, {Anhaenger.Kapazitaet:N0} t";

    public string Auftragsnummer => Auftraege.Count != 0
        ? string.Join(" → ", Auftraege.Select(eintrag => $"#{eintrag.Auftrag.Id}"))
        : Uebersetzung.Text("frei");

    public string Auftragstext => Auftraege.Count != 0 ? Auftraege[0].Auftrag.Frachttext : "";

    public bool HatFahrten => Kette.Any(glied => glied.IstFahrt);

    public string Standtext => Kette.Any(glied => glied.Faehrt)
        ? Uebersetzung.Text("fährt")
        : HatFahrten ? Uebersetzung.Text("verplant") : Uebersetzung.Text("frei");

    public string Pausentext { get; }

    public bool HatPause => Pausentext.Length > 0;

    public string Fahrtenzahl =>
        $"{Auftraege.Sum(eintrag => eintrag.Zuteilung.FahrtenGeplant)} ({Anhaenger.Kapazitaet:N0} t)";

    /// <summary>
    /// Counts every stage of every assignment, including done stages and each part of a shared
    /// load. TourKm instead reads only the chain, which holds open stages only, and counts a shared
    /// load once: loaded trips of 120 and 150 km at the same chain position plus a 40 km empty trip
    /// give 190.
    /// </summary>
    public string Kmtext =>
        $"{Auftraege.Sum(eintrag => eintrag.Zuteilung.Etappen.Sum(etappe => etappe.Km ?? 0)):N0} km";

    // Sammelladungen an derselben Kettenstelle zählen nur einmal, mit ihrer längsten Etappe
    public int TourKm => Kette
        .Where(glied => glied != null && glied.IstFahrt && glied.Etappe != null)
        .GroupBy(glied => glied != null && glied.Beladen && glied.Eigen == null
            ? "k" + glied.Etappe.Kettenstelle
            : "g" + glied.GetHashCode())
        .Sum(fahrt => fahrt.Max(glied => glied.Etappe.Km ?? 0));

    /// <summary>
    /// Counts unloaded stages and own empty trips one by one; when it is 0, Tourtext leaves out the
    /// empty share.
    /// </summary>
    public int LeerKm => Kette.Where(glied => glied != null && glied.IstFahrt && !glied.Beladen && glied.Etappe != null)
        .Sum(glied => glied.Etappe.Km ?? 0);

    public bool HatTourKm => TourKm > 0;

    public string Tourtext => LeerKm > 0
        ? Uebersetzung.Text("Tour gesamt {0:N0} km, davon {1:N0} km leer", TourKm, LeerKm)
        : Uebersetzung.Text("Tour gesamt {0:N0} km", TourKm);

    /// <summary>
    /// With orders, the first entry's assignment gives the location; otherwise the trailer's own
    /// city and company.
    /// </summary>
    public (string Stadt, string Firma) Standort => Auftraege.Count != 0
        ? (Auftraege[0].Zuteilung.Standort, Auftraege[0].Zuteilung.Standortfirma)
        : (Anhaenger.Stadt, Anhaenger.Firma);

    // Fahrer für die Etappen-Wahl
    public IReadOnlyList<Dispofahrer> Fahrerwahl { get; }

    public IReadOnlyList<Kettenglied> Kette { get; }
    public IReadOnlyList<Zielknopf> Ziele { get; }
    public IReadOnlyList<Dispoleerfahrt> Leerfahrten { get; }
    public IReadOnlyList<Leerzielknopf> Leerziele { get; }
    public bool HatLeerziele => Leerziele.Count > 0;
    public Fahrauftrag? Rueckfrachthin { get; }
    public bool HatRueckfrachtknopf => Rueckfrachthin != null;

    public string Rueckfrachtknopftext => Rueckfrachthin == null
        ? ""
        : Uebersetzung.Text("Rückfracht nach {0}", Stadtanzeige.Name(Rueckfrachthin.VonStadt));

    public bool ZeigeRueckfrachtwahl => Rueckfrachtauswahl != null;

    public string Rueckfrachttitel => Rueckfrachtauswahl == null
        ? ""
        : Uebersetzung.Text("Rückfracht {0} nach {1}: Start, Ladung, Ziel", Stadtanzeige.Name(Rueckfrachtauswahl.VonStadt),
            Stadtanzeige.Name(Rueckfrachtauswahl.NachStadt));

    public string Rueckfrachtpreis => Rueckfrachtauswahl?.Preistext ?? "";

    public bool KannRueckfrachtAnlegen => Rueckstart != null && Rueckladung != null && Rueckziel != null;

    // Wohin die Tour zuletzt führt: letztes Glied der Kette, sonst der Standort
    public (string Stadt, string Firma) Ende => Kette.Count > 1
        ? (Kette[^1].Stadt, Kette[^1].Firma)
        : Standort;

    /// <summary>
    /// Ende: once there are trips the chain always ends with a place link, so the last link is the
    /// destination of the last trip. A chain of one link holds only the start place, and then
    /// Standort is used.
    /// </summary>
    public string Endeort => Disporegeln.Ort(Ende.Stadt, Ende.Firma);

    public bool ZeigeFrachtwahl => Frachtabhier != null;

    public string Frachtwahltitel => Frachtabhier == null
        ? ""
        : Uebersetzung.Text("Fracht ab {0}, {1:N0} t: Start, Ladung, Ziel, Firma", Frachtabhier.Ort, Frachtabhier.Tonnen);

    /// <summary>
    /// Converts cents to whole currency units, for example 123456 cents are 1234.56, shown as 1,235
    /// with the current culture's separators.
    /// </summary>
    public string Frachtpreis => Eigenziel == null
        ? ""
        : (Eigenziel.PreisCents / 100m).ToString("N0") + " " + Eigenziel.Zeichen;

    public bool KannFrachtAnlegen => Eigenstart != null && Eigenladung != null && Eigenziel != null && Eigenfirma != null;

    public int Angebotezahl { get; set; }

    public bool ZeigeAngebote => KannPlanen && Angebotezahl > 0;

    public string Angebotetext => Angebotezahl == 1
        ? Uebersetzung.Text("1 Angebot ab hier")
        : Uebersetzung.Text("{0} Angebote ab hier", Angebotezahl);

    public bool KannEntfernen { get; }
    public bool KannPlanen { get; }
    public bool KannZieleWaehlen => KannPlanen && (Ziele.Count > 0 || Leerziele.Count > 0);

    /// <summary>
    /// Choosing a driver here is only possible before the row has an assignment, and only while
    /// targets exist or the freight form is open.
    /// </summary>
    public bool KannFahrerWaehlen => KannPlanen && Zuteilung == null && FahrerFrei && Fahrerwahl.Count > 1
        && (Ziele.Count > 0 || ZeigeFrachtwahl);

    // Noch keine Zuteilung
    public bool IstFrei => Zuteilung == null;

    // Geklappte und gewählte Dinge bleiben beim Neuaufbau der Anzeige erhalten
    public void UebernimmAnzeige(Trailerzeile alt)
    {
        // Open panels are copied as they are, while selections below are only kept if they still
        // fit the new row.
        Aufgeklappt = alt.Aufgeklappt;
        ZieleOffen = alt.ZieleOffen;
        FestOffen = alt.FestOffen;
        // The chosen driver is kept only if it is still in the allowed list, as the entry of the new
        // list (the list's own item, so a driver choice shows it). Otherwise the default from the
        // constructor stays.
        if (alt.GewaehlterFahrer is { } fahrer && Fahrerwahl.FirstOrDefault(kandidat => kandidat.Id == fahrer.Id) is { } neuer)
        {
            GewaehlterFahrer = neuer;
        }
        // The freight form is kept only if it still starts at the tour's end city, compared
        // ignoring case.
        Frachtabhier? alteFracht = alt.Frachtabhier;
        if (alteFracht != null && string.Equals(alteFracht.Stadt, Ende.Stadt, StringComparison.OrdinalIgnoreCase))
        {
            // Setting Frachtabhier first runs the cascade and preselects first options. Each later
            // assignment then restores the old value and resets only the levels below it, so the
            // top-down order is what makes all old values survive.
            Frachtabhier = alteFracht;
            Eigenstart = alt.Eigenstart;
            Eigenladung = alt.Eigenladung;
            Eigenziel = alt.Eigenziel;
            Eigenfirma = alt.Eigenfirma;
        }
        Rueckfrachtauswahl? alteRueckfracht = alt.Rueckfrachtauswahl;
        // The return freight selection is kept only while it still belongs to the same outgoing
        // order; it is restored top-down for the same reason as the freight form.
        if (alteRueckfracht != null && Rueckfrachthin?.Id == alteRueckfracht.HinId)
        {
            Rueckfrachtauswahl = alteRueckfracht;
            Rueckstart = alt.Rueckstart;
            Rueckladung = alt.Rueckladung;
            Rueckziel = alt.Rueckziel;
        }
        // Links are matched by stage Id, and place links have no stage and are skipped; a link
        // without a match in the old chain stays closed.
        foreach (Kettenglied glied in Kette.Where(glied => glied.Etappe != null))
        {
            Kettenglied? gleicher = alt.Kette
                .FirstOrDefault(kandidat => kandidat.Etappe?.Id == glied.Etappe?.Id);
            if (gleicher != null)
            {
                glied.Offen = gleicher.Offen;
            }
        }
    }

    public Fahrauftragszuteilung LeereZuteilung(Fahrauftrag auftrag)
    {
        // The empty assignment starts where the tour ends, using the chosen driver or else the
        // row's current driver.
        return Disporegeln.LeereZuteilung(
            Anhaenger with { Stadt = Ende.Stadt, Firma = Ende.Firma },
            GewaehlterFahrer?.Id ?? FahrerId,
            GewaehlterFahrer?.Name ?? Fahrer);
    }

    private List<Kettenglied> BaueKette()
    {
        (string stadt, string firma) = Standort;
        // The chain always starts with the current location, marked as the first link.
        List<Kettenglied> kette = new() { Kettenglied.Ort(this, stadt, firma, true) };
        List<(Kettenglied Glied, Etappe Etappe)> fahrten = new();
        foreach (Trailerauftrag eintrag in Auftraege)
        {
            // Only stages that are not done take part, so the chain shows remaining work.
            fahrten.AddRange(eintrag.Zuteilung.Etappen.Where(etappe => !etappe.Erledigt)
                .Select(etappe => (Kettenglied.Fahrt(this, eintrag.Auftrag, eintrag.Zuteilung, etappe, Fahrerwahl), etappe)));
        }
        fahrten.AddRange(Leerfahrten.Select(fahrt => (Kettenglied.Leerfahrt(this, fahrt, Fahrerwahl), fahrt.AlsEtappe())));
        // Sorts by chain position. At equal positions, order trips come before own empty trips,
        // because false sorts first, and the stable sort keeps entry order otherwise.
        List<(Kettenglied Glied, Etappe Etappe)> nachOrt = fahrten.OrderBy(eintrag => eintrag.Etappe.Kettenstelle)
            .ThenBy(eintrag => eintrag.Glied.Eigen != null).ToList();
        for (int i = 0; i < nachOrt.Count; i++)
        {
            kette.Add(nachOrt[i].Glied);
            // A place is added after each trip except inside a shared load. For loaded trips A and
            // B at position 2 and an empty trip C at 3, the chain is start, A, B, place of B, C,
            // place of C.
            if (i + 1 >= nachOrt.Count || !GleicheLadung(nachOrt[i], nachOrt[i + 1]))
            {
                kette.Add(Kettenglied.Ort(this, nachOrt[i].Etappe.Nach, nachOrt[i].Etappe.NachFirma, false));
            }
        }
        return kette;
    }

    private static bool GleicheLadung((Kettenglied Glied, Etappe Etappe) a, (Kettenglied Glied, Etappe Etappe) b)
    {
        // Two trips form one shared load only if neither is an own empty trip, both are loaded and
        // both have the same chain position.
        return a.Glied.Eigen == null && b.Glied.Eigen == null && a.Etappe.Beladen && b.Etappe.Beladen
            && a.Etappe.Kettenstelle == b.Etappe.Kettenstelle;
    }

    // Beladene Fahrten an derselben Kettenstelle bilden eine Sammelladung; die letzte bekommt die Zuladeknöpfe
    private void SetzeZuladungen(IReadOnlyList<Fahrauftrag> alle)
    {
        // Links are grouped by chain position over loaded order trips only; the tonnes of a group
        // together are what the trailer already carries there.
        foreach (IGrouping<long, Kettenglied> gruppe in Kette
            .Where(glied => glied != null && glied.Beladen && glied.Eigen == null && glied.Etappe != null)
            .GroupBy(glied => glied.Etappe.Kettenstelle))
        {
            List<Kettenglied> fahrten = gruppe.ToList();
            decimal belegt = fahrten.Sum(glied => glied.Etappe.Tonnen);
            foreach (Kettenglied glied in fahrten)
            {
                glied.IstSammelladung = fahrten.Count > 1;
            }
            if (KannPlanen)
            {
                // The last link of a group in chain order sits right before the shared
                // destination, so the add-on buttons appear only there; the other links keep an
                // empty list.
                Kettenglied letzte = fahrten[^1];
                decimal frei = Sammelladungsregeln.Frei(Anhaenger.Kapazitaet, belegt);
                // Offers every order the rules report no error for, each with the tonnage that
                // fits the remaining capacity.
                letzte.Zuladungen = alle
                    .Where(auftrag => Sammelladungsregeln.Fehler(auftrag, Anhaenger, letzte.Etappe, belegt) == null)
                    .Select(auftrag => new Zuladeknopf(letzte, auftrag, Sammelladungsregeln.Zuladung(auftrag, frei)))
                    .ToList();
            }
        }
    }

    private List<Zielknopf> BaueZiele(IReadOnlyList<Fahrauftrag> alle)
    {
        // Keeps only target choices whose order starts at the tour's end.
        return Disporegeln.Zielwahlen(Anhaenger, Ende, alle)
            .Where(paar => Disporegeln.StehtAmStart(paar.Auftrag, Ende))
            .Select(paar => new Zielknopf(this, paar.Ziel, paar.Auftrag))
            .ToList();
    }

    public Trailerauftrag? Eintrag(Fahrauftrag auftrag) =>
        Auftraege.FirstOrDefault(eintrag => eintrag.Auftrag.Id == auftrag.Id);

    // Vorhandene Zuteilung des Auftrags, sonst Anschluss an die Zuteilung oder eine leere Zuteilung
    public Fahrauftragszuteilung Planungsstand(Fahrauftrag auftrag)
    {
        // Uses the order's own assignment if the row has one; otherwise continues the row's
        // assignment from Ende, or starts an empty assignment at Ende.
        return Eintrag(auftrag)?.Zuteilung ?? (Zuteilung != null
            ? Disporegeln.Anschluss(Zuteilung, Ende)
            : LeereZuteilung(auftrag));
    }

    public Etappenwunsch[] MitZiel(Zielknopf ziel)
    {
        // Plans the stages for a full trip of the chosen order, based on Planungsstand.
        return Disporegeln.MitVollerFahrt(ziel.Auftrag, Planungsstand(ziel.Auftrag), Ende);
    }

    partial void OnRueckfrachtauswahlChanged(Rueckfrachtauswahl? value)
    {
        // Each level preselects the first option of the next, and null clears the level below,
        // which in turn clears the rest; an empty option list also yields null.
        Rueckstart = value != null ? value.Starts.FirstOrDefault() : null;
    }

    partial void OnRueckstartChanged(Rueckfrachtstart? value)
    {
        Rueckladung = value != null ? value.Ladungen.FirstOrDefault() : null;
    }

    partial void OnRueckladungChanged(Rueckfrachtladung? value)
    {
        Rueckziel = value != null ? value.Ziele.FirstOrDefault() : null;
    }

    partial void OnFrachtabhierChanged(Frachtabhier? value)
    {
        // Same cascade for the freight form, ending with the company of the chosen target.
        Eigenstart = value != null ? value.Starts.FirstOrDefault() : null;
    }

    partial void OnEigenstartChanged(Frachtstart? value)
    {
        Eigenladung = value != null ? value.Ladungen.FirstOrDefault() : null;
    }

    partial void OnEigenladungChanged(Frachtwahl? value)
    {
        Eigenziel = value != null ? value.Ziele.FirstOrDefault() : null;
    }

    partial void OnEigenzielChanged(Frachtziel? value)
    {
        Eigenfirma = value != null ? value.Firmen.FirstOrDefault() : null;
    }
}
