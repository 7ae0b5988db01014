// Stand-in for the game (Euro Truck Simulator 2 with its telemetry plug-in): writes the telemetry block that TelemetrieLeser reads, from a scenario file.
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Text.Json;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;

if (args.Length != 1)
{
    Console.Error.WriteLine("Aufruf: eurotrucks2 <szenario.json>");
    return 2;
}

var szenario = JsonSerializer.Deserialize<Szenario>(File.ReadAllText(args[0]), new JsonSerializerOptions
{
    PropertyNameCaseInsensitive = true,
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true,
})!;

// Außerhalb von Windows erst ganz angelegt, dann an seinen Ort gelegt: ein Leser sieht nie eine leere Datei.
var pfad = Geteilterspeicher.Pfad(SdkFeld.MacSpeichername);
if (!OperatingSystem.IsWindows() && !File.Exists(pfad))
{
    using (var neu = File.Create(pfad + ".neu")) neu.SetLength(SdkFeld.SpeicherGroesse);
    File.Move(pfad + ".neu", pfad, true);
}
using var speicher = Geteilterspeicher.OeffneSchreibend(SdkFeld.SpeicherName, SdkFeld.MacSpeichername, SdkFeld.SpeicherGroesse);
using var sicht = speicher.CreateViewAccessor(0, SdkFeld.SpeicherGroesse);
sicht.WriteArray(0, new byte[SdkFeld.SpeicherGroesse], 0, SdkFeld.SpeicherGroesse);

var spiel = new Spiel(sicht, szenario);
Console.WriteLine($"Spiel läuft als Prozess {Environment.ProcessPath}, Speicher {(OperatingSystem.IsWindows() ? SdkFeld.SpeicherName : pfad)}");
spiel.Melde("Spielstart");
foreach (var schritt in szenario.Schritte)
{
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {schritt.Was}");
    spiel.Fuehre(schritt);
}
// Wie beim Beenden des Spiels: die Erweiterung meldet sich ab.
sicht.Write(SdkFeld.SdkAktiv, (byte)0);
return 0;

/// <summary>Der Ablauf aus der Szenariodatei.</summary>
sealed class Szenario
{
    /// <summary>1 = Euro Truck Simulator 2, 2 = American Truck Simulator.</summary>
    public byte Spiel { get; init; } = 1;
    /// <summary>Millisekunden zwischen zwei Bildern.</summary>
    public int Takt { get; init; } = 100;
    public Lkw Lkw { get; init; } = new();
    /// <summary>Wo der Lkw zu Beginn steht; ohne Angabe abseits jeder Stadt.</summary>
    public Ort Start { get; init; } = new() { X = -30_000, Z = 10_000 };
    /// <summary>Das Profil des Spielers, in das der Schritt speichern den Spielstand legt.</summary>
    public Profil? Profil { get; init; }
    public List<Schritt> Schritte { get; init; } = [];
}

/// <summary>Ein Ort der Welt des Spiels (world_placement x und z), etwa ein Platz einer Firma auf der Karte des Dienstes.</summary>
sealed class Ort
{
    public double X { get; init; }
    public double Z { get; init; }
}

sealed class Lkw
{
    public string Marke { get; init; } = "Scania";
    public string Name { get; init; } = "R";
    public string Kennung { get; init; } = "vehicle.scania.r";
    public string Kennzeichen { get; init; } = "";
    public string Land { get; init; } = "";
    public float TankGroesse { get; init; } = 800;
    public float TankLiter { get; init; } = 600;
    /// <summary>Liter je Kilometer.</summary>
    public float Verbrauch { get; init; } = 0.33f;
    public float TachoKm { get; init; } = 100_000;
}

sealed class Auftrag
{
    public string Fracht { get; init; } = "";
    public string FrachtKennung { get; init; } = "";
    public string VonStadt { get; init; } = "";
    public string VonStadtKennung { get; init; } = "";
    public string VonFirma { get; init; } = "";
    public string NachStadt { get; init; } = "";
    public string NachStadtKennung { get; init; } = "";
    public string NachFirma { get; init; } = "";
    public uint Km { get; init; }
    public float Kg { get; init; }
    public long Erloes { get; init; }
    /// <summary>cargo_market (eigener Anhänger), freight_market oder quick_job (Firmenauflieger).</summary>
    public string Markt { get; init; } = "freight_market";
    public uint FristMinuten { get; init; } = 1440;
    /// <summary>Der Platz der Zielfirma: die Fahrten des Auftrags führen dorthin und erreichen ihn mit seinem letzten Kilometer.</summary>
    public Ort? Nach { get; init; }
}

