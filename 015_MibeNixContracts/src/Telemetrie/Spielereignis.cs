namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Ein Spielereignis, wie es die Telemetrie-Erweiterung am Ende des
/// Datenspeichers ablegt.
/// </summary>
public sealed record Spielereignis(uint Folge, Spielereignisart Art, float Betrag,
                                   float Wert, uint Ganz1, uint Ganz2,
                                   double WeltX, double WeltZ,
                                   uint Spielminuten, string Text1, string Text2) {
  /// <summary>
  /// Wurde beim Abliefern automatisch geparkt?
  /// </summary>
  public bool Autopark => this.Art == Spielereignisart.Abgeliefert && (this.Ganz2 & 1) != 0;

  /// <summary>
  /// Wurde die Ladung automatisch geladen?
  /// </summary>
  public bool Autoload => this.Art == Spielereignisart.Abgeliefert && (this.Ganz2 & 2) != 0;

  /// <summary>
  /// Der Frachtschaden beim Abliefern.
  /// </summary>
  public float Frachtschaden => this.Art == Spielereignisart.Abgeliefert
                                  ? this.Wert : 0f;

  /// <summary>
  /// Die gefahrene Strecke des Auftrags; nur am abgelieferten Auftrag gefüllt.
  /// </summary>
  public uint GefahreneKm =>
    this.Art == Spielereignisart.Abgeliefert ? this.Ganz1 : 0;

  /// <summary>
  /// Was am Zapfhahn hing: nur <c>Getankt</c> füllt das Feld.
  /// </summary>
  public float Liter => this.Art == Spielereignisart.Getankt ? this.Betrag : 0f;

  /// <summary>
  /// Der Tankstand nach dem Stopp.
  /// </summary>
  public float TankDanach =>
    this.Art == Spielereignisart.Getankt ? this.Wert : 0f;

  /// <summary>
  /// Der Platz des Anhängers an diesem Ereignis, nur beim Ankuppeln und
  /// Abkuppeln besetzt.
  /// </summary>
  public int Anhaengerplatz =>
    this.Art is Spielereignisart.Angekuppelt
                 or Spielereignisart.Abgekuppelt
      ? (int)this.Ganz1
      : -1;

  /// <summary>
  /// Die Kennung des Vergehens beim Bußgeld.
  /// </summary>
  public string Vergehen =>
    this.Art == Spielereignisart.Bussgeld ? this.Text1 : "";

  /// <summary>
  /// Hat das Ereignis Geld gekostet?
  /// </summary>
  public bool KostetGeld =>
    this.Art is Spielereignisart.Bussgeld or Spielereignisart.Maut
                or Spielereignisart.Faehre or Spielereignisart.Zug
                or Spielereignisart.OhneLicht
      && this.Betrag > 0;

  /// <summary>
  /// Der Text, den die Akte zeigt.
  /// </summary>
  public string Beschreibung => this.Art switch {
                                  Spielereignisart.Abgeliefert   => "Auftrag abgeliefert",
                                  Spielereignisart.Abgebrochen   => "Auftrag abgebrochen",
                                  Spielereignisart.Bussgeld      => Spielereignis
                                    .Vergehenstext(
                                       this
                                         .Text1),
                                  Spielereignisart.Maut          => "Maut",
                                  Spielereignisart.Faehre =>
                                    this.Text1.Length > 0 && this.Text2.Length > 0
                                      ? "Fähre " + this.Text1 + " nach " + this.Text2
                                      : "Fähre",
                                  Spielereignisart.Zug =>
                                    this.Text1.Length > 0 && this.Text2.Length > 0
                                      ? "Zug " + this.Text1 + " nach " + this.Text2
                                      : "Zug",
                                  Spielereignisart.Angekuppelt   => "Anhänger angekuppelt",
                                  Spielereignisart.Abgekuppelt   => "Anhänger abgekuppelt",
                                  Spielereignisart.Getankt => $"Getankt, {this.Betrag:0} l",
                                  Spielereignisart.OhneLicht     => "Ohne Licht in der Nacht",
                                  _                              => "Ereignis",
                                };

  /// <summary>
  /// Übersetzt die Kennungen der Vergehen aus dem Spiel.
  /// </summary>
  public static string Vergehenstext(string kennung) => kennung switch {
                                                          "crash" => "Bußgeld: Unfall",
                                                          "avoid_sleeping" => "Bußgeld: Ruhezeit überschritten",
                                                          "wrong_way" => "Bußgeld: falsche Fahrbahn",
                                                          "speeding_camera" => "Bußgeld: Blitzer",
                                                          "no_lights" => "Bußgeld: ohne Licht",
                                                          "red_signal" => "Bußgeld: rote Ampel",
                                                          "speeding" => "Bußgeld: zu schnell",
                                                          "avoid_weighing" => "Bußgeld: Waage umfahren",
                                                          "illegal_trailer" =>
                                                            "Bußgeld: unzulässiger Anhänger",
                                                          "avoid_inspection" =>
                                                            "Bußgeld: Kontrolle umfahren",
                                                          "illegal_border_crossing" =>
                                                            "Bußgeld: Grenze",
                                                          "hard_shoulder_violation" =>
                                                            "Bußgeld: Standstreifen",
                                                          "damaged_vehicle_usage" =>
                                                            "Bußgeld: beschädigtes Fahrzeug",
                                                          "generic" => "Bußgeld",
                                                          _ => kennung.Length > 0
                                                                 ? "Bußgeld: " + kennung : "Bußgeld",
                                                        };
}
