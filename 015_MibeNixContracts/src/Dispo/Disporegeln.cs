using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Dispo;

public static class Disporegeln
{
    /// <summary>Die Dispo plant nur Fracht bis 400 Tonnen.</summary>
    public const decimal TonnenHoechstens = 400m;

    /// <summary>27 Tonnen, das gaengige Planengewicht. Die Kapazitaet des Fahrzeugs gewinnt, wenn sie groesser ist.</summary>
    public static readonly decimal Standardkapazitaet = 27m;

    /// <summary>42 Tonnen - darueber ist nur der Tieflader.</summary>
    public static readonly decimal KapazitaetHoechstens = 42m;

    public const int StadtHoechstens = 128;
    public const int FirmaHoechstens = 128;
    public const int FrachtHoechstens = 120;
    public const int BemerkungHoechstens = 500;

    /// <summary>Zwanzig Prozent je Tag Verzug, hoechstens hundert.</summary>
    public const int StrafprozentJeTag = 20;

    /// <summary>Zwanzig Prozent des Preises kostet das Loeschen eines Auftrags.</summary>
    public const int Loeschstrafprozent = 20;

    public const int EtappenHoechstens = 60;

    /// <summary>Wie viele Strassenkilometer auf einen Kartenkilometer kommen.</summary>
    public const double KmJeKartenkilometer = 24.5;

    /// <summary>Binnen dieser Tage vor der Faelligkeit laesst sich ein Auftrag noch aufschieben.</summary>
    public const int AufschubFensterTage = 2;

    /// <summary>Ein Aufschub dauert einen bis hoechstens fuenf Tage.</summary>
    public const int AufschubHoechstTage = 5;

    /// <summary>Drei Prozent des Preises kostet ein Aufschub.</summary>
    public const int AufschubAbzugProzent = 3;

    /// <summary>Die Fahrer, die gerade eine Etappe oder eine begonnene Leerfahrt fahren.</summary>
    public static IReadOnlySet<int> Disponierte(Dispoansicht ansicht)
    {
        var menge = new HashSet<int>();
        foreach (var auftrag in ansicht.Auftraege)
        {
            // Only assigned or running orders have driving legs that tie up a driver.
            if (auftrag.Zustand is not (Fahrauftragszustand.Vergeben or Fahrauftragszustand.Unterwegs))
            {
                continue;
            }

            foreach (var zuteilung in auftrag.Zuteilungen)
            {
                foreach (var etappe in zuteilung.Etappen.Where(etappe => etappe.Faehrt && !etappe.Erledigt))
                {
                    // The leg's own driver wins; with none set on the leg, the driver of the
                    // assignment counts.
                    menge.Add(etappe.FahrerId > 0 ? etappe.FahrerId : zuteilung.FahrerId);
                }
            }
        }

        // Without a list of empty runs the loop runs over nothing; only empty runs already begun
        // count.
        foreach (var leerfahrt in (ansicht.Leerfahrten ?? System.Array.Empty<Dispoleerfahrt>()).Where(leerfahrt => leerfahrt.Begonnen))
        {
            menge.Add(leerfahrt.FahrerId);
        }

        // Zero stands for no driver, so it never comes back in the set.
        menge.Remove(0);
        return menge;
    }

    /// <summary>Passt ein Wunsch in die Grenzen der Dispo?</summary>
    public static bool WunschGeht(Fahrauftragswunsch wunsch)
    {
        // Only game values 0 and 1 are accepted; cities and freight must be non-empty after
        // trimming, while firms and remark may be empty.
        return wunsch.Spiel is 0 or 1
            && StadtGeht(wunsch.VonStadt)
            && StadtGeht(wunsch.NachStadt)
            && wunsch.VonFirma.Trim().Length <= FirmaHoechstens
            && wunsch.NachFirma.Trim().Length <= FirmaHoechstens
            && (wunsch.Fracht.Trim().Length is > 0 and <= FrachtHoechstens)
            && TonnenGehen(wunsch.Tonnen)
            && Enum.IsDefined(typeof(Ladungsart), wunsch.Ladung)
            && wunsch.Bemerkung.Trim().Length <= BemerkungHoechstens;
    }

    private static bool StadtGeht(string stadt)
    {
        int laenge = stadt.Trim().Length;
        return laenge is > 0 and <= StadtHoechstens;
    }

