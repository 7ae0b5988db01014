namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Aufbau des Blocks, den <c>scs-telemetry.dll</c> im Spielspeicher ablegt, mit dem Abstand jedes Feldes vom Anfang des Blocks.
/// </summary>
public static class SdkFeld {
  /// <summary>
  /// Name des Block-Datenspeichers in Windows.
  /// </summary>
  public const string SpeicherName = "Local\\MibeNixTelemetrie";

  /// <summary>
  /// Kurzer Name des Datenspeichers ohne <c>Local\\</c>.
  /// </summary>
  public const string MacSpeichername = "telemetrie";

  /// <summary>
  /// Größe des Blockes in Bytes.
  /// </summary>
  public const int SpeicherGroesse = 32_768;

  /// <summary>
  /// Versionsnummer, die diese Seite versteht; eine andere würde die Datenfelder falsch lesen.
  /// </summary>
  public const uint ErwarteteFassung = 2u;

  /// <summary>
  /// The version number at offset 0 must match ErwarteteFassung before any other offset is trusted.
  /// </summary>
  public const int Fassung = 0;
  public const int SdkAktiv = 4; // _u8  sdk_active
  public const int Pausiert = 5; // _u8  paused
  public const int Spiel = 6;
  public const int Spielzeit = 8; // _u32 game_time
  public const int Folge = 12; // _u32 +4   Folgenummer des letzten Spielereignisses
  public const int GeplantKm = 16; // _flt +0   navigation/estimated_distance
  public const int Gang = 20; // _s32 +4   drivetrain/gear
  public const int TankGroesse = 24; // _flt +8   drivetrain/fuel_capacity
  public const int FrachtKg = 28; // _flt +12  cargo/mass
  public const int Tempo = 32; // _flt +16  3D speed
  public const int Tempomat = 36; // _flt +20  controls/cruise_control
  public const int TankLiter = 40; // _flt +24  drivetrain/fuel
  public const int Verbrauch = 44; // _flt +28  drivetrain/fuel_average_consumption
  public const int Reichweite = 48; // _s32 +32  drivetrain/fuel_range (Meter)
  public const int VerschleissMotor = 52; // _flt +36  truck_state/wear/engine
  public const int VerschleissGetriebe = 56; // _flt +40  truck_state/wear/transmission
  public const int VerschleissKabine = 60; // _flt +44  truck_state/wear/cabin
  public const int VerschleissFahrgestell = 64; // _flt +48  truck_state/wear/chassis
  public const int VerschleissReifen = 68; // _flt +52  truck_state/wear/wheels
  public const int TachoKm = 72; // _s32 +56  truck_state/odometer
  public const int RestMeter = 76; // _s32 +60  job_state/distance_to_destination
  public const int RestSekunden = 80; // _s32 +64  job_state/seconds_to_destination
  public const int TempoLimit = 84; // _flt +68  navigation/speed_limit
  public const int FrachtSchaden = 88; // _flt +72  job_state/cargo_damage
  public const int FrachtSchadenAbgeliefert = 92; // _flt +76  job_state/cargo_damage_delivery
  public const int FrachtGeladen = 96;
  public const int Abgeliefert = 97;
  public const int Abgebrochen = 98;
  public const int Faehre = 99;
  public const int Zug = 100;
  public const int MotorAn = 101;
  public const int ElektrikAn = 102;
  public const int Handbremse = 103;
  public const int Warnlampen = 104; // _u32        truck_state/warning_lamps
  public const int Lichter = 108; // _u32        navigation/lights
  public const int MotorDrehzahl = 112; // _flt        drivetrain/rpm
  public const int GasPedal = 116; // _flt        controls/throttle
  public const int BremsPedal = 120; // _flt        controls/brake
  public const int ZuendungGetrennt = 124; // _u8         truck_state/ignition_key_in_bounds
  public const int WeltX = 128; // _dbl        world_placement/position/x
  public const int WeltY = 136; // _dbl        world_placement/position/y (Höhe)
  public const int WeltZ = 144; // _dbl        world_placement/position/z
  public const int Richtung = 152; // _flt        world_placement/orientation
  public const int AdblueLiter = 156; // _flt        drivetrain/adblue
  public const int Erloes = 160; // _s64        job_state/revenue
  public const int Lieferfrist = 168; // job_state/delivery_time
  public const int AutoPark = 172; // _u8         job_state/delivery_automatic_parking
  public const int AutoLoad = 173; // _u8         job_state/loading_automatic_loading
  public const int Buslinie = 174; // _u8         jobless_work/line_active
  public const int BusStrecken = 175; // _u8         jobless_work/route_count
  public const int BusStrecke = 176; // _s32        jobless_work/current_route_index
  public const int BusFahrgaeste = 180; // _s32 +4     jobless_work/route_passengers
  public const int BusZufriedenheit = 184; // _u32        jobless_work/route_passenger_satisfaction
  public const int TextLaenge = 64;
  /// <summary>
  /// From here on, each text field takes TextLaenge (64) bytes: LkwMarke 256, LkwName 320, and so
  /// on up to NachFirmaKennung 1216.
  /// </summary>
  public const int Textzone = 256;
  public const int LkwMarke = 256;
  public const int LkwName = 320;
  public const int Kennzeichen = 384;
  public const int KennzeichenLand = 448;
  public const int FrachtKennung = 512;
  public const int Fracht = 576;
  public const int VonStadt = 640;
  public const int VonFirma = 704;
  public const int NachStadt = 768;
  public const int NachFirma = 832;
  public const int Auftragsmarkt = 896;
  public const int LkwKennung = 960;
  public const int VonStadtKennung = 1024;
  public const int NachStadtKennung = 1088;
  public const int VonFirmaKennung = 1152;
  public const int NachFirmaKennung = 1216;
  public const int AnhaengerAufbau = 1280;
  /// <summary>
  /// Ten trailer blocks of 384 bytes end at 2048 + 3840 = 5888, exactly where BusZone begins.
  /// Changing any of these sizes shifts every area after it.
  /// </summary>
  public const int AnhaengerZone = 2048;
  public const int AnhaengerGroesse = 384;
  public const int AnhaengerAnzahl = 10;
  public const int AnhaengerDranImBlock = 0;
  public const int AnhaengerVerschleissAufbauImBlock = 4;
  public const int AnhaengerRichtungImBlock = 20; // _flt    world_placement/orientation
  public const int AnhaengerHakenImBlock = 360; // _u8   hooks.count
  public const int AnhaengerHeckImBlock = 364; // _u8   hooks.rear_hook
  public const int AnhaengerKetteImBlock = 368; // hooks.chain_lengths
  public const int AnhaengerKettenLaenge = 16;
  public const int AnhaengerVerschleissImBlock = 8;
  public const int AnhaengerVerschleissReifenImBlock = 12;
  public const int AnhaengerFrachtschadenImBlock = 16;
  public const int AnhaengerWeltXImBlock = 24;
  public const int AnhaengerWeltZImBlock = 32;
  public const int AnhaengerKennungImBlock = 40;
  public const int AnhaengerKennzeichenImBlock = 104;
  public const int AnhaengerMarkeImBlock = 168;
  public const int AnhaengerNameImBlock = 232;
  public const int AnhaengerZubehoerImBlock = 296; // _u32        trailer_definition/accessories_count
  /// <summary>
  /// Twelve blocks of 192 bytes end at 5888 + 2304 = 8192, which is EreignisZeiger.
  /// </summary>
  public const int BusZone = 5888;
  public const int BusGroesse = 192;
  public const int BusAnzahl = 12;
  public const int BusTextLaenge = 40;
  public const int BusAbfahrtGeplantImBlock = 0;
  public const int BusAbfahrtIstImBlock = 4;
  public const int BusAnkunftGeplantImBlock = 8;
  public const int BusAnkunftIstImBlock = 12;
  public const int BusEinsteigerImBlock = 16;
  public const int BusAussteigerImBlock = 20;
  public const int BusVonKennungImBlock = 32;
  public const int BusVonImBlock = 72;
  public const int BusNachKennungImBlock = 112;
  public const int BusNachImBlock = 152;
  public const int EreignisZeiger = 8192;
  /// <summary>
  /// The ring of 64 × 128 bytes ends at 16400, well inside SpeicherGroesse.
  /// </summary>
  public const int EreignisZone = 8208;
  public const int EreignisGroesse = 128;
  public const int EreignisAnzahl = 64;
  public const int EreignisTextLaenge = 32;
  public const int EreignisFolgeImBlock = 0; // _u32    event_id
  public const int EreignisArtImBlock = 4; // _u32    event_type
  public const int EreignisBetragImBlock = 8; // _flt    amount
  public const int EreignisWertImBlock = 12; // _flt    value
  public const int EreignisGanz1ImBlock = 16; // _u32    extra_unsigned[0]
  public const int EreignisGanz2ImBlock = 20; // _u32    extra_unsigned[1]
  public const int EreignisWeltXImBlock = 24; // _dbl    position/x
  public const int EreignisWeltZImBlock = 32; // _dbl    position/z
  public const int EreignisSpielzeitImBlock = 40; // _u32    event_time
  public const int EreignisText1ImBlock = 48; // char   extra_string[0]
  public const int EreignisText2ImBlock = 80; // char   extra_string[1]

