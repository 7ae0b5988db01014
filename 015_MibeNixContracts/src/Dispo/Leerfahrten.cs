/*
 * These static rules decide which empty trailer runs are allowed, how they are paid and which
 * empty destinations are offered. A trimmed, case-insensitive place comparison sits under all of
 * them. A company counts only when both sides name one. Planfehler uses this comparison to check a
 * proposed leg plan against the recorded legs and the order. Leerziele uses it to leave out
 * destinations that equal the chain's current end.
 */
namespace MibeNix.Contracts.Dispo;

using MibeNix.Contracts.Updates;

/// <summary>Die Spielregeln für Leerfahrten.</summary>
public static class Leerfahrtregeln
{
  /// <summary>Die erste Fassung, ab der die Regeln gelten.</summary>
  public static readonly Version AbFassung = new(2, 25, 0);

  /// <summary>Die Bezahlung für eine Leerfahrt in Cent je Kilometer.</summary>
  public const long CentsJeKm = 1800;

  public const int OffenHoechstens = 5;

  /// <summary>Ob die Fassung mindestens <see cref="AbFassung"/> ist.</summary>
  public static bool FassungReicht(string fassung) => Version.TryParse(fassung, out var v) && v.Dreistellig() >= AbFassung;

  /// <summary>Die Bezahlung in Cent zur gefahrenen Strecke, nie negativ.</summary>
  public static long BezahlungCents(double km) => (long)Math.Round(Math.Max(0, km) * CentsJeKm);

  /// <summary>
  /// Both sides are trimmed and compared ordinally, ignoring case, so " Berlin" equals "berlin". A
  /// null argument throws.
  /// </summary>
  private static bool Gleich(string a, string b) => a.Trim().Equals(b.Trim(), StringComparison.OrdinalIgnoreCase);

  /// <summary>Gleiche Stadt und gleiche Firma. Ist eine der Firmen leer, reicht die Stadt.</summary>
  public static bool GleicherOrt(string stadtA, string firmaA, string stadtB, string firmaB) => Gleich(stadtA, stadtB) && (firmaA.Trim().Length == 0 || firmaB.Trim().Length == 0 || Gleich(firmaA, firmaB));

  /// <summary>
  /// True only for a LeerZurueck leg that ends at the order's origin, so the trailer returns empty
  /// to where the order starts.
  /// </summary>
  public static bool IstPendelrueckfahrt(Etappenart art, string nachStadt, string nachFirma, string auftragVon, string auftragVonFirma) => art == Etappenart.LeerZurueck && GleicherOrt(nachStadt, nachFirma, auftragVon, auftragVonFirma);

  /// <summary>
  /// True when preisart is 0, for every loaded leg, and for such a return leg. Otherwise it is
  /// false.
  /// </summary>
  public static bool AusDemAuftragspreis(int preisart, Etappenart art, string nachStadt, string nachFirma, string auftragVon, string auftragVonFirma) => preisart == 0 || art == Etappenart.Beladen || IstPendelrueckfahrt(art, nachStadt, nachFirma, auftragVon, auftragVonFirma);

  /// <summary>
  /// The comparison reads as (a is loaded) == (b is loaded). A missing company becomes empty, which
  /// matches any company in the same city. The tonnages must also be equal.
  /// </summary>
  private static bool GleicheFahrt(Etappenwunsch a, Etappenwunsch b) => a.Art == Etappenart.Beladen == (b.Art == Etappenart.Beladen) && GleicherOrt(a.Von, a.VonFirma ?? "", b.Von, b.VonFirma ?? "") && GleicherOrt(a.Nach, a.NachFirma ?? "", b.Nach, b.NachFirma ?? "") && a.Tonnen == b.Tonnen;