    /// <summary>Ohne Tonnen geht es immer - sonst mehr als null und hoechstens <see cref="TonnenHoechstens"/>.</summary>
    public static bool TonnenGehen(decimal? tonnen)
    {
        // No tonnes at all is allowed; a given value must be above zero, so zero or negative
        // tonnes fail.
        return tonnen is null || tonnen is > 0m and <= TonnenHoechstens;
    }

    /// <summary>Ort mit Firma davor, die Stadt dahinter.</summary>
    public static string Ort(string stadt, string firma)
    {
        return firma.Length == 0 ? Stadtanzeige.Name(stadt) : firma + ", " + Stadtanzeige.Name(stadt);
    }

    /// <summary>Passt eine Etappe ueberhaupt in die Kette? Eine beladene traegt Tonnen bis zur Kapazitaet, eine leere keine.</summary>
    public static bool EtappeGeht(Etappenwunsch wunsch, decimal kapazitaet)
    {
        if (wunsch.Art is not (Etappenart.Beladen or Etappenart.LeerHin or Etappenart.LeerZurueck)
            || !StadtGeht(wunsch.Von)
            || !StadtGeht(wunsch.Nach)
            || (wunsch.VonFirma ?? "").Trim().Length > FirmaHoechstens
            || (wunsch.NachFirma ?? "").Trim().Length > FirmaHoechstens)
        {
            return false;
        }

        // A loaded leg needs tonnes above zero and at most the larger of the given capacity and
        // the standard 27; an empty leg must carry exactly zero tonnes.
        return (wunsch.Art != Etappenart.Beladen
            || (wunsch.Tonnen > 0m && wunsch.Tonnen <= Math.Max(kapazitaet, Standardkapazitaet)))
            && (wunsch.Art == Etappenart.Beladen || wunsch.Tonnen == 0m);
    }

    /// <summary>Wie viele Fahrten brauchen die Tonnen? Rundet auf; ohne Tonnen oder Kapazitaet ist es eine Fahrt.</summary>
    public static int AnzahlFahrten(decimal tonnen, decimal kapazitaet)
    {
        // Rounds up, so a part load costs a whole trip. Example: 60 tonnes at 27 capacity gives 60
        // / 27 ≈ 2.22, so 3 trips.
        return tonnen <= 0m || kapazitaet <= 0m ? 1 : (int)Math.Ceiling(tonnen / kapazitaet);
    }

    /// <summary>Ein Anhaenger taugt mit einer Kapazitaet ueber null und hoechstens <see cref="KapazitaetHoechstens"/>, ein Tieflader auch darueber.</summary>
    public static bool TaugtFuerDispo(Dispoanhaenger anhaenger)
    {
        // Trailers with zero capacity never count; above 42 tonnes only a low-loader counts.
        return anhaenger.Kapazitaet > 0m
            && (anhaenger.Kapazitaet <= KapazitaetHoechstens || anhaenger.Ladung == Ladungsart.Tieflader);
    }

    public static bool PasstAnhaenger(Ladungsart ladung, Dispoanhaenger anhaenger, int spiel)
        => anhaenger.Spiel == spiel && anhaenger.Ladung == ladung && TaugtFuerDispo(anhaenger);

    /// <summary>Passt der gefahrene Aufbau zum Auftrag? Ohne Angabe immer; ein Planen-Auftrag auch mit Container oder Flachbett,
    /// ein Tank-Auftrag auch mit Silo.</summary>
    public static bool PasstAufbau(Ladungsart ladung, Ladungsart? gefahren)
        => gefahren is null
            || gefahren == ladung
            || (ladung == Ladungsart.Plane && gefahren is Ladungsart.Container or Ladungsart.Flachbett)
            || (ladung == Ladungsart.Tank && gefahren == Ladungsart.Silo);

    /// <summary>Die Tonnen einer Fahrt: der offene Rest, hoechstens die Kapazitaet.</summary>
    public static decimal TonnenDieserFahrt(decimal tonnenOffen, decimal kapazitaet)
    {
        return tonnenOffen <= 0m ? 0m : Math.Min(kapazitaet, tonnenOffen);
    }

    /// <summary>
    /// Integer division rounds down; a planned count of zero or less counts as one trip, so this
    /// never divides by zero.
    /// </summary>
    public static long PreisJeFahrt(long preisCents, int fahrtenGeplant) => preisCents / Math.Max(1, fahrtenGeplant);

