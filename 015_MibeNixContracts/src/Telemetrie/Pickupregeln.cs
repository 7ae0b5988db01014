using System.Globalization;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Regeln für Aufträge mit dem Pickup, die noch von keiner Spielfunktion erkannt werden.
/// Die Regeln stehen hier allein, damit die beiden Seiten dieselben sind.
/// </summary>
public static class Pickupregeln {
  public const int HoechstensJeAuftrag = 15;

  /// <summary>
  /// Marke, an der der Pickup erkannt wird.
  /// </summary>
  public const string Marke = "Ford";

  public static string Hinweis {
    get {
      return Anzeigetext.Text(
               "Aufträge mit dem Pickup zählen noch nicht. Wir zeichnen die Daten dieser Tour auf, damit wir Pickup-Aufträge bald einbauen können.");
    }
  }

  /// <summary>
  /// Ein Pickup ist ein Fahrzeug der Marke <see cref="Marke"/> ohne Anhänger in American Truck Simulator.
  /// </summary>
  public static bool IstPickup(TelemetrieStand stand) {
    // The brand and name are joined, so the brand is found in either one. Contains also matches it
    // inside longer words.
    return !stand.AnhaengerDran
           && string.Equals(stand.Spiel, "American Truck Simulator", StringComparison.OrdinalIgnoreCase)
           && (stand.LkwMarke + " " + stand.LkwName).Contains(Marke,
                                                              StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Kennung des Auftrags aus Startstadt, Zielstadt und Fracht.
  /// </summary>
  public static string Auftragskennung(TelemetrieStand stand) {
    // Empty fields still produce the separators, for example ">>".
    return $"{stand.VonStadt}>{stand.NachStadt}>{stand.FrachtKennung}";
  }

  /// <summary>
  /// Reststrecke in Worten für die Akte, damit man sie ohne Karte versteht; Kommas hat sie keine mehr.
  /// </summary>
  public static string Strecke(float restKm) {
    // 0.3 gives "am Ziel", 3 gives "nah" and 12 gives "unterwegs". Zero and negative rests give
    // "kein Rest".
    return restKm <= 0f ? "kein Rest" :
                                 restKm <= 0.5f ? "am Ziel"
                                 :
                                   restKm <= 5f ? "nah"
                                                 : "unterwegs";
  }

  /// <summary>
  /// Auftragszustand, Markt, Fracht und Reststrecke: was der Prüfer braucht, um die Fuhren zu trennen.
  /// </summary>
  public static string Kennung(TelemetrieStand stand) {
    return string.Join("|",
                       stand.IstSpielauftrag,
                       stand.AuftragLaeuft,
                       stand.FrachtGeladen,
                       stand.Abgeliefert,
                       stand.Abgebrochen,
                       stand.Auftragsmarkt,
                       Math.Round(stand.FrachtKg / 10f),
                       stand.Erloes > 0,
                       Strecke(stand.RestKm),
                       stand.AutoLoad);
  }

  /// <summary>
  /// Was an einem Pickup-Auftrag bemerkenswert ist.
  /// </summary>
  public static string Zeile(TelemetrieStand stand) {
    // The invariant culture keeps decimal points the same on every system.
    return string.Create(CultureInfo.InvariantCulture,
                         $"Fahrzeug {stand.LkwMarke} {stand.LkwName}, Markt {stand.Auftragsmarkt}, Fracht {stand.Fracht} ({stand.FrachtKennung}), {stand.FrachtKg:0.#} kg, geladen {
                           stand.FrachtGeladen
                         }, Spielauftrag {stand.IstSpielauftrag}, laeuft {stand.AuftragLaeuft}, "
                         + $"von {stand.VonStadt} {stand.VonFirma} nach {stand.NachStadt} {stand.NachFirma}, geplant {stand.GeplantKm:0.#} km, "
                         + $"Rest {stand.RestKm:0.##} km, abgeliefert {stand.Abgeliefert}, abgebrochen {stand.Abgebrochen}, "
                         + $"Erloes {stand.Erloes}, Schaden {stand.FrachtSchaden:0.###}, AutoLoad {stand.AutoLoad}, AutoPark {stand.AutoPark}");
  }
}