  // Bits in Warnlampen und Lichter

  public const uint WarnlampeSprit = 1u << 0;
  /// <summary>
  /// These are masks for the u32 at Warnlampen. The Licht… bits are masks for the u32 at Lichter.
  /// </summary>
  public const uint WarnlampeOel = 1u << 1;
  public const uint WarnlampeWasser = 1u << 2;
  public const uint WarnlampeBatterie = 1u << 3;
  public const uint WarnlampeLuftdruck = 1u << 4;
  public const uint WarnlampeLuftdruckNot = 1u << 5;
  public const uint WarnlampeAdblue = 1u << 6;
  public const uint LichtStand = 1u << 0;
  public const uint LichtAbblend = 1u << 1;
  public const uint LichtFern = 1u << 2;
  public const uint LichtBremse = 1u << 3;
  public const uint LichtRueckfahrt = 1u << 4;
  public const uint LichtBlinkerLinks = 1u << 5;
  public const uint LichtBlinkerRechts = 1u << 6;
  public const uint LichtWarnblinker = 1u << 7;
  public const uint LichtRundum = 1u << 8;
  public const uint LichtZusatzFront = 1u << 9;
  public const uint LichtZusatzDach = 1u << 10;

  /// <summary>
  /// Versatz eines Feldes im Block eines Anhängers.
  /// </summary>
  public static int AnhaengerFeld(int nummer, int feldImBlock) {
    // Slot 9 starts at 2048 + 9 × 384 = 5504. Nothing checks that nummer lies in 0..9, and a
    // larger number reads into the bus zone.
    return AnhaengerZone + nummer * AnhaengerGroesse + feldImBlock;
  }