    /// <summary>Was eine Fahrt auszahlt - die letzte bekommt den ganzen Rest.</summary>
    public static long Auszahlung(long preisCents, int fahrtenGeplant, long schonAusgezahlt, bool letzte)
    {
        long rest = Math.Max(0L, preisCents - schonAusgezahlt);
        // Every trip but the last pays the rounded-down share, capped by what is left; the last
        // pays the whole rest, so rounding cents never get lost. Example: 1000 cents over 3 trips
        // pays 333, 333 and then 334.
        return letzte ? rest : Math.Min(PreisJeFahrt(preisCents, fahrtenGeplant), rest);
    }

    /// <summary>Der Verzug in Prozent: <see cref="StrafprozentJeTag"/> je Tag nach der Faelligkeit, hoechstens hundert.</summary>
    public static int Strafprozent(DateTime? faelligAm, DateTime heute)
    {
        if (faelligAm is not { } faellig)
        {
            return 0;
        }

        // Whole calendar days from the dates alone, so the time of day does not count. Example:
        // due on the 3rd, today the 6th gives 3 days, 3 × 20 = 60 percent; from the 8th on it
        // stays at 100.
        int tageVerzug = (heute.Date - faellig.Date).Days;
        return tageVerzug <= 0 ? 0 : Math.Min(100, tageVerzug * StrafprozentJeTag);
    }

    /// <summary>
    /// The percentage is clamped to 0 to 100 before use. Example: 5000 at 60 percent gives 3000
    /// cents.
    /// </summary>
    public static long StrafeCents(long auszahlung, int prozent) => auszahlung * Math.Clamp(prozent, 0, 100) / 100L;

    /// <summary>
    /// Negative prices cost nothing. Example: 10000 cents cost 2000 to delete.
    /// </summary>
    public static long Loeschstrafe(long preisCents) => Math.Max(0L, preisCents) * Loeschstrafprozent / 100L;

    /// <summary>Wie viele Tonnen ein Auftrag noch unverplant hat, oder 0, wenn er keine Tonnen hat.</summary>
    public static decimal TonnenUnverplant(Fahrauftrag auftrag) => auftrag.Tonnen is { } tonnen ? Math.Max(0m, tonnen - auftrag.TonnenGeplant) : 0m;

    /// <summary>Wie viel die naechste Ladung tragen soll: der unverplante Rest, hoechstens die Kapazitaet; ohne Tonnen die volle Kapazitaet.</summary>
    public static decimal NaechsteLadung(Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung)
    {
        // A capacity of zero or less falls back to the standard 27 tonnes.
        decimal kapazitaet = zuteilung.Kapazitaet > 0m ? zuteilung.Kapazitaet : Standardkapazitaet;

        // An order with tonnes gets the unplanned rest capped at the capacity; one without tonnes
        // gets a full load.
        return auftrag.Tonnen is { } _ ? TonnenDieserFahrt(TonnenUnverplant(auftrag), kapazitaet) : kapazitaet;
    }

    /// <summary>Die offenen Etappen plus, falls noetig, die Anfahrt und die beladene Fahrt - vom Ende der Zuteilung aus.</summary>
    public static Etappenwunsch[] MitVollerFahrt(Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung)
    {
        return MitVollerFahrt(auftrag, zuteilung, Ende(zuteilung));
    }

    /// <summary>Wie oben, mit dem Ende, von dem aus die Fahrt faehrt.</summary>
    public static Etappenwunsch[] MitVollerFahrt(Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung, (string Stadt, string Firma) ende)
    {
        var last = new Etappenwunsch(Etappenart.Beladen, auftrag.VonStadt, auftrag.NachStadt, NaechsteLadung(auftrag, zuteilung), auftrag.VonFirma, auftrag.NachFirma);

        // At the start already, no empty run to the pickup is added; otherwise an empty run from
        // the chain's end to the start of the order comes before the loaded leg.
        if (StehtAmStart(auftrag, ende))
        {
            return [.. Offene(zuteilung), last];
        }

        var (von, firma) = ende;
        return [.. Offene(zuteilung), new Etappenwunsch(Etappenart.LeerHin, von, auftrag.VonStadt, 0m, firma, auftrag.VonFirma), last];
    }