/// <summary>
/// warten, annehmen (mit auftrag), fahren (km, kmh, nach), tanken (liter), abliefern, abbrechen (betrag),
/// ereignis (art, betrag, text1, text2), pausieren (das Spiel steht in der Pause), speichern (der Schnellspeicher des Profils).
/// Jeder Schritt dauert <see cref="Sekunden"/>.
/// </summary>
sealed class Schritt
{
    public string Was { get; init; } = "warten";
    public float Sekunden { get; init; } = 1;
    public Auftrag? Auftrag { get; init; }
    public float Km { get; init; }
    public float Kmh { get; init; } = 80;
    /// <summary>Wo die Fahrt endet (eine Leerfahrt); ohne Angabe fährt der Lkw zum Ziel des Auftrags, ohne Auftrag geradeaus.</summary>
    public Ort? Nach { get; init; }
    public float Liter { get; init; }
    public float Betrag { get; init; }
    /// <summary>Frachtschaden, der während der Fahrt hinzukommt, 0 bis 1.</summary>
    public float Schaden { get; init; }
    public string Art { get; init; } = "";
    public string Text1 { get; init; } = "";
    public string Text2 { get; init; } = "";
}

/// <summary>Der Zustand des Spiels und sein Bild im Speicher.</summary>
sealed class Spiel(MemoryMappedViewAccessor sicht, Szenario szenario)
{
    private readonly Lkw _lkw = szenario.Lkw;
    private uint _folge;
    private float _minuten = 8 * 60;
    private Auftrag? _auftrag;
    private bool _anhaenger, _abgeliefert, _abgebrochen, _pausiert;
    private float _tempo, _tank = szenario.Lkw.TankLiter, _tacho = szenario.Lkw.TachoKm, _restMeter, _schaden, _verschleiss;
    private float _gefahren;
    private uint _frist;
    private double _x = szenario.Start.X, _z = szenario.Start.Z;

    public void Fuehre(Schritt s)
    {
        switch (s.Was)
        {
            case "warten":
                Halte(s.Sekunden);
                break;
            case "annehmen":
                _auftrag = s.Auftrag ?? throw new InvalidDataException("annehmen braucht einen auftrag");
                _restMeter = _auftrag.Km * 1000f;
                _schaden = _gefahren = 0;
                _frist = (uint)_minuten + _auftrag.FristMinuten;
                _anhaenger = true;
                Melde("Angekuppelt");
                Halte(s.Sekunden);
                break;
            case "fahren":
                Fahre(s);
                break;
            case "tanken":
                _tank = Math.Min(_lkw.TankGroesse, _tank + s.Liter);
                Melde("Getankt", s.Liter, _tank);
                Halte(s.Sekunden);
                break;
            case "abliefern":
                _abgeliefert = true;
                _restMeter = 0;
                Melde("Abgeliefert", _auftrag?.Erloes ?? 0, _schaden, (uint)_gefahren);
                Halte(s.Sekunden);
                Beende();
                break;
            case "abbrechen":
                _abgebrochen = true;
                Melde("Abgebrochen", s.Betrag);
                Halte(s.Sekunden);
                Beende();
                break;
            case "ereignis":
                Melde(s.Art, s.Betrag, 0, 0, 0, s.Text1, s.Text2);
                Halte(s.Sekunden);
                break;
            case "pausieren":
                _pausiert = true;
                Halte(s.Sekunden);
                _pausiert = false;
                break;
            case "speichern":
                var stand = Spielstand.Speichere(szenario.Profil ?? throw new InvalidDataException("speichern braucht ein profil"),
                    szenario.Spiel == 2, (long)_minuten, _auftrag?.FrachtKennung);
                Console.WriteLine($"Gespeichert in {stand}");
                Halte(s.Sekunden);
                break;
            default:
                throw new InvalidDataException($"Unbekannter Schritt: {s.Was}");
        }
    }

    /// <summary>Das Spiel beendet den Auftrag: Anhänger ab, Fracht und Ziel weg.</summary>
    private void Beende()
    {
        _auftrag = null;
        _anhaenger = _abgeliefert = _abgebrochen = false;
        Melde("Abgekuppelt");
        Schreibe();
    }

    private void Halte(float sekunden)
    {
        _tempo = 0;
        for (var n = Bilder(sekunden); n > 0; n--) Bild();
    }

