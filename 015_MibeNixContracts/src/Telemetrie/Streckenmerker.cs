namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Hält die längste Strecke fest, die das Navi für diesen Auftrag gemeldet hat.
/// </summary>
public sealed class Streckenmerker {
  /// <summary>
  /// Gesamte Streckenlänge des aktuellen Auftrags in km.
  /// </summary>
  public float Gesamt { get; private set; }

  /// <summary>
  /// Nimmt eine gemeldete Reststrecke auf, wenn sie größer ist als alles
  /// davor.
  /// </summary>
  /// <remarks>
  /// Nicht-endliche Eingabe wird ignoriert, damit kein NaN/Infinity in <see cref="Gesamt"/> gelangt.
  /// </remarks>
  public void Merke(float restKm) {
    // Only ever grows, because the first reported rest is usually the full length. Vergiss resets
    // it before a new job.
    if (float.IsFinite(restKm) && restKm > this.Gesamt)
      this.Gesamt = restKm;
  }

  /// <summary>
  /// Legt den Auftrag beiseite und gibt seine Länge frei.
  /// </summary>
  public void Vergiss() {
    this.Gesamt = 0;
  }
}

/// <summary>
/// Misst die tatsächlich gefahrene Strecke aus der Differenz des Tachostands.
/// </summary>
/// <remarks>
/// Vor dem ersten Messpunkt schon gefahrene Strecke wird aus geplanter Strecke minus Rest geschätzt.
/// </remarks>
public sealed class Fahrstrecke {
  private float? _starttacho; // Tachostand beim ersten Messpunkt
  private float _vorher;

  /// <summary>
  /// Bislang gefahrene Strecke in km.
  /// </summary>
  public float Gefahren { get; private set; }

  /// <summary>
  /// Ob ein Messpunkt die Strecke festlegt.
  /// </summary>
  public bool Bekannt => this._starttacho is not null;

  /// <summary>
  /// Nimmt einen Messpunkt auf.
  /// </summary>
  /// <remarks>
  /// Nicht-endliche Tachostände oder Tacho ≤ 0 werden ignoriert.</remarks>
  public void Merke(float tachoKm, float restKm, float geplantKm) {
    if (float.IsFinite(tachoKm) is false || tachoKm <= 0f) {
      return;
    }

    float start;
    if (this._starttacho is { } bestehend) {
      start = bestehend;
    } else {
      // A first reading needs a positive rest, otherwise no start is fixed and the whole point is
      // dropped.
      if (float.IsFinite(restKm) is false || restKm <= 0f) {
        return;
      }

      // vor dem ersten Messpunkt gefahrene Strecke: geplant minus Rest
      this._starttacho = start = tachoKm;
      // If the plan is missing or not longer than the rest, nothing is counted as driven before
      // the first point.
      this._vorher = float.IsFinite(geplantKm) && geplantKm > restKm
                       ? geplantKm - restKm : 0f;
    }

    // A tacho that goes backwards counts as zero, never as a negative distance.
    var fuerAuftrag = Math.Max(0f, tachoKm - start);
    if (float.IsFinite(restKm) && restKm > 0f
                               && float.IsFinite(geplantKm) && geplantKm > 0f) {
      // The early estimate can only shrink. Say geplant is 500, rest 450 at tacho 1000, so _vorher
      // is 50. At tacho 1100 with rest 360, the value is 500 − 360 − 100 = 40, so Gefahren becomes
      // 40 + 100 = 140.
      this._vorher = Math.Min(this._vorher,
                              Math.Max(0f, geplantKm - restKm - fuerAuftrag));
    }

    this.Gefahren = this._vorher + fuerAuftrag;
  }

  /// <summary>
  /// Den Auftrag beiseite legen.
  /// </summary>
  public void Vergiss() {
    // Vergiss must run between jobs, or the next job measures from the old starting tacho.
    this._starttacho = null;
    this._vorher = 0f;
    this.Gefahren = 0f;
  }
}

/// <summary>
/// Anzeige der Strecke für die Akte.
/// </summary>
public static class Streckenanzeige {
  public static string Text(float restKm, float gesamtKm) {
    // A rest of 120 with a total of 300 gives "120 / 300 km". If the rest is not below the total,
    // only "noch …" is shown. With nothing known, the text is empty.
    var rest = Math.Max(0f, restKm);
    return gesamtKm > rest
             ? Anzeigetext.Text("{0:N0} / {1:N0} km", rest,
                                gesamtKm)
             : rest > 0f
               ? Anzeigetext.Text("noch {0:N0} km", rest)
               : "";
  }

  /// <summary>
  /// Die Länge des Auftrags.
  /// </summary>
  public static string Geplant(float gesamtKm) {
  // Zero or negative lengths give an empty string, so nothing is shown.
  return gesamtKm > 0f
      ? Anzeigetext.Text("{0:N0} km geplant", gesamtKm)
      : "";
  }
}