  /// <summary>
  /// Versatz eines Feldes im Block einer Busstrecke.
  /// </summary>
  public static int BusFeld(int nummer, int feldImBlock) {
    return BusZone + nummer * BusGroesse + feldImBlock;
  }

    /// <summary>
    /// Versatz eines Merkmals im Ringpuffer der Ereignisse.
    /// </summary>
    public static int EreignisFeld(uint folge, int feldImBlock) {
      // Sequence numbers start at 1, so Folge 1 maps to slot 0 and Folge 65 wraps back to slot 0
      // at 8208. Folge 3 lands at 8208 + 2 × 128 = 8464. Folge 0 underflows in uint and maps to
      // the last slot, 63.
      return EreignisZone
             + (int)((folge - 1u) % SdkFeld.EreignisAnzahl) * EreignisGroesse + feldImBlock;
    }

  /// <summary>
  /// Der erste Platz, an dem ein Anhänger dran ist, oder -1.
  /// </summary>
  public static int Anhaengerplatz(Func<int, bool> meldetDran) {
    // Returns the lowest attached slot. Later slots are never asked once one is found.
    for (var n = 0; n < SdkFeld.AnhaengerAnzahl; n++) {
      if (meldetDran(n)) {
        return n;
      }
    }

    return -1;
  }

  /// <summary>
  /// Die belegten Plätze als Muster aus X und -, damit man einen ganzen Zug auf einen Blick lesen kann.
  /// </summary>
  public static string Anhaengermuster(Func<int, bool> meldetDran) {
    // Always exactly AnhaengerAnzahl characters, with slot 0 on the left.
    Span<char> reihe = stackalloc char[SdkFeld.AnhaengerAnzahl];
    for (var n = 0; n < SdkFeld.AnhaengerAnzahl; n++) {
      reihe[n] = meldetDran(n) ? 'X' : '-';
    }

    return new string(reihe);
  }
}