    /// <summary>Fährt <see cref="Schritt.Km"/> in der Schrittdauer, mit Verbrauch, Verschleiß und Spielzeit.</summary>
    private void Fahre(Schritt s)
    {
        var bilder = Bilder(s.Sekunden);
        var km = s.Km / bilder;
        var ziel = s.Nach ?? _auftrag?.Nach;
        for (var n = 0; n < bilder; n++)
        {
            _tempo = s.Kmh / 3.6f;
            _tacho += km;
            _gefahren += km;
            // Zum Ziel des Schritts in gleichen Teilen bis zu seinem Ende, zum Ziel des Auftrags um den Anteil an dessen Reststrecke.
            var anteil = s.Nach is not null ? 1.0 / (bilder - n) : Math.Min(1, km * 1000 / Math.Max(1, _restMeter));
            if (ziel is null) _x += km * 1000;
            else (_x, _z) = (_x + (ziel.X - _x) * anteil, _z + (ziel.Z - _z) * anteil);
            _restMeter = Math.Max(_auftrag is null ? 0 : 1, _restMeter - km * 1000);
            _tank = Math.Max(0, _tank - km * _lkw.Verbrauch);
            _verschleiss = Math.Min(1, _verschleiss + km * 0.00002f);
            _schaden = Math.Min(1, _schaden + s.Schaden / bilder);
            _minuten += km / Math.Max(1, s.Kmh) * 60;
            Bild();
        }
        _tempo = 0;
        Bild();
    }

    private int Bilder(float sekunden) => Math.Max(1, (int)(sekunden * 1000 / szenario.Takt));

    private void Bild()
    {
        Schreibe();
        Thread.Sleep(szenario.Takt);
    }

    /// <summary>Legt ein Ereignis in den Ring und zählt danach die Folgenummer hoch.</summary>
    public void Melde(string art, float betrag = 0, float wert = 0, uint ganz1 = 0, uint ganz2 = 0, string text1 = "", string text2 = "")
    {
        var folge = _folge + 1;
        int Feld(int imBlock) => SdkFeld.EreignisFeld(folge, imBlock);
        sicht.Write(Feld(SdkFeld.EreignisArtImBlock), (uint)Enum.Parse<Spielereignisart>(art, true));
        sicht.Write(Feld(SdkFeld.EreignisBetragImBlock), betrag);
        sicht.Write(Feld(SdkFeld.EreignisWertImBlock), wert);
        sicht.Write(Feld(SdkFeld.EreignisGanz1ImBlock), ganz1);
        sicht.Write(Feld(SdkFeld.EreignisGanz2ImBlock), ganz2);
        sicht.Write(Feld(SdkFeld.EreignisWeltXImBlock), _x);
        sicht.Write(Feld(SdkFeld.EreignisWeltZImBlock), _z);
        sicht.Write(Feld(SdkFeld.EreignisSpielzeitImBlock), (uint)_minuten);
        Text(Feld(SdkFeld.EreignisText1ImBlock), text1, SdkFeld.EreignisTextLaenge);
        Text(Feld(SdkFeld.EreignisText2ImBlock), text2, SdkFeld.EreignisTextLaenge);
        sicht.Write(Feld(SdkFeld.EreignisFolgeImBlock), folge);
        sicht.Write(SdkFeld.EreignisZeiger, _folge = folge);
    }