  /// <summary>Der erste Fehler im Plan, oder <see langword="null"/>, wenn der Plan passt.</summary>
  public static string? Planfehler(Fahrauftrag auftrag, IReadOnlyList<Etappenwunsch> plan, IReadOnlyList<Etappenwunsch> bisher, string kettenende)
  {
    for (var i = 0; i < plan.Count; i++)
    {
      var wunsch = plan[i];
      // The first bisher.Count plan entries must repeat the recorded legs in order. A plan shorter
      // than bisher passes that part.
      if (i < bisher.Count)
      {
        if (!GleicheFahrt(wunsch, bisher[i])) return "falscher_start";
        continue;
      }
      // A new loaded leg must run exactly from the order's origin to its destination. A new empty
      // leg only has to end at the origin.
      if (wunsch.Art == Etappenart.Beladen
          ? !GleicherOrt(wunsch.Von, wunsch.VonFirma ?? "", auftrag.VonStadt, auftrag.VonFirma) || !GleicherOrt(wunsch.Nach, wunsch.NachFirma ?? "", auftrag.NachStadt, auftrag.NachFirma)
          : !GleicherOrt(wunsch.Nach, wunsch.NachFirma ?? "", auftrag.VonStadt, auftrag.VonFirma)) return wunsch.Art == Etappenart.Beladen ? "falsche_strecke" : "falsches_leerziel";
      // Only cities are compared here. With two recorded legs, entry 2 must start at kettenende
      // and entry 3 at plan[2].Nach.
      if (!(i == bisher.Count ? Gleich(kettenende, wunsch.Von) : Gleich(plan[i - 1].Nach, wunsch.Von))) return "falscher_start";
    }
    // An empty plan also returns null.
    return null;
  }

  public static IReadOnlyList<Leerziel> Leerziele(Dispoanhaenger anhaenger, (string Stadt, string Firma) ende, IEnumerable<Disponiederlassung> niederlassungen, IEnumerable<Fahrauftrag> alle)
  {
    var ziele = new List<Leerziel>();
    foreach (var ni in niederlassungen.Where(n => n.Spiel == anhaenger.Spiel).OrderBy(n => n.Stadt, StringComparer.CurrentCultureIgnoreCase))
    {
      if (GleicherOrt(ni.Stadt, ni.Firma, ende.Stadt, ende.Firma)) continue;
      // With 1800 cents the text shows 18 € per km. Unrecognizable branches are still listed, with
      // a warning text.
      ziele.Add(new Leerziel(ni.Stadt, ni.Firma, true, ni.Erkennbar,
        ni.Erkennbar ? Anzeigetext.Text("Leer zur Niederlassung {0}, bezahlt mit {1:N0} € je gefahrenem km", ni.Ort, CentsJeKm / 100m) : Anzeigetext.Text("Hier fehlen die Firmenpunkte, die Ankunft lässt sich nicht erkennen"), null));
    }
    // Order pickups come after all branches in the list, sorted by Id.
    foreach (var auftrag in alle.Where(a => !a.IstErledigt && Disporegeln.TonnenOffen(a)).Where(a => Disporegeln.PasstAnhaenger(a.Ladung, anhaenger, a.Spiel) && a.DarfAnhaenger(anhaenger.Id, alle)).OrderBy(a => a.Id))
    {
      if (GleicherOrt(auftrag.VonStadt, auftrag.VonFirma, ende.Stadt, ende.Firma)) continue;
      ziele.Add(new Leerziel(auftrag.VonStadt, auftrag.VonFirma, false, true, Anzeigetext.Text("Leer zur Abholung von #{0} {1}", auftrag.Id, auftrag.Frachttext), auftrag));
    }
    return ziele;
  }
}

public static class Standortregeln
{
  /// <summary>
  /// Blank values never match here, unlike with Gleich.
  /// </summary>
  public static bool WarAmStart(string standort, string start) => !string.IsNullOrWhiteSpace(standort) && !string.IsNullOrWhiteSpace(start) && standort.Trim().Equals(start.Trim(), StringComparison.OrdinalIgnoreCase);
}
