/*
 * Follows a delivery job in a truck game through telemetry frames and mirrors it into a job book.
 * When the game shows a job ready to start, it registers the job. While the job runs, it tracks
 * distance, fuel, damage and wear, pauses the job when telemetry goes missing, and ends or aborts
 * it. Frames enter through VerarbeiteAsync, are merged into one pending slot and are processed one
 * at a time under the _tor gate, which the manual pause, resume, confirm and abort actions also
 * take. LaufeAsync is the per-frame state machine, LegeAnAsync, BeendeAsync and BrichAbAsync make
 * the book calls, and Vergiss resets the per-job state afterwards. Both starting and delivering
 * wait for a user confirmation, which is raised by event while the truck stands still.
 */
using MibeNix.Contracts.Diagnose;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Auftragswache
{
    public sealed class Auftragswaechter
    {
        /// <summary>
        /// Remaining distance in meters at or below which the destination counts as near in
        /// ZielNah. MissReststrecke also uses it as the km-to-meter factor, so 0.7 km becomes 700
        /// m.
        /// </summary>
        public const float LieferNaeheMeter = 1000f;
        /// <summary>
        /// A first remaining-distance reading is taken only if it is above this many meters, or if
        /// the whole planned route is no longer than this (see MissReststrecke).
        /// </summary>
        public const float MessungAbMeter = 2000f;
        /// <summary>
        /// Ein Sprung des Tanks um weniger als 5 Liter ist kein
        /// Tankvorgang, sondern ein
        /// Messflackern des Spiels.
        /// </summary>
        public const float TankschwelleLiter = 5f;
        /// <summary>
        /// Cargo mass readings at or below this are not copied into _frachtKg by Verfolge, so a
        /// small or zero reading never replaces a real mass.
        /// </summary>
        public const float MassenschwelleKg = 50f;
        /// <summary>
        /// Fraction of the planned distance that must still remain for a job seen on the first
        /// frame to count as not yet underway. With 100 km planned and 85 km left, 85 is below 90,
        /// so SchonUnterwegs reports the job as already driven.
        /// </summary>
        public const float NochOffenBeiAnnahme = 0.9f;
        /// <summary>
        /// Largest odometer step in km allowed between two tracked frames. A bigger step clears
        /// _streckeUnauffaellig for the rest of the job.
        /// </summary>
        public const float HoechsterEinzelsprungKm = 5f;
        /// <summary>
        /// Consecutive frames in which the game job no longer matches the registered one before
        /// LaufeAsync aborts the job and registers the current one instead.
        /// </summary>
        public const int BilderBisAbbruch = 6;
        public const string MietLkwGesperrt = "Du darfst mit gemieteten LKW keine Fracht fahren.";
        public const string KeinLkwZugewiesen = "Dir ist kein LKW zugewiesen. Ohne zugewiesenen LKW (Kauf oder Miete) kannst du keine Fracht fahren.";
        public const string LkwPasstNicht = "Du fährst nicht mit dem LKW, der dir zugewiesen ist.";
        private readonly IAuftragsbuch _buch;
        private readonly IAuftragssitzung _sitzung;

        /// <summary>
        /// Optional. Without it, BeendeAsync sends no measured fuel cost, and Verfolge and Vergiss
        /// skip it.
        /// </summary>
        private readonly ISpritmesser? _spritmesser;
        private readonly Tachomerker _tacho;
        /// <summary>
        /// The job registered in the book, or null when none is. Most fields below belong to this
        /// job and are cleared by Vergiss.
        /// </summary>
        private LaufenderAuftrag? _laufend;
        /// <summary>
        /// _pausiert mirrors the pause flag sent to the book. _handPause marks a user pause, which
        /// only SetzeFortVonHandAsync or Vergiss lifts, because LaufeAsync returns early while it
        /// is set.
        /// </summary>
        private bool _pausiert;
        private bool _handPause;
        private TelemetrieStand? _letzterStand;
        /// <summary>
        /// Time of the first frame without telemetry or without a running game job.
        /// PausiereNachFristAsync measures Gnadenfrist from it, and frames showing a running job
        /// reset it.
        /// </summary>
        private DateTime? _signalWegSeit;


        public const string OhneAppAbgeliefertText =
            "Der Auftrag war pausiert, weil die App zu war. Du hast ihn ohne App zu Ende gefahren, deshalb zählt er nicht und wurde abgebrochen.";

        public const string ErstAnhalten =
            "Halte kurz an. Der Auftragszettel zum Unterschreiben kommt erst im Stand, damit er dir beim Fahren nicht dazwischenkommt.";

        /// <summary>
        /// A prompt is only raised below 3 km/h, but a pending start prompt is withdrawn only at 10
        /// km/h or more. Speeds in between leave the prompt as it is.
        /// </summary>
        private const int StillstandKmh = 3;

        private const int LosgefahrenKmh = 10;
        /// <summary>
        /// Set once per game job by MerkeAnnahme, so the own-trailer flag reflects the moment the
        /// job was accepted and not later coupling.
        /// </summary>
        private bool _annahmeGemerkt;
        private bool _anhaengerBeiAnnahme;

        /// <summary>
        /// Start confirmation: waiting for the user, the frame shown to them, and whether they
        /// confirmed. A confirmed start is registered by the next startable frame, or right away by
        /// BestaetigeStartAsync.
        /// </summary>
        private bool _wartetAufBestaetigung;
        private TelemetrieStand? _bereitStand;
        private bool _bestaetigt;

        /// <summary>
        /// Delivery confirmation, in the same pattern. Once confirmed, LaufeAsync keeps retrying
        /// BeendeAsync with the stored confirmation until the book call succeeds.
        /// </summary>
        private bool _wartetAufAblieferbestaetigung;
        private TelemetrieStand? _ablieferStand;
        private bool _bestaetigtAusliefern;
        private Ablieferbestaetigung? _ablieferbestaetigung;

        /// <summary>
        /// Consecutive frames with a trailer attached before a job that uses a company trailer
        /// counts as coupled.
        /// </summary>
        public const int BilderBisAnkoppeln = 4;
        private int _ankoppelbilder;

        /// <summary>
        /// Consecutive frames without trailer or cargo, after they had been present, before they
        /// count as gone for delivery detection.
        /// </summary>
        public const int BilderBisAbgekoppelt = 3;


        /// <summary>
        /// Delivery detection: whether trailer and cargo were ever seen, whether detection is
        /// armed, whether delivery was detected, and how many frames each has been missing.
        /// </summary>
        private bool _frachtWarGeladen;
        private bool _anhaengerWarDran;
        private bool _lieferungScharf;
        private bool _lieferungGemerkt;
        private int _ohneAnhaengerBilder;
        private int _ohneFrachtBilder;


        /// <summary>
        /// Trip figures collected by Verfolge and sent by BeendeAsync. _tankVorher is the previous
        /// fuel reading, used to spot refuelling.
        /// </summary>
        private float _startTacho;
        private float _letzterTacho;
        private float _tankVorher;
        private float _getankt;
        private int _tankstopps;
        private int _hoechsttempo;
        private float _frachtKg;

        /// <summary>
        /// Last mass sent to the book. MeldeMasseAsync only sends readings more than 1 kg above it.
        /// </summary>
        private float _gemeldeteMasse;

        private decimal _erloes;
        private int _fahrgaeste;

        /// <summary>
        /// Highest cargo damage seen, in percent. It only ever grows until Vergiss, and
        /// _gemeldeterSchaden is the last value sent to the book.
        /// </summary>
        private float _frachtSchadenStand;
        private float _gemeldeterSchaden;
        private bool _autopark;
        private bool _autoload;

        /// <summary>
        /// Cargo damage must rise by at least this many percentage points before MeldeSchadenAsync
        /// sends it. With 2.0 sent, 2.4 is held back and 2.5 goes out.
        /// </summary>
        public const float SchadenMeldeschritt = 0.5f;
        /// <summary>
        /// Latest wear percentages. They stay null until a frame with a vehicle (or with a trailer
        /// whose wear is known) is seen, and BeendeAsync sends them as they are.
        /// </summary>
        private float? _lkwMotor;
        private float? _lkwFahrgestell;
        private float? _lkwReifen;
        private float? _lkwGetriebe;
        private float? _lkwKabine;

        private float? _anhaengerFahrgestell;
        private float? _anhaengerAufbau;
        private float? _anhaengerReifen;
        /// <summary>
        /// A single pending frame, guarded by _wartesperre. Newer frames overwrite it rather than
        /// queueing behind it.
        /// </summary>
        private TelemetrieStand? _wartend;

        /// <summary>
        /// Abort detection: armed after a frame without the game's abort flag, then it remembers a
        /// rising edge. _abbruchJetzt asks LaufeAsync to abort in the book.
        /// </summary>
        private bool _abbruchScharf;
        private bool _vorherAbgebrochen;
        private bool _abbruchJetzt;
        private bool _abbruchGemeldet;
        private int _passtNichtBilder;
        /// <summary>
        /// A frame whose start the book refused as one that can be entered later, together with its
        /// key. LegeAnAsync registers it instead of the current frame while the key still matches.
        /// </summary>
        private TelemetrieStand? _nachzutragen;
        private string _nachtragskennung = "";

        /// <summary>
        /// How long telemetry or the game job may be missing before the running job is paused in
        /// the book.
        /// </summary>
        public TimeSpan Gnadenfrist { get; set; } = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Wait after a failed end or abort call before LaufeAsync tries again.
        /// </summary>
        public TimeSpan Nachfrist { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Wait after a failed or refused start before LegeAnAsync tries again.
        /// </summary>
        public TimeSpan Startsperre { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Last messages raised by StartGesperrt and Haengt, so repeats are not raised again.
        /// _gesperrteFracht holds the key of a job that must not be registered.
        /// </summary>
        private string _gemeldeteSperre = "";
        private string _gemeldetesHindernis = "";
        private string _gesperrteFracht = "";
        /// <summary>
        /// Earliest times for the next start attempt and for the next end or abort retry.
        /// </summary>
        private DateTime _fruehestensStarten = DateTime.MinValue;
        private DateTime _fruehestensNachfassen = DateTime.MinValue;
        /// <summary>
        /// Set after a delivery. No new job starts until a frame without a game job has been seen,
        /// see PruefeFreigabe.
        /// </summary>
        private bool _wartetAufFreigabe;
        /// <summary>
        /// Gate with one slot, shared by frame processing and manual actions, so that only one of
        /// them changes job state at a time.
        /// </summary>
        private readonly SemaphoreSlim _tor = new(1, 1);
        /// <summary>
        /// SperreLaufendeFahrt acts only on the first frame processed after construction.
        /// </summary>
        private bool _erstesBild = true;
        private readonly Startspur _spur = new();
        /// <summary>
        /// Smallest remaining distance seen in meters. float.MaxValue means no usable reading yet,
        /// which is what OhneRoute tests.
        /// </summary>
        private float _kleinsteRestMeter = float.MaxValue;
        /// <summary>
        /// Freight key of the frame the job was registered from. PasstZusammen also compares it
        /// with later frames.
        /// </summary>
        private string _startKennung = "";
        private string _nachStadtKennung = "";
        private string _vonStadtKennung = "";
        private string _vonStadt = "";
        private string _nachStadt = "";
        private string _vonFirma = "";
        private string _nachFirma = "";
        private string _marke = "";
        private string _name = "";
        private IReadOnlyList<Busstrecke> _busstrecken = [];
        private bool _busfahrt => _busstrecken.Count > 0;
        /// <summary>
        /// Cleared for good on the first odometer jump above HoechsterEinzelsprungKm and reset only
        /// by Vergiss.
        /// </summary>
        private bool _streckeUnauffaellig = true;
        private readonly Anhaengerschadenzaehler _anhaengerZaehler = new();
        private readonly Fahrstilzaehler _fahrstil = new();
        private readonly Botzaehler _bot = new();

        /// <summary>
        /// Without a Tachomerker, one is built with null. On every session change, the handler
        /// drops all job state and reloads the running job without awaiting it, so any errors are
        /// reported inside HoleLaufendenAsync.
        /// </summary>
        public Auftragswaechter(IAuftragsbuch buch, IAuftragssitzung sitzung, ISpritmesser? spritmesser = null, Tachomerker? tacho = null)
        {
            _buch = buch;
            _sitzung = sitzung;
            _spritmesser = spritmesser;
            _tacho = tacho ?? new Tachomerker(null);
            _sitzung.Gewechselt += () =>
            {
                Vergiss();
                _ = HoleLaufendenAsync();
            };
        }

        public event Action<LaufenderAuftrag>? Angelegt;
        public event Action<TelemetrieStand>? BereitZumStarten;
        public event Action? BereitschaftWeg;
        public event Action<LaufenderAuftrag>? Fortgesetzt;
        public event Action<Ablieferungsvorschau>? BereitZumAusliefern;
        public event Action<Ablieferergebnis?, Ablieferbestaetigung?>? Abgeliefert;
        public event Action? Abgebrochen;
        public event Action? OhneAppAbgeliefert;
        public event Action? Pausiert;
        public event Action<string>? Schiefgelaufen;
        public event Action<Fehlermeldung>? Protokoll;

        private void MeldeFehler(string aktion, Exception ex)
        {
            Schiefgelaufen?.Invoke(ex.Message);
            MeldeEreignis(aktion, ex.Message, ex.GetType().Name);
        }

        /// <summary>
        /// Every protocol entry carries the job id and the key fields of the last frame. Without
        /// any frame yet, it carries empty strings, zero and false.
        /// </summary>
        private void MeldeEreignis(string aktion, string meldung, string art = "Ereignis")
        {
            var letzter = _letzterStand;
            Protokoll?.Invoke(new Fehlermeldung("Auftrag", aktion, meldung)
            {
                Art = art,
                AuftragId = _laufend?.Id,
                Spiel = letzter?.Spiel ?? "",
                Fracht = letzter is null ? "" : Frachtname(letzter),
                VonStadt = letzter?.VonStadt ?? "",
                NachStadt = letzter?.NachStadt ?? "",
                GeplantKm = letzter?.GeplantKm ?? 0f,
                RestKm = letzter?.RestKm ?? 0f,
                FrachtKg = letzter?.FrachtKg ?? 0f,
                AnhaengerDran = letzter?.AnhaengerDran ?? false,
                FrachtGeladen = letzter?.FrachtGeladen ?? false,
                EigenerAnhaenger = _anhaengerBeiAnnahme,
            });
        }

        public event Action<string>? Haengt;
        public event Action<string>? StartGesperrt;
        public event Action? StartFrei;

        /// <summary>
        /// An empty message or the same message as last time raises nothing. _gemeldeteSperre is
        /// only cleared by a successful LegeAnAsync, which then raises StartFrei.
        /// </summary>
        private void MeldeSperre(AuftragsstartGesperrtException ex)
        {
            if (ex.Message.Length == 0 || ex.Message == _gemeldeteSperre)
            {
                return;
            }
            _gemeldeteSperre = ex.Message;
            StartGesperrt?.Invoke(ex.Message);
            MeldeEreignis("Hindernis", ex.Message, "Sperre");
        }

        /// <summary>
        /// Same repeat suppression for hindrance messages. LegeAnAsync clears _gemeldetesHindernis
        /// on success, so a later identical hindrance is shown again.
        /// </summary>
        private void MeldeHindernis(string grund)
        {
            if (grund.Length == 0 || grund == _gemeldetesHindernis)
            {
                return;
            }
            _gemeldetesHindernis = grund;
            Haengt?.Invoke(grund);
            MeldeEreignis("Hindernis", grund, "Sperre");
        }

        public string Spurdatei => Startspur.Pfad;

        private float _frachtSchaden => _frachtSchadenStand;
        /// <summary>
        /// Sends the cargo damage only while a job runs and only in steps of SchadenMeldeschritt,
        /// recording the value before the await.
        /// </summary>
        private async Task MeldeSchadenAsync()
        {
            var offen = _laufend;
            if (offen is null)
            {
                return;
            }
            if (_frachtSchadenStand < _gemeldeterSchaden + SchadenMeldeschritt)
            {
                return;
            }
            _gemeldeterSchaden = _frachtSchadenStand;
            await _buch.SchadenAsync(offen.Id, _frachtSchadenStand);
        }
        /// <summary>
        /// With the player's own trailer at acceptance, trailer damage is reported as 0.
        /// </summary>
        private float _anhaengerSchaden => _anhaengerBeiAnnahme ? 0f : _anhaengerZaehler.Prozent;

        /// <summary>
        /// Turns a fraction into a percent between 0 and 100, so 0.123 becomes 12.3 and 1.4 becomes
        /// 100.
        /// </summary>
        private static float Prozent(float anteil) => Math.Clamp(anteil * 100f, 0f, 100f);



        /// <summary>
        /// Passed to the bot counter on every frame. When unset, the counter gets null and false.
        /// </summary>
        public Func<TimeSpan?>? SeitLetzterTaste { get; set; }

        public Func<bool>? EingriffAktiv { get; set; }
        private readonly Lock _wartesperre = new();

        /// <summary>
        /// The driving-style and bot counters see every frame, and an offline frame interrupts the
        /// trailer counter. Everything after that only runs for frames whose state is Unverändert.
        /// </summary>
        private void ZaehleSchaden(TelemetrieStand stand)
        {
            _fahrstil.Beobachte(stand, DateTime.UtcNow);
            _bot.Beobachte(stand, DateTime.UtcNow, SeitLetzterTaste?.Invoke(), EingriffAktiv?.Invoke() ?? false);
            if (stand.Zustand == TelemetrieZustand.Offline)
            {
                _anhaengerZaehler.Unterbrich();
            }
            if (stand.Zustand != TelemetrieZustand.Unverändert)
            {
                return;
            }
            if (stand.FrachtLiegtAuf)
            {
                _frachtSchadenStand = Math.Max(_frachtSchadenStand, Prozent(stand.FrachtSchaden));
            }
            // Damage at delivery is read only while a job runs. Autopark and autoload stay true
            // once any such frame set them.
            if (_laufend is not null && stand.Abgeliefert)
            {
                _frachtSchadenStand = Math.Max(_frachtSchadenStand, Prozent(stand.FrachtSchadenGeliefert));
                _autopark |= stand.AutoPark;
                _autoload |= stand.AutoLoad;
            }
            _anhaengerZaehler.Beobachte(
                stand.AnhaengerDran,
                stand.AnhaengerVerschleissBekannt,
                stand.AnhaengerPlatz,
                stand.VerschleissAnhaenger);

            // Truck wear is overwritten with each frame that has a vehicle. Trailer wear is only
            // overwritten while a trailer with known wear is attached, so the last known values
            // survive uncoupling.
            if (!stand.HatFahrzeug)
            {
                return;
            }
            _lkwMotor = Prozent(stand.VerschleissMotor);
            _lkwFahrgestell = Prozent(stand.VerschleissFahrgestell);
            _lkwReifen = Prozent(stand.VerschleissReifen);
            _lkwGetriebe = Prozent(stand.VerschleissGetriebe);
            _lkwKabine = Prozent(stand.VerschleissKabine);
            if (stand.AnhaengerDran && stand.AnhaengerVerschleissBekannt)
            {
                _anhaengerFahrgestell = Prozent(stand.VerschleissAnhaenger);
                _anhaengerAufbau = Prozent(stand.VerschleissAnhaengerAufbau);
                _anhaengerReifen = Prozent(stand.VerschleissAnhaengerReifen);
            }
        }

        public int? LaufendeNummer => _laufend?.Id;

        public LaufenderAuftrag? Gefuehrt => _laufend;

        public bool Laeuft => _laufend is not null;

        public bool IstPausiert => _pausiert;

        public bool VonHandPausiert => _handPause;
        public event Action? Zustandgewechselt;

        /// <summary>
        /// Calls the book only if the job is not already paused, for example after a telemetry
        /// pause, but the pause becomes a user pause either way.
        /// </summary>
        public Task PausiereVonHandAsync() => VonHandAsync(async () =>
        {
            var offen = _laufend;
            if (offen is null || _handPause)
            {
                return;
            }
            _handPause = true;
            if (!_pausiert)
            {
                await _buch.PauseAsync(offen.Id, true);
                _pausiert = true;
            }

            Pausiert?.Invoke();
        });

        /// <summary>
        /// Also acts when only _pausiert is set, so a pause set by missing telemetry can be lifted
        /// by hand. The trailer counter is interrupted here and a pending start confirmation is
        /// dropped.
        /// </summary>
        public Task SetzeFortVonHandAsync() => VonHandAsync(async () =>
        {
            var offen = _laufend;
            if (offen is null || (!_handPause && !_pausiert))
            {
                return;
            }
            _handPause = false;
            _signalWegSeit = null;
            VergissStartbestaetigung();

            _anhaengerZaehler.Unterbrich();
            if (_pausiert)
            {
                await _buch.PauseAsync(offen.Id, false);
                _pausiert = false;
            }

            Fortgesetzt?.Invoke(offen);
        });

        /// <summary>
        /// _bestaetigt is set before LegeAnAsync. If the start lockout makes LegeAnAsync return
        /// early, the next startable frame in LaufeAsync registers the job instead. A refused start
        /// is shown through MeldeSperre.
        /// </summary>
        public Task BestaetigeStartAsync() => VonHandAsync(async () =>
        {
            var stand = _bereitStand;
            if (stand is null || !_wartetAufBestaetigung)
            {
                return;
            }
            _wartetAufBestaetigung = false;
            _bereitStand = null;
            _bestaetigt = true;
            try
            {
                await LegeAnAsync(stand);
            }
            catch (AuftragsstartGesperrtException ex)
            {
                MeldeSperre(ex);
            }
        });

        /// <summary>
        /// Ends the job with the stored delivery frame. If the book call fails,
        /// _bestaetigtAusliefern stays set and LaufeAsync retries after Nachfrist with the same
        /// confirmation.
        /// </summary>
        public Task BestaetigeAblieferungAsync(Ablieferbestaetigung bestaetigung) => VonHandAsync(async () =>
        {
            var stand = _ablieferStand;
            if (stand is null || !_wartetAufAblieferbestaetigung)
            {
                return;
            }
            _wartetAufAblieferbestaetigung = false;
            _ablieferStand = null;
            _bestaetigtAusliefern = true;
            _ablieferbestaetigung = bestaetigung;
            await BeendeAsync(stand, bestaetigung);
        });

        /// <summary>
        /// The job key is taken before BrichAbAsync, because Vergiss drops the state. Storing it in
        /// _gesperrteFracht keeps the same game job from being registered again at once.
        /// </summary>
        public Task BrichAbVonHandAsync() => VonHandAsync(async () =>
        {
            if (_laufend is null)
            {
                return;
            }
            var sperre = _letzterStand is { } letzter ? Kennung(letzter) : "";
            await BrichAbAsync();
            _gesperrteFracht = sperre;
        });

        /// <summary>
        /// Waits for the gate without a timeout, so a manual action runs only after the current
        /// frame batch. Errors are reported rather than thrown, and Zustandgewechselt fires after
        /// every manual action.
        /// </summary>
        private async Task VonHandAsync(Func<Task> tue)
        {
            await _tor.WaitAsync();
            try
            {
                await tue();
            }
            catch (Exception ex)
            {
                MeldeFehler("Von Hand", ex);
            }
            finally
            {
                _tor.Release();
                Zustandgewechselt?.Invoke();
            }
        }

        /// <summary>
        /// Does not take the gate. It skips the pause if the job is already paused or a delivery
        /// has been detected, and pausing before closing is what LaufeAsync later treats as
        /// delivered without the app.
        /// </summary>
        public async Task PausiereBeimBeendenAsync()
        {
            var offen = _laufend;
            if (offen is null || _pausiert || _lieferungGemerkt)
            {
                return;
            }
            try
            {
                await _buch.PauseAsync(offen.Id, true);
                _pausiert = true;
                MeldeEreignis("Beim Beenden pausieren", "Auftrag pausiert beim Beenden", "Pause");
            }
            catch (Exception ex)
            {
                MeldeFehler("Beim Beenden pausieren", ex);
            }
        }

        /// <summary>
        /// Replaces local job state with the book's running job and resets delivery detection and
        /// confirmations. If the book has no job, local state is dropped only if something was
        /// running.
        /// </summary>
        public async Task HoleLaufendenAsync()
        {
            if (!_sitzung.Angemeldet)
            {
                return;
            }
            var vorher = Zustandskennung;
            try
            {
                var offen = await _buch.LaufenderAsync();
                if (offen is null)
                {
                    if (_laufend is not null)
                    {
                        Vergiss();
                    }
                    return;
                }
                _gesperrteFracht = "";
                _laufend = offen;
                // Keeps the higher of the local and the stored cargo damage but treats the stored
                // value as already sent.
                _frachtSchadenStand = Math.Max(_frachtSchadenStand, offen.FrachtSchaden);
                _gemeldeterSchaden = offen.FrachtSchaden;
                _pausiert = offen.Pausiert;
                _gemeldeteMasse = offen.FrachtKg;
                _nachStadt = offen.NachStadt;
                _vonStadt = offen.VonStadt;
                _nachStadtKennung = "";
                _vonStadtKennung = "";
                _startKennung = offen.Fracht;
                _passtNichtBilder = 0;
                _lieferungGemerkt = false;
                _lieferungScharf = false;
                _kleinsteRestMeter = float.MaxValue;
                _frachtWarGeladen = false;
                _anhaengerWarDran = false;
                _ohneAnhaengerBilder = 0;
                _ohneFrachtBilder = 0;
                _fruehestensNachfassen = DateTime.MinValue;
                _wartetAufAblieferbestaetigung = false;
                _ablieferStand = null;
                _bestaetigtAusliefern = false;
                _ablieferbestaetigung = null;
                VergissStartbestaetigung();
            }
            catch (Exception ex)
            {
                MeldeFehler("Laufenden holen", ex);
            }
            finally
            {
                // Zustandgewechselt fires only when the job id or either pause flag changed, as
                // captured by Zustandskennung.
                if (Zustandskennung != vorher)
                {
                    Zustandgewechselt?.Invoke();
                }
            }
        }

        /// <summary>
        /// Raises BereitschaftWeg only if a start prompt was pending or confirmed, so repeated
        /// calls stay silent.
        /// </summary>
        private void VergissStartbestaetigung()
        {
            if (_wartetAufBestaetigung || _bestaetigt)
            {
                _wartetAufBestaetigung = false;
                _bereitStand = null;
                _bestaetigt = false;
                BereitschaftWeg?.Invoke();
            }
        }

        /// <summary>
        /// Every frame is first merged into the pending slot. Only the caller that gets the gate
        /// without waiting processes frames, and the others return, leaving their frame to that
        /// loop.
        /// </summary>
        public async Task VerarbeiteAsync(TelemetrieStand stand)
        {
            if (!_sitzung.Angemeldet)
            {
                return;
            }
            Reihe(stand);
            // Checked again after the gate is released, because a frame can arrive between the
            // inner loop finding the slot empty and the release, and its caller would then have
            // found the gate taken.
            while (_wartend is not null)
            {
                if (!await _tor.WaitAsync(0))
                {
                    return;
                }
                try
                {
                    while (Naechster() is { } naechster)
                    {
                        await EinBildAsync(naechster);
                    }
                }
                finally
                {
                    _tor.Release();
                }
            }
        }

        private void Reihe(TelemetrieStand stand)
        {
            lock (_wartesperre)
            {
                // When an unprocessed frame is replaced, the delivered and aborted flags are ORed,
                // so a one-frame signal is not lost. The other fields come from the newer frame.
                _wartend = _wartend is null
                    ? stand
                    : stand with
                    {
                        Abgeliefert = stand.Abgeliefert || _wartend.Abgeliefert,
                        Abgebrochen = stand.Abgebrochen || _wartend.Abgebrochen,
                    };
            }
        }
        /// <returns>Das Nächste aus der Reihe und aus der Warteschlange genommen, oder nichts, wenn sie leer ist.</returns>

        private TelemetrieStand? Naechster()
        {
            lock (_wartesperre)
            {
                var stand = _wartend;
                _wartend = null;
                return stand;
            }
        }
        /// <summary>
        /// A refused start is shown as a lock message and other errors as failures, labelled by
        /// whether a job was running. The frame's errors never reach VerarbeiteAsync.
        /// </summary>
        private async Task EinBildAsync(TelemetrieStand stand)
        {
            var vorher = Zustandskennung;
            try
            {
                await LaufeAsync(stand);
            }
            catch (AuftragsstartGesperrtException ex)
            {
                MeldeSperre(ex);
            }
            catch (Exception ex)
            {
                MeldeFehler(_laufend is null ? "Starten" : "Verfolgen", ex);
            }
            finally
            {
                if (Zustandskennung != vorher)
                {
                    Zustandgewechselt?.Invoke();
                }
            }
        }

        /// <summary>
        /// Compared before and after processing to decide whether Zustandgewechselt fires.
        /// </summary>
        private string Zustandskennung => $"{_laufend?.Id}|{_pausiert}|{_handPause}";

        /// <summary>
        /// Order matters: delivery detection runs before the offline and game checks, so a detected
        /// delivery is handled even on offline frames. Start checks run before the branch on
        /// whether the game reports a running job.
        /// </summary>
        private async Task LaufeAsync(TelemetrieStand stand)
        {
            _letzterStand = stand;
            if (_laufend is not null)
            {
                if (_startTacho <= 0f && stand.TachoKm > 0f)
                {
                    // The start odometer is filled in late if it was still zero at registration.
                    // It takes _tacho's value for this job id, or the current reading when that is
                    // null.
                    _startTacho = _tacho.AuftragstartFuer(_laufend.Id, stand) ?? stand.TachoKm;
                    _letzterTacho = stand.TachoKm;
                }
                AktualisiereLiefersignale(stand);
            }
            if (_lieferungGemerkt)
            {
                // Delivered while the job was paused by missing telemetry (not by hand) and
                // without any confirmation: the job is aborted and OhneAppAbgeliefert fires.
                if (_pausiert && !_handPause && !_bestaetigtAusliefern && !_wartetAufAblieferbestaetigung)
                {
                    _spur.Merke($"OHNE APP ABGELIEFERT id={_laufend?.Id}");
                    MeldeEreignis("Ohne App abgeliefert", OhneAppAbgeliefertText, "Abbruch");
                    await BrichAbAsync();
                    OhneAppAbgeliefert?.Invoke();
                    return;
                }
                // After confirmation, each frame retries the end call once the Nachfrist after a
                // failure has passed.
                if (_bestaetigtAusliefern)
                {
                    if (DateTime.UtcNow >= _fruehestensNachfassen)
                    {
                        await BeendeAsync(stand, _ablieferbestaetigung);
                    }
                    return;
                }
                // The delivery prompt appears only once, on the first frame below StillstandKmh,
                // with the preview from that frame.
                if (!_wartetAufAblieferbestaetigung)
                {
                    if (!StehtStill(stand))
                    {
                        return;
                    }
                    _wartetAufAblieferbestaetigung = true;
                    _ablieferStand = stand;
                    BereitZumAusliefern?.Invoke(Vorschau(stand));
                }
                return;
            }
            // Offline frames only count toward the pause grace period. Frames from any other game
            // are ignored.
            if (stand.Zustand == TelemetrieZustand.Offline)
            {
                await PausiereNachFristAsync();
                return;
            }
            if (stand.Spiel is not ("Euro Truck Simulator 2" or "American Truck Simulator"))
            {
                return;
            }
            // Runs only on the very first frame, before the idle odometer is remembered.
            SperreLaufendeFahrt(stand);
            if (_laufend is null && !stand.AuftragLaeuft)
            {
                _tacho.Merke(stand);
            }
            PruefeFreigabe(stand);
            MerkeAnnahme(stand);
            PruefeAbbruch(stand);
            if (!stand.AnhaengerDran)
            {
                _ankoppelbilder = 0;
            }
            // The start trace records frames with a trailer, a game job or a registered job.
            if (stand.AnhaengerDran || stand.IstSpielauftrag || _laufend is not null)
            {
                _spur.Halte(stand, _anhaengerBeiAnnahme, _laufend?.Id);
            }
            if (stand.AuftragLaeuft)
            {
                _signalWegSeit = null;
                if (_laufend is null)
                {
                    // A job blocked by key, or any job before a non-game frame has followed a
                    // delivery, is not registered.
                    if (_wartetAufFreigabe || Gesperrt(stand))
                    {
                        return;
                    }
                    // A company-trailer job must also pass Angekoppelt for BilderBisAnkoppeln
                    // frames. After that, a confirmed start registers at once, and otherwise a
                    // prompt is raised only at standstill.
                    if (stand.Startklar(_anhaengerBeiAnnahme))
                    {
                        if (!Angekoppelt(stand))
                        {
                            return;
                        }
                        if (_bestaetigt)
                        {
                            await LegeAnAsync(stand);
                            return;
                        }
                        if (_wartetAufBestaetigung && Math.Abs(stand.Tempo) >= LosgefahrenKmh)
                        {
                            _wartetAufBestaetigung = false;
                            _bereitStand = null;
                            BereitschaftWeg?.Invoke();
                        }
                        if (!_wartetAufBestaetigung)
                        {
                            if (!StehtStill(stand))
                            {
                                MeldeHindernis(ErstAnhalten);
                                return;
                            }
                            _wartetAufBestaetigung = true;
                            _bereitStand = stand;
                            BereitZumStarten?.Invoke(stand);
                        }
                        return;
                    }
                    // Not startable: coupling count and any prompt are reset. The hindrance is
                    // shown unless it is the loading-wait hindrance.
                    _ankoppelbilder = 0;
                    if (_wartetAufBestaetigung || _bestaetigt)
                    {
                        _wartetAufBestaetigung = false;
                        _bereitStand = null;
                        _bestaetigt = false;
                        BereitschaftWeg?.Invoke();
                    }
                    var hindernis = stand.Starthindernis(_anhaengerBeiAnnahme);
                    if (hindernis != TelemetrieStand.WartetAufsBeladen)
                    {
                        MeldeHindernis(hindernis);
                    }
                    return;
                }
                // From here a job is registered and the game reports one running.
                VergissStartbestaetigung();
                if (_handPause)
                {
                    return;
                }
                if (!PasstZusammen(stand))
                {
                    // Mismatches must run for BilderBisAbbruch consecutive frames. Then the old
                    // job is aborted and the current frame is registered at once, keeping the
                    // own-trailer flag that Vergiss would clear.
                    if (++_passtNichtBilder < BilderBisAbbruch)
                    {
                        return;
                    }
                    var eigenerAnhaenger = _anhaengerBeiAnnahme;
                    await BrichAbAsync();
                    _anhaengerBeiAnnahme = eigenerAnhaenger;
                    await LegeAnAsync(stand);
                    return;
                }
                _passtNichtBilder = 0;
                // A matching frame resets the mismatch count and lifts a telemetry pause in the
                // book. A user pause never reaches this point.
                _anhaengerZaehler.Unterbrich();
                if (_pausiert)
                {
                    await _buch.PauseAsync(_laufend.Id, false);
                    _pausiert = false;
                    _spur.Merke($"FORTGESETZT id={_laufend.Id}");
                    Fortgesetzt?.Invoke(_laufend);
                }
                Verfolge(stand);
                await MeldeMasseAsync(stand);
                await MeldeSchadenAsync();
                return;
            }
            // No game job and none registered: clear the block and any start prompt.
            if (_laufend is null)
            {
                _gesperrteFracht = "";
                if (_wartetAufBestaetigung || _bestaetigt)
                {
                    _wartetAufBestaetigung = false;
                    _bereitStand = null;
                    _bestaetigt = false;
                    BereitschaftWeg?.Invoke();
                }
                return;
            }
            // A reported game abort is carried out only after any Nachfrist has passed. Until
            // then, and otherwise, the pause grace period applies.
            if (_abbruchJetzt)
            {
                if (DateTime.UtcNow >= _fruehestensNachfassen)
                {
                    await BrichAbAsync();
                }
                return;
            }
            await PausiereNachFristAsync();
        }

        /// <summary>
        /// Arming needs one frame without the game's abort flag, so a flag already set when
        /// tracking starts is ignored. After that, a change from false to true counts as reported.
        /// </summary>
        private void PruefeAbbruch(TelemetrieStand stand)
        {
            var vorher = _vorherAbgebrochen;
            _vorherAbgebrochen = stand.Abgebrochen;
            if (!_abbruchScharf)
            {
                if (!stand.Abgebrochen)
                {
                    _abbruchScharf = true;
                }
                _abbruchJetzt = false;
                _abbruchGemeldet = false;
                return;
            }
            if (stand.Abgebrochen && !vorher)
            {
                _abbruchGemeldet = true;
                _spur.Merke("ABBRUCH VOM SPIEL GEMELDET");
            }
            // The abort is acted on only while the game no longer shows a game job.
            _abbruchJetzt = _abbruchGemeldet && !stand.IstSpielauftrag;
        }

        /// <summary>
        /// The game index (1 for the American game, 0 otherwise) must match, and so must the
        /// destination. The freight matches if any of four pairings of registered or start key
        /// against the frame's name, key or raw freight agrees.
        /// </summary>
        private bool PasstZusammen(TelemetrieStand stand)
        {
            if (_laufend is not { } offen)
            {
                return false;
            }
            var spiel = stand.Spiel == "American Truck Simulator" ? 1 : 0;
            if (offen.Spiel != spiel)
            {
                return false;
            }
            if (!Gleich(offen.NachStadt, stand.NachStadt))
            {
                return false;
            }
            return Gleich(offen.Fracht, Frachtname(stand)) ||
                Gleich(_startKennung, stand.FrachtKennung) ||
                Gleich(_startKennung, stand.Fracht) ||
                Gleich(offen.Fracht, stand.FrachtKennung);
        }

        /// <summary>
        /// An empty side counts as equal, so missing values never cause a mismatch: Gleich("", "X")
        /// is true. Otherwise it compares case-insensitively.
        /// </summary>
        private static bool Gleich(string links, string rechts) =>
            links.Length == 0 || rechts.Length == 0 ||
            string.Equals(links, rechts, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// If the first frame shows an unregistered game job already underway, that job is blocked
        /// and a hindrance is shown. This is skipped when _tacho reports the odometer barely
        /// changed since the idle state.
        /// </summary>
        private void SperreLaufendeFahrt(TelemetrieStand stand)
        {
            if (!_erstesBild)
            {
                return;
            }
            _erstesBild = false;
            if (_laufend is not null || !stand.AuftragLaeuft)
            {
                return;
            }
            if (!SchonUnterwegs(stand))
            {
                return;
            }
            if (_tacho.KaumGefahren(stand))
            {
                _spur.Merke("SPERRE AUSGELASSEN, TACHO SEIT DEM LEERSTAND KAUM VERAENDERT");
                return;
            }
            _gesperrteFracht = Kennung(stand);
            MeldeHindernis("Die Fahrt läuft schon. Sie wird nicht mehr eingetragen, der nächste Auftrag zählt wieder.");
        }

        /// <summary>
        /// True only with both distances positive and the remainder below 0.9 of the plan.
        /// </summary>
        private static bool SchonUnterwegs(TelemetrieStand stand) =>
            stand.GeplantKm > 0f && stand.RestKm > 0f && stand.RestKm < stand.GeplantKm * NochOffenBeiAnnahme;

        /// <summary>
        /// A block holds only while the frame's key matches. Any other job clears it.
        /// </summary>
        private bool Gesperrt(TelemetrieStand stand)
        {
            if (_gesperrteFracht.Length == 0)
            {
                return false;
            }
            if (_gesperrteFracht == Kennung(stand))
            {
                return true;
            }
            _gesperrteFracht = "";
            return false;
        }

        /// <summary>
        /// Job key of game, freight name and destination, used for blocks and back-entries.
        /// </summary>
        private static string Kennung(TelemetrieStand stand) => $"{stand.Spiel}|{Frachtname(stand)}|{stand.NachStadt}";

        /// <summary>
        /// Falls back to the freight key when the freight name is empty.
        /// </summary>
        private static string Frachtname(TelemetrieStand stand) =>
            stand.Fracht.Length > 0 ? stand.Fracht : stand.FrachtKennung;

        /// <summary>
        /// Empty city keys are sent as null.
        /// </summary>
        private static string? Kennungsfeld(string kennung) => kennung.Length > 0 ? kennung : null;

        /// <summary>
        /// A stored frame is kept while later frames carry the same key, so the first refused frame
        /// is the one entered later.
        /// </summary>
        private void MerkeNachtrag(TelemetrieStand stand)
        {
            if (_nachzutragen is not null && _nachtragskennung == Kennung(stand))
            {
                return;
            }
            _nachzutragen = stand;
            _nachtragskennung = Kennung(stand);
        }

        private void VergissNachtrag()
        {
            _nachzutragen = null;
            _nachtragskennung = "";
        }

        /// <summary>
        /// Inside the start lockout it returns without effect. Own-trailer and confirmation flags
        /// are saved across Vergiss, and _annahmeGemerkt is set so MerkeAnnahme does not judge the
        /// trailer again.
        /// </summary>
        private async Task LegeAnAsync(TelemetrieStand stand)
        {
            if (DateTime.UtcNow < _fruehestensStarten)
            {
                return;
            }
            bool anhaenger = _anhaengerBeiAnnahme, bestaetigt = _bestaetigt;
            Vergiss();
            _annahmeGemerkt = true;
            _anhaengerBeiAnnahme = anhaenger;
            _bestaetigt = bestaetigt;


            // If GeldmodPruefer finds anything for this game, the start throws before the book is
            // called.
            if (GeldmodPruefer.Finde(stand.Spiel) is not null)
            {
                throw new AuftragsstartGesperrtException(
                    "Tour kann nicht eingetragen werden, weil ein nicht erlaubter Geld-Mod aktiv ist.", false);
            }

            // A stored back-entry frame with the current key is registered in place of the current
            // frame. Registration data comes from it, while tracking continues from the current
            // frame.
            var ziel = _nachzutragen is { } nachzutragen && _nachtragskennung == Kennung(stand)
                ? nachzutragen
                : stand;
            var start = new Auftragsstart(
                Frachtname(ziel),
                ziel.VonStadt,
                ziel.NachStadt,
                ziel.VonFirma,
                ziel.NachFirma,
                ziel.GeplantKm,
                ziel.FrachtKg,
                Math.Max(0m, (decimal)ziel.Erloes),
                ziel.LkwMarke,
                ziel.LkwName,
                ziel.Spiel == "American Truck Simulator" ? 1 : 0,
                1)
            {
                EigenerAnhaenger = anhaenger,
                Schnellauftrag = ziel.Schnellauftrag,
                Busfahrt = ziel.Buslinie,
                Fahrgaeste = ziel.Buslinie ? ziel.BusFahrgaeste : null,
                Halte = ziel.Buslinie ? Buslinienregeln.Zwischenhalte(ziel.Busstrecken) : null,
                VonStadtKennung = Kennungsfeld(ziel.VonStadtKennung),
                NachStadtKennung = Kennungsfeld(ziel.NachStadtKennung),
            };
            LaufenderAuftrag? neu;
            try
            {
                neu = await _buch.StarteAsync(start);
            }
            catch (AuftragsstartGesperrtException ex)
            {
                // A refusal that can be entered later stores the frame. Every failure, and a null
                // result, starts the Startsperre lockout, and exceptions go on to the caller.
                if (ex.Nachtragbar)
                {
                    MerkeNachtrag(ziel);
                }
                _fruehestensStarten = DateTime.UtcNow + Startsperre;
                throw;
            }
            catch (Exception)
            {
                _fruehestensStarten = DateTime.UtcNow + Startsperre;
                throw;
            }
            if (neu is null)
            {
                _fruehestensStarten = DateTime.UtcNow + Startsperre;
                return;
            }
            // Success clears the stored hindrance, raises StartFrei if a lock had been shown, and
            // drops the back-entry.
            _gemeldetesHindernis = "";
            if (_gemeldeteSperre.Length > 0)
            {
                _gemeldeteSperre = "";
                StartFrei?.Invoke();
            }
            VergissNachtrag();
            _laufend = neu;
            _pausiert = neu.Pausiert;
            _gemeldeteMasse = neu.FrachtKg;
            _startKennung = ziel.FrachtKennung;
            _passtNichtBilder = 0;
            // The start odometer comes from the registered frame, and the last odometer from the
            // higher of both. A stored frame at 1200 km and a current one at 1203 km give start
            // 1200 and last 1203.
            _startTacho = ziel.TachoKm;
            _letzterTacho = Math.Max(ziel.TachoKm, stand.TachoKm);
            _tacho.MerkeAuftragstart(neu.Id, ziel);
            _tankVorher = stand.TankLiter;
            _hoechsttempo = stand.Tempo;
            _erloes = Math.Max(0m, (decimal)ziel.Erloes);
            Verfolge(stand);
            AktualisiereLiefersignale(stand);
            _spur.Merke($"ANGELEGT id={neu.Id} {Frachtname(stand)} {stand.VonStadt}->{stand.NachStadt} eigener={anhaenger}");
            Angelegt?.Invoke(neu);
        }

        /// <summary>
        /// Runs for every matching frame of a running job and once at registration. Text fields are
        /// only overwritten by non-empty values, and revenue only ever grows.
        /// </summary>
        private void Verfolge(TelemetrieStand stand)
        {
            _spritmesser?.Sieh(stand);
            if (stand.Buslinie && stand.Busstrecken.Count > 0)
            {
                _busstrecken = stand.Busstrecken;
                _fahrgaeste = stand.BusFahrgaeste;
            }
            // Zero start odometer or fuel values are filled from the first frame that has them.
            if (_startTacho <= 0f)
            {
                _startTacho = stand.TachoKm;
            }
            if (_tankVorher <= 0f)
            {
                _tankVorher = stand.TankLiter;
            }
            PruefeStreckensprung(stand);
            _letzterTacho = Math.Max(_letzterTacho, stand.TachoKm);
            if (stand.Tempo > _hoechsttempo)
            {
                _hoechsttempo = stand.Tempo;
            }
            // A rise of more than TankschwelleLiter counts as one stop with the full difference.
            // 200 to 260 l adds 60 l and one stop, while 200 to 204 l adds nothing but still
            // becomes the new baseline.
            if (stand.TankLiter > _tankVorher + TankschwelleLiter)
            {
                _getankt += stand.TankLiter - _tankVorher;
                _tankstopps++;
            }
            _tankVorher = stand.TankLiter;
            if (stand.VonStadt.Length > 0)
            {
                _vonStadt = stand.VonStadt;
                _vonStadtKennung = stand.VonStadtKennung;
            }
            if (stand.NachStadt.Length > 0)
            {
                _nachStadt = stand.NachStadt;
                _nachStadtKennung = stand.NachStadtKennung;
            }
            if (stand.VonFirma.Length > 0)
            {
                _vonFirma = stand.VonFirma;
            }
            if (stand.NachFirma.Length > 0)
            {
                _nachFirma = stand.NachFirma;
            }
            if (stand.LkwMarke.Length > 0)
            {
                _marke = stand.LkwMarke;
            }
            if (stand.LkwName.Length > 0)
            {
                _name = stand.LkwName;
            }
            if (stand.FrachtKg > MassenschwelleKg)
            {
                _frachtKg = stand.FrachtKg;
            }
            _erloes = Math.Max(_erloes, (decimal)stand.Erloes);
            ZaehleSchaden(stand);
        }

        /// <summary>
        /// Compares with the previous highest odometer. From 1000 km to 1006 km is a 6 km step,
        /// above 5, so the route is flagged.
        /// </summary>
        private void PruefeStreckensprung(TelemetrieStand stand)
        {
            if (_letzterTacho > 0f && stand.TachoKm - _letzterTacho > HoechsterEinzelsprungKm)
            {
                _streckeUnauffaellig = false;
            }
        }

        /// <summary>
        /// Sends the mass only when it exceeds the last sent value by more than 1 kg, recording the
        /// new value before the await.
        /// </summary>
        private async Task MeldeMasseAsync(TelemetrieStand stand)
        {
            var offen = _laufend;
            if (offen is null)
            {
                return;
            }
            if (stand.FrachtKg <= _gemeldeteMasse + 1f)
            {
                return;
            }
            _gemeldeteMasse = stand.FrachtKg;
            await _buch.MasseAsync(offen.Id, stand.FrachtKg);
        }

        /// <summary>
        /// Does nothing after a detected delivery, without a job, or when already paused. The timer
        /// is started on the first missing frame and kept, so with a 15 s grace period the pause is
        /// sent on the first missing frame 15 s or more after that.
        /// </summary>
        private async Task PausiereNachFristAsync()
        {
            if (_lieferungGemerkt)
            {
                return;
            }
            var offen = _laufend;
            if (offen is null || _pausiert)
            {
                return;
            }
            _signalWegSeit ??= DateTime.UtcNow;
            if (DateTime.UtcNow - _signalWegSeit.Value < Gnadenfrist)
            {
                return;
            }
            await _buch.PauseAsync(offen.Id, true);
            _pausiert = true;
            _spur.Merke($"PAUSE id={offen.Id}");
            MeldeEreignis("Pause nach Frist", "Telemetrie weg, Auftrag pausiert", "Pause");
            Pausiert?.Invoke();
        }

        /// <summary>
        /// Stored job values are preferred, and the frame fills in any that are empty or zero.
        /// </summary>
        private Ablieferungsvorschau Vorschau(TelemetrieStand stand)
        {
            var offen = _laufend;
            return new Ablieferungsvorschau(
                offen is not null && offen.Fracht.Length > 0 ? offen.Fracht : Frachtname(stand),
                _vonStadt.Length > 0 ? _vonStadt : stand.VonStadt,
                _nachStadt.Length > 0 ? _nachStadt : stand.NachStadt,
                _frachtKg > 0f ? _frachtKg : stand.FrachtKg,
                _frachtSchaden,
                _anhaengerSchaden);
        }

        private async Task BeendeAsync(TelemetrieStand stand, Ablieferbestaetigung? bestaetigung)
        {
            var offen = _laufend;
            if (offen is null)
            {
                return;
            }
            if (stand.Abgeliefert)
            {
                _frachtSchadenStand = Math.Max(_frachtSchadenStand, Prozent(stand.FrachtSchadenGeliefert));
                _autopark |= stand.AutoPark;
                _autoload |= stand.AutoLoad;
            }
            // Driven distance is the odometer difference, but never less than the planned
            // distance. From 1000 km to 1180 km with 200 km planned, 200 is reported.
            var gefahren = Math.Max(0f, _letzterTacho - _startTacho);
            if (offen.GeplantKm > 0f)
            {
                gefahren = Math.Max(gefahren, offen.GeplantKm);
            }
            var ende = new Auftragsende(
                Math.Max(_erloes, Math.Max(0m, (decimal)stand.Erloes)),
                gefahren,
                _getankt,
                _tankstopps,
                _frachtSchaden,
                _anhaengerSchaden,
                _hoechsttempo,
                _marke.Length > 0 ? _marke : stand.LkwMarke,
                _name.Length > 0 ? _name : stand.LkwName,
                _vonStadt.Length > 0 ? _vonStadt : stand.VonStadt,
                _nachStadt.Length > 0 ? _nachStadt : stand.NachStadt,
                _vonFirma.Length > 0 ? _vonFirma : stand.VonFirma,
                _nachFirma.Length > 0 ? _nachFirma : stand.NachFirma,
                _frachtKg > 0f ? _frachtKg : stand.FrachtKg)
            {
                VerschleissMotor = _lkwMotor,
                VerschleissFahrgestell = _lkwFahrgestell,
                VerschleissReifen = _lkwReifen,
                VerschleissGetriebe = _lkwGetriebe,
                VerschleissKabine = _lkwKabine,
                AnhaengerFahrgestell = _anhaengerFahrgestell,
                AnhaengerAufbau = _anhaengerAufbau,
                AnhaengerReifen = _anhaengerReifen,
                GemesseneSpritkosten = _spritmesser?.FuerDieMeldung,
                Autopark = _autopark,
                Autoload = _autoload,
                StilFahrSekunden = (int)Math.Round(_fahrstil.FahrSekunden),
                StilZuSchnellSekunden = (int)Math.Round(_fahrstil.ZuSchnellSekunden),
                StilVollbremsungen = _fahrstil.Vollbremsungen,
                StilLiter = (float)Math.Round(_fahrstil.Liter, 1),
                BotLaengsteRuheSek = _bot.LaengsteRuheSek,
                BotTaktwert = _bot.Taktwert,
                BotTempomatProzent = _bot.TempomatProzent,
                BotAusgenommen = _bot.Ausgenommen,
                StreckeUnauffaellig = _streckeUnauffaellig,
                Fahrgaeste = _busfahrt ? _fahrgaeste : null,
                Zufriedenheit = _busfahrt ? stand.BusZufriedenheit : null,
                VerspaetungMinuten = _busfahrt ? _busstrecken.Sum(strecke => strecke.VerspaetungMinuten) : null,
                VonStadtKennung = Kennungsfeld(_vonStadt.Length > 0 ? _vonStadtKennung : stand.VonStadtKennung),
                NachStadtKennung = Kennungsfeld(_nachStadt.Length > 0 ? _nachStadtKennung : stand.NachStadtKennung),
            };
            Auftragsergebnis? ergebnis;
            try
            {
                ergebnis = await _buch.BeendeAsync(offen.Id, ende);
            }
            catch
            {
                _fruehestensNachfassen = DateTime.UtcNow + Nachfrist;
                throw;
            }
            // A null book result still ends the job locally and fires Abgeliefert with a null
            // result.
            Ablieferergebnis? abgeliefert = ergebnis is null
                ? null
                : new Ablieferergebnis(
                    offen.Id,
                    offen.Fracht,
                    offen.VonStadt,
                    offen.NachStadt,
                    ergebnis.Erloes,
                    ergebnis.FrachtSchadenProzent,
                    ergebnis.AnhaengerSchadenProzent,
                    ergebnis.TempoVerletzt,
                    ergebnis.ZielVerfehlt,
                    ergebnis.IstKuehlfracht);
            // After a delivery, no new start happens until a frame without a game job clears
            // _wartetAufFreigabe.
            Vergiss();
            _wartetAufFreigabe = true;
            _spur.Merke($"ABGELIEFERT id={offen.Id}");
            Abgeliefert?.Invoke(abgeliefert, bestaetigung);
        }

        /// <summary>
        /// Same retry pattern as BeendeAsync: on failure nothing is cleared and
        /// _fruehestensNachfassen is pushed back by Nachfrist.
        /// </summary>
        private async Task BrichAbAsync()
        {
            var offen = _laufend;
            if (offen is null)
            {
                return;
            }
            try
            {
                await _buch.BrichAbAsync(offen.Id);
            }
            catch
            {
                _fruehestensNachfassen = DateTime.UtcNow + Nachfrist;
                throw;
            }
            Vergiss();
            _spur.Merke($"ABGEBROCHEN id={offen.Id}");
            Abgebrochen?.Invoke();
        }

        /// <summary>
        /// Clears every per-job field and the helper counters. It leaves the blocked-job key, the
        /// reported lock and hindrance, the start lockout, the back-entry, the post-delivery wait
        /// and the last frame as they are.
        /// </summary>
        private void Vergiss()
        {
            _spritmesser?.Neu();
            _laufend = null;
            _pausiert = false;
            _handPause = false;
            _signalWegSeit = null;
            _annahmeGemerkt = false;
            _anhaengerBeiAnnahme = false;
            _startKennung = "";
            _passtNichtBilder = 0;
            _ankoppelbilder = 0;
            _wartetAufBestaetigung = false;
            _bereitStand = null;
            _bestaetigt = false;
            _wartetAufAblieferbestaetigung = false;
            _ablieferStand = null;
            _bestaetigtAusliefern = false;
            _ablieferbestaetigung = null;
            _abbruchScharf = false;
            _vorherAbgebrochen = false;
            _abbruchJetzt = false;
            _abbruchGemeldet = false;
            _kleinsteRestMeter = float.MaxValue;
            _frachtWarGeladen = false;
            _anhaengerWarDran = false;
            _lieferungScharf = false;
            _lieferungGemerkt = false;
            _ohneAnhaengerBilder = 0;
            _ohneFrachtBilder = 0;
            _fruehestensNachfassen = DateTime.MinValue;
            _startTacho = 0f;
            _letzterTacho = 0f;
            _streckeUnauffaellig = true;
            _tankVorher = 0f;
            _getankt = 0f;
            _tankstopps = 0;
            _hoechsttempo = 0;
            _vonStadt = "";
            _nachStadt = "";
            _vonStadtKennung = "";
            _nachStadtKennung = "";
            _vonFirma = "";
            _nachFirma = "";
            _marke = "";
            _name = "";
            _frachtKg = 0f;
            _gemeldeteMasse = 0f;
            _erloes = 0m;
            _busstrecken = [];
            _fahrgaeste = 0;
            _frachtSchadenStand = 0f;
            _gemeldeterSchaden = 0f;
            _autopark = false;
            _autoload = false;
            _fahrstil.Vergiss();
            _bot.Vergiss();
            _anhaengerZaehler.Vergiss();
            _lkwMotor = null;
            _lkwFahrgestell = null;
            _lkwReifen = null;
            _lkwGetriebe = null;
            _lkwKabine = null;
            _anhaengerFahrgestell = null;
            _anhaengerAufbau = null;
            _anhaengerReifen = null;
        }

        private static bool StehtStill(TelemetrieStand stand) =>
            Math.Abs(stand.Tempo) < StillstandKmh;

        /// <summary>
        /// The post-delivery wait ends with the first frame that shows no game job.
        /// </summary>
        private void PruefeFreigabe(TelemetrieStand stand)
        {
            if (_wartetAufFreigabe && !stand.IstSpielauftrag)
            {
                _wartetAufFreigabe = false;
            }
        }

        /// <summary>
        /// Own trailers and bus lines count as coupled at once. Otherwise a trailer must be
        /// attached for BilderBisAnkoppeln consecutive frames, and any frame without one starts the
        /// count over.
        /// </summary>
        private bool Angekoppelt(TelemetrieStand stand)
        {
            if (_anhaengerBeiAnnahme || stand.Buslinie)
            {
                _ankoppelbilder = 0;
                return true;
            }
            if (!stand.AnhaengerDran)
            {
                _ankoppelbilder = 0;
                return false;
            }
            return ++_ankoppelbilder >= BilderBisAnkoppeln;
        }

        /// <summary>
        /// Without a game job and with nothing registered, acceptance, own-trailer flag and
        /// back-entry are forgotten. A game job is judged once, as own trailer only if one is
        /// attached and the job market is neither of the two listed values.
        /// </summary>
        private void MerkeAnnahme(TelemetrieStand stand)
        {
            if (!stand.IstSpielauftrag)
            {
                if (_laufend is null)
                {
                    _annahmeGemerkt = false;
                    _anhaengerBeiAnnahme = false;
                    VergissNachtrag();
                }
                return;
            }
            if (_annahmeGemerkt)
            {
                return;
            }
            _annahmeGemerkt = true;
            _anhaengerBeiAnnahme = stand.AnhaengerDran && !MitFirmenauflieger(stand);
        }

        private static bool MitFirmenauflieger(TelemetrieStand stand) =>
            stand.Auftragsmarkt is "freight_market" or "quick_job";

        /// <summary>
        /// Near means a measured smallest remainder above 0 and at most LieferNaeheMeter.
        /// </summary>
        private bool ZielNah => _kleinsteRestMeter > 0f && _kleinsteRestMeter <= LieferNaeheMeter;

        private bool OhneRoute => _kleinsteRestMeter == float.MaxValue;

        /// <summary>
        /// Missing-frame counts and the smallest remainder are updated even without a registered
        /// job. Delivery is detected only for a registered job, once, and only after detection was
        /// armed by a frame without the delivered flag.
        /// </summary>
        private void AktualisiereLiefersignale(TelemetrieStand stand)
        {
            if (stand.AnhaengerDran)
            {
                _anhaengerWarDran = true;
                _ohneAnhaengerBilder = 0;
            }
            else if (_anhaengerWarDran)
            {
                _ohneAnhaengerBilder++;
            }
            if (stand.FrachtLiegtAuf)
            {
                _frachtWarGeladen = true;
                _ohneFrachtBilder = 0;
            }
            else if (_frachtWarGeladen)
            {
                _ohneFrachtBilder++;
            }
            MissReststrecke(stand);
            if (_laufend is null || _lieferungGemerkt)
            {
                return;
            }
            if (!_lieferungScharf)
            {
                if (!stand.Abgeliefert)
                {
                    _lieferungScharf = true;
                }
                return;
            }
            if (stand.Abgeliefert)
            {
                _lieferungGemerkt = true;
                return;
            }
            // Near the destination without a game job counts as delivered. Far from it, delivery
            // is assumed only without any route reading, with no abort, cargo once loaded, and
            // trailer or cargo gone for BilderBisAbgekoppelt frames.
            var frachtWeg = _frachtWarGeladen && _ohneFrachtBilder >= BilderBisAbgekoppelt;
            var anhaengerWeg = _anhaengerWarDran && _ohneAnhaengerBilder >= BilderBisAbgekoppelt;
            if (ZielNah && !stand.IstSpielauftrag)
            {
                _lieferungGemerkt = true;
                return;
            }
            if (!ZielNah)
            {
                if (OhneRoute && !stand.IstSpielauftrag && !stand.Abgebrochen && !_abbruchGemeldet &&
                    _frachtWarGeladen && (anhaengerWeg || frachtWeg))
                {
                    _lieferungGemerkt = true;
                    _spur.Merke("ABLIEFERUNG OHNE ROUTE ANGENOMMEN");
                }
                return;
            }
            // Near the destination with the player's own trailer: either the cargo is gone while
            // the trailer stays attached, or the loaded trailer is gone.
            if (_anhaengerBeiAnnahme)
            {
                if (stand.AnhaengerDran && frachtWeg)
                {
                    _lieferungGemerkt = true;
                    return;
                }
                if (anhaengerWeg && _frachtWarGeladen)
                {
                    _lieferungGemerkt = true;
                }
                return;
            }
            // Near the destination with a company trailer: the loaded trailer must be gone, and
            // the cargo too unless the game job has already ended.
            if (anhaengerWeg && _frachtWarGeladen)
            {
                if (frachtWeg || !stand.IstSpielauftrag)
                {
                    _lieferungGemerkt = true;
                }
            }
        }

        /// <summary>
        /// Readings are taken only with a trailer attached and a positive remainder. Once a reading
        /// exists, only smaller ones replace it.
        /// </summary>
        private void MissReststrecke(TelemetrieStand stand)
        {
            if (!stand.AnhaengerDran)
            {
                return;
            }
            var restMeter = stand.RestKm * LieferNaeheMeter;
            if (restMeter <= 0f)
            {
                return;
            }
            if (_kleinsteRestMeter < float.MaxValue)
            {
                _kleinsteRestMeter = Math.Min(_kleinsteRestMeter, restMeter);
                return;
            }
            // The first reading must be above MessungAbMeter, unless the plan itself is that
            // short. With 50 km planned, a first 800 m reading is ignored, while with 1.5 km
            // planned it is taken.
            if (restMeter > MessungAbMeter || stand.GeplantKm * LieferNaeheMeter <= MessungAbMeter)
            {
                _kleinsteRestMeter = restMeter;
            }
        }
    }
}