    /// <summary>Steht der Zug am Start dieses Fahrauftrags? Stadt und Firma, wobei eine leere Firma jede zulaesst.</summary>
    public static bool StehtAmStart(Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung)
    {
        return StehtAmStart(auftrag, Ende(zuteilung));
    }

    public static bool StehtAmStart(Fahrauftrag auftrag, (string Stadt, string Firma) ende)
    {
        // Compares without regard to case; an empty firm at the end matches any firm at the start.
        return string.Equals(ende.Stadt, auftrag.VonStadt, System.StringComparison.OrdinalIgnoreCase)
            && (ende.Firma.Length == 0 || string.Equals(ende.Firma, auftrag.VonFirma, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Wohin die Leerfahrt fuehrt: zum Start, wenn der Zug nicht dort steht, sonst zum Ziel (<see cref="StehtAmStart(Fahrauftrag, Fahrauftragszuteilung)"/>).</summary>
    public static (string Stadt, string Firma) Leervorschlag(Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung)
    {
        // Standing at the start, the empty run goes on to the destination; otherwise it goes to
        // the start.
        return StehtAmStart(auftrag, zuteilung) ? (auftrag.NachStadt, auftrag.NachFirma) : (auftrag.VonStadt, auftrag.VonFirma);
    }

    /// <summary>Hat der Auftrag noch unverplante Tonnen? Ohne Tonnen immer.</summary>
    public static bool TonnenOffen(Fahrauftrag auftrag) => auftrag.Tonnen is not { } _ || TonnenUnverplant(auftrag) > 0m;

    /// <summary>Die nicht erledigten Auftraege, die der Anhaenger noch fahren kann - die am Ende des Zuges beginnenden zuerst, dann nach Id.</summary>
    public static (Zielwahl Ziel, Fahrauftrag Auftrag)[] Zielwahlen(Dispoanhaenger anhaenger, (string Stadt, string Firma) ende, IEnumerable<Fahrauftrag> alle)
    {
        return alle
            .Where(auftrag => !auftrag.IstErledigt && TonnenOffen(auftrag) && PasstAnhaenger(auftrag.Ladung, anhaenger, auftrag.Spiel))
            .Where(auftrag => auftrag.DarfAnhaenger(anhaenger.Id, alle))
            .OrderByDescending(auftrag => StehtAmStart(auftrag, ende))
            .ThenBy(auftrag => auftrag.Id)
            .Select(auftrag => (new Zielwahl(auftrag.NachStadt, auftrag.NachFirma, Voll: true), auftrag))
            .ToArray();
    }

    /// <summary>Die Zuteilung, die dort weiterfaehrt, wo die vorige endet - ohne ihre Etappen und mit zurueckgesetzten Zaehlern.</summary>
    public static Fahrauftragszuteilung Anschluss(Fahrauftragszuteilung vorige)
    {
        return Anschluss(vorige, Ende(vorige));
    }

    public static Fahrauftragszuteilung Anschluss(Fahrauftragszuteilung vorige, (string Stadt, string Firma) ende)
    {
        // The copy keeps driver, trailer and the rest of the earlier assignment, but starts with
        // no legs, zero trips and zero tonnes driven from the new position.
        return vorige with { Etappen = System.Array.Empty<Etappe>(), Standort = ende.Stadt, Standortfirma = ende.Firma, FahrtenErledigt = 0, TonnenGefahren = 0m };
    }

    /// <summary>Das Ende der Kette - das Ziel der letzten Etappe, sonst der Standort.</summary>
    public static (string Stadt, string Firma) Ende(Fahrauftragszuteilung zuteilung)
    {
        // With no legs the chain ends where the trailer stands.
        return zuteilung.Etappen.LastOrDefault() is { } letzte ? (letzte.Nach, letzte.NachFirma) : (zuteilung.Standort, zuteilung.Standortfirma);
    }

    /// <summary>Die Kette vom Standort an, gefolgt von den Etappen der Zuteilung.</summary>
    public static IReadOnlyList<Etappe> Kette(Fahrauftragszuteilung zuteilung)
    {
        // The chain always begins with a location entry that counts as done, so even an assignment
        // without legs has one element.
        var kette = new List<Etappe>
        {
            new(0, 0, Etappenart.Standort, zuteilung.Standort, "", 0, true, zuteilung.Standortfirma)
        };
        kette.AddRange(zuteilung.Etappen);
        return kette;
    }

    /// <summary>Schaetzt die Strassenkilometer zwischen zwei Kartenpunkten.</summary>
    public static int SchaetzeKm(double x1, double z1, double x2, double z2)
    {
        // The map distance is divided by 1000 to give map kilometres, then scaled to road
        // kilometres. Example: a distance of 2000 gives 2 × 24.5 = 49 km.
        return (int)Math.Round(Ankunftsregeln.Abstand(x1, z1, x2, z2) / 1000.0 * KmJeKartenkilometer);
    }

    /// <summary>Die nicht erledigten Etappen als Wuensche, mit dem Fahrer, wenn einer gesetzt ist.</summary>
    public static Etappenwunsch[] Offene(Fahrauftragszuteilung zuteilung)
    {
        return zuteilung.Etappen.Where(etappe => !etappe.Erledigt)
            .Select(etappe => new Etappenwunsch(etappe.Art, etappe.Von, etappe.Nach, etappe.Tonnen, etappe.VonFirma, etappe.NachFirma, etappe.FahrerId > 0 ? etappe.FahrerId : null))
            .ToArray();
    }

    /// <summary>Die offenen Etappen vor der angegebenen - oder alle, wenn sie nicht offen ist.</summary>
    public static Etappenwunsch[] BisVor(Fahrauftragszuteilung zuteilung, int etappeId)
    {
        // The index is counted among the open legs only, so it lines up with the result of Offene.
        int index = zuteilung.Etappen.Where(etappe => !etappe.Erledigt).ToList().FindIndex(etappe => etappe.Id == etappeId);
        // An id that is not open, or is unknown, returns all open legs.
        return index >= 0 ? Offene(zuteilung)[..index] : Offene(zuteilung);
    }

    /// <summary>Die offenen Etappen, wobei die angegebene den Fahrer bekommt.</summary>
    public static Etappenwunsch[] MitFahrer(Fahrauftragszuteilung zuteilung, int etappeId, int fahrerId)
    {
        var offen = zuteilung.Etappen.Where(etappe => !etappe.Erledigt).ToList();
        Etappenwunsch[] wuensche = Offene(zuteilung);
        // Open legs and wishes share the same order, so the same index points to the same leg.
        for (int i = 0; i < offen.Count; i++)
        {
            if (offen[i].Id == etappeId)
            {
                wuensche[i] = wuensche[i] with { FahrerId = fahrerId };
            }
        }

        return wuensche;
    }

    public static bool DarfFahrerWaehlen(Fahrauftragszuteilung zuteilung) => !zuteilung.FesterFahrerId.HasValue;

    /// <summary>Mit festem Fahrer nur dieser, sonst alle.</summary>
    public static Dispofahrer[] ErlaubteFahrer(Fahrauftragszuteilung zuteilung, IEnumerable<Dispofahrer> alle)
    {
        return zuteilung.FesterFahrerId is { } fest ? alle.Where(fahrer => fahrer.Id == fest).ToArray() : alle.ToArray();
    }

    public static Dispofahrer[] ErlaubteFahrer(Dispoanhaenger anhaenger, IEnumerable<Dispofahrer> alle)
    {
        return anhaenger.FahrerId is { } fest ? alle.Where(fahrer => fahrer.Id == fest).ToArray() : alle.ToArray();
    }

    /// <summary>Eine Zuteilung ohne Etappen am Standort des Anhaengers.</summary>
    public static Fahrauftragszuteilung LeereZuteilung(Dispoanhaenger anhaenger, int fahrerId, string fahrer)
    {
        return new Fahrauftragszuteilung(fahrerId, fahrer, anhaenger.Id, anhaenger.Name, anhaenger.Kapazitaet, anhaenger.Stadt, 0, 0m,
            System.Array.Empty<Etappe>(), anhaenger.Firma, anhaenger.Kennzeichen, anhaenger.FahrerId, "", "", "", 0);
    }

    public static bool FahrerErlaubt(Fahrauftragszuteilung zuteilung, int fahrerId)
    {
        return zuteilung.FesterFahrerId is not { } fest || fest == fahrerId;
    }

    /// <summary>Alle nicht erledigten Etappen ausser der letzten.</summary>
    public static Etappenwunsch[] OhneLetzte(Fahrauftragszuteilung zuteilung)
    {
        Etappenwunsch[] offene = Offene(zuteilung);
        // With no open legs the empty array comes back as it is.
        return offene.Length == 0 ? offene : offene[..^1];
    }

    /// <summary>Der laufende Abschnitt (Anfahrt, Leerfahrt oder Beladene), sonst <c>null</c>.</summary>
    public static Etappe? Aktuelle(IEnumerable<Etappe> etappen)
    {
        // The location entry is skipped, so only a real leg counts as the current one.
        return etappen.FirstOrDefault(etappe => etappe.Art != Etappenart.Standort && !etappe.Erledigt);
    }

    /// <summary>Die naechste nicht erledigte beladene Etappe zwischen den beiden Staedten.</summary>
    public static Etappe? NaechsteBeladene(IEnumerable<Etappe> etappen, string vonStadt, string nachStadt)
    {
        return etappen.Where(etappe => !etappe.Erledigt)
            .FirstOrDefault(etappe => etappe.Beladen
                && string.Equals(etappe.Von, vonStadt, System.StringComparison.OrdinalIgnoreCase)
                && string.Equals(etappe.Nach, nachStadt, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Der Disponent teilt zu, solange der Auftrag offen oder uebernommen ist und noch Tonnen offen hat.</summary>
    public static bool DarfZuteilen(Fahrauftrag auftrag, bool disponent)
    {
        // Beyond the role and the state, at least some tonnes must still be open.
        return disponent && (auftrag.IstOffen || auftrag.IstUebernommen) && auftrag.TonnenOffen > 0m;
    }

    public static bool DarfZuteilungEntfernen(Fahrauftrag auftrag, bool disponent)
    {
        return disponent && auftrag.IstUebernommen;
    }

    public static bool DarfEtappenAendern(Fahrauftrag auftrag, bool disponent)
    {
        return disponent && auftrag.IstUebernommen;
    }

    /// <summary>Aufschieben darf der Disponent einen offenen oder uebernommenen, noch nicht aufgeschobenen Auftrag mit Preis,
    /// binnen <see cref="AufschubFensterTage"/> Tagen vor der Faelligkeit.</summary>
    public static bool DarfAufschieben(Fahrauftrag auftrag, bool disponent, DateTime heute)
    {
        // A missing price, a price of zero or less, or no due date rules out a deferral.
        if (!disponent
            || !(auftrag.IstOffen || auftrag.IstUebernommen)
            || auftrag.Aufgeschoben
            || auftrag.PreisCents is not > 0L
            || auftrag.FaelligAm is not { } faellig)
        {
            return false;
        }

        // Counts whole days up to the due date; overdue orders give a negative count and cannot be
        // deferred. Example: due in 2 days is still allowed, in 3 days is not.
        int tageBisFaellig = (faellig.Date - heute.Date).Days;
        return tageBisFaellig >= 0 && tageBisFaellig <= AufschubFensterTage;
    }

    public static bool AufschubTaugt(int tage) => tage is >= 1 and <= AufschubHoechstTage;

    /// <summary>
    /// Negative prices cost nothing. Example: 10000 cents cost 300 cents to defer; integer division
    /// drops fractions of a cent.
    /// </summary>
    public static long Aufschubabzug(long preisCents) => Math.Max(0L, preisCents) * AufschubAbzugProzent / 100L;

    /// <summary>Loeschen darf der Disponent jeden offenen oder uebernommenen Auftrag.</summary>
    public static bool DarfLoeschen(Fahrauftrag auftrag, bool disponent)
    {
        return disponent && (auftrag.IstOffen || auftrag.IstUebernommen);
    }

    /// <summary>Der Disponent sieht alle Auftraege, ein Fahrer die, bei denen er mitfaehrt - ohne abgebrochene, erledigte zuletzt,
    /// dann nach Faelligkeit (ohne Faelligkeit dahinter) und Id.</summary>
    public static IReadOnlyList<Fahrauftrag> Planung(IEnumerable<Fahrauftrag> auftraege, int nutzer, bool disponent)
    {
        return auftraege.Where(auftrag => auftrag.Zustand != Fahrauftragszustand.Abgebrochen)
            .Where(auftrag => disponent || auftrag.FaehrtMit(nutzer))
            .OrderBy(auftrag => auftrag.Zustand == Fahrauftragszustand.Erledigt)
            .ThenBy(auftrag => !auftrag.FaelligAm.HasValue)
            .ThenBy(auftrag => auftrag.FaelligAm)
            .ThenBy(auftrag => auftrag.Id)
            .ToList();
    }
}