    private void Schreibe()
    {
        var a = _auftrag;
        var steht = _tempo == 0;
        sicht.Write(SdkFeld.Fassung, SdkFeld.ErwarteteFassung);
        sicht.Write(SdkFeld.SdkAktiv, (byte)1);
        sicht.Write(SdkFeld.Pausiert, (byte)(_pausiert ? 1 : 0));
        sicht.Write(SdkFeld.Spiel, szenario.Spiel);
        sicht.Write(SdkFeld.Spielzeit, (uint)_minuten);
        sicht.Write(SdkFeld.GeplantKm, a?.Km ?? 0u);
        sicht.Write(SdkFeld.Gang, steht ? 0 : 10);
        sicht.Write(SdkFeld.TankGroesse, _lkw.TankGroesse);
        sicht.Write(SdkFeld.FrachtKg, _anhaenger ? a?.Kg ?? 0f : 0f);
        sicht.Write(SdkFeld.Tempo, _tempo);
        sicht.Write(SdkFeld.TankLiter, _tank);
        sicht.Write(SdkFeld.Verbrauch, _lkw.Verbrauch);
        sicht.Write(SdkFeld.Reichweite, _tank / _lkw.Verbrauch);
        foreach (var feld in new[] { SdkFeld.VerschleissMotor, SdkFeld.VerschleissGetriebe, SdkFeld.VerschleissKabine, SdkFeld.VerschleissFahrgestell, SdkFeld.VerschleissReifen })
            sicht.Write(feld, _verschleiss);
        sicht.Write(SdkFeld.TachoKm, _tacho);
        sicht.Write(SdkFeld.RestMeter, a is null ? 0f : _restMeter);
        sicht.Write(SdkFeld.RestSekunden, a is null ? 0f : _restMeter / 22f);
        sicht.Write(SdkFeld.TempoLimit, 80 / 3.6f);
        sicht.Write(SdkFeld.FrachtSchaden, _schaden);
        sicht.Write(SdkFeld.FrachtSchadenAbgeliefert, _abgeliefert ? _schaden : 0f);
        sicht.Write(SdkFeld.FrachtGeladen, (byte)(_anhaenger && a is not null ? 1 : 0));
        sicht.Write(SdkFeld.Abgeliefert, (byte)(_abgeliefert ? 1 : 0));
        sicht.Write(SdkFeld.Abgebrochen, (byte)(_abgebrochen ? 1 : 0));
        sicht.Write(SdkFeld.MotorAn, (byte)1);
        sicht.Write(SdkFeld.ElektrikAn, (byte)1);
        sicht.Write(SdkFeld.Handbremse, (byte)(steht ? 1 : 0));
        sicht.Write(SdkFeld.MotorDrehzahl, steht ? 600f : 1300f);
        sicht.Write(SdkFeld.GasPedal, steht ? 0f : 0.4f);
        sicht.Write(SdkFeld.WeltX, _x);
        sicht.Write(SdkFeld.WeltZ, _z);
        sicht.Write(SdkFeld.Erloes, a?.Erloes ?? 0L);
        sicht.Write(SdkFeld.Lieferfrist, a is null ? 0u : _frist);
        Text(SdkFeld.LkwMarke, _lkw.Marke);
        Text(SdkFeld.LkwName, _lkw.Name);
        Text(SdkFeld.Kennzeichen, _lkw.Kennzeichen);
        Text(SdkFeld.KennzeichenLand, _lkw.Land);
        Text(SdkFeld.LkwKennung, _lkw.Kennung);
        Text(SdkFeld.FrachtKennung, a?.FrachtKennung ?? "");
        Text(SdkFeld.Fracht, a?.Fracht ?? "");
        Text(SdkFeld.VonStadt, a?.VonStadt ?? "");
        Text(SdkFeld.VonFirma, a?.VonFirma ?? "");
        Text(SdkFeld.NachStadt, a?.NachStadt ?? "");
        Text(SdkFeld.NachFirma, a?.NachFirma ?? "");
        Text(SdkFeld.VonStadtKennung, a?.VonStadtKennung ?? "");
        Text(SdkFeld.NachStadtKennung, a?.NachStadtKennung ?? "");
        Text(SdkFeld.Auftragsmarkt, a?.Markt ?? "");
        sicht.Write(SdkFeld.AnhaengerFeld(0, SdkFeld.AnhaengerDranImBlock), (byte)(_anhaenger ? 1 : 0));
        sicht.Write(SdkFeld.AnhaengerFeld(0, SdkFeld.AnhaengerVerschleissAufbauImBlock), _verschleiss);
        sicht.Write(SdkFeld.AnhaengerFeld(0, SdkFeld.AnhaengerVerschleissImBlock), _verschleiss);
        sicht.Write(SdkFeld.AnhaengerFeld(0, SdkFeld.AnhaengerVerschleissReifenImBlock), _verschleiss);
        sicht.Write(SdkFeld.AnhaengerFeld(0, SdkFeld.AnhaengerFrachtschadenImBlock), _schaden);
    }

    /// <summary>UTF-8 mit Nullbytes aufgefüllt; was nicht passt, wird abgeschnitten.</summary>
    private void Text(int platz, string text, int laenge = SdkFeld.TextLaenge)
    {
        var bytes = new byte[laenge];
        var roh = Encoding.UTF8.GetBytes(text);
        Array.Copy(roh, bytes, Math.Min(roh.Length, laenge - 1));
        sicht.WriteArray(platz, bytes, 0, laenge);
    }
}
