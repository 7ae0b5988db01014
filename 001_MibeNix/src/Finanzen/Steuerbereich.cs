/*
 * Backs the tax section of the finance view: loading the current tax status, checking and then
 * submitting the monthly declaration, running a practice declaration against the real figures,
 * paying outstanding instalments and saving the reserve percentage. ZeigeAsync sets the currency
 * (_ats) and optional company (_firma) that every request carries. When either changes, it clears
 * the shown results and then reloads. Each request copies both values before awaiting and drops
 * the answer if they changed in the meantime, so a late reply never lands in the wrong view. Laedt
 * blocks a second write action while one runs, and Uebernimm is the common path that applies a
 * returned Steuerstand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;

namespace MibeNix.Finanzen
{
    /// <summary>
    /// Der Steuerblock: Stand laden, Erklaerung pruefen und abgeben, Uebungsrechnung, offene Raten und Ruecklage.
    /// </summary>
    public sealed partial class Steuerbereich : ObservableObject
    {
        /// <summary>Ob in Dollar statt in Euro gerechnet wird; geht bei jeder Anfrage mit.</summary>
        private bool _ats;

        /// <summary>Die Firma, fuer die angefragt wird, sonst <c>null</c>.</summary>
        private Firmenart? _firma;

        /// <summary>
        /// The practice-month list is built once from the current UTC time, so it stays fixed for
        /// the life of this object. UebungOffen starts true, so the first practice result appears
        /// expanded.
        /// </summary>
        public Steuerbereich(ApiClient api)
        {
            _api = api;
            _fehler = "";
            Uebungsmonate = [.. Steuerregeln.Uebungsmonate(System.DateTime.UtcNow).Select(monat => new Monatswahl(monat, Steuerregeln.Monatsname(monat)))];
            _umsatzEingabe = "";
            _ausgabenEingabe = "";
            _uebungUmsatzEingabe = "";
            _uebungAusgabenEingabe = "";
            _uebungOffen = true;
            _vergleich = [];
        }

        private ApiClient _api;
        /// <summary>
        /// Evaluated on each access, so a company set by ZeigeAsync takes effect on the next
        /// request without rebuilding anything.
        /// </summary>
        private ApiClient Api => _firma is { } art ? _api.Fuer(art) : _api;
        public async Task ZeigeAsync(bool ats, Firmenart? firma = null)
        {
            // Only fills the practice month when none is chosen yet, picking the list entry for
            // Steuerregeln.Uebungsmonat(now). If no entry matches, it stays null and no practice
            // figures are fetched. Assigning it also starts a fetch through OnUebungsmonatChanged.
            Uebungsmonat ??= Uebungsmonate.FirstOrDefault(wahl => wahl.Monat == Steuerregeln.Uebungsmonat(System.DateTime.UtcNow));
            // A switch of currency or company invalidates everything shown, including a pending
            // check step. Vorschau is raised by hand because it reads _ats, which raises no change
            // notification of its own.
            if (_ats != ats || _firma != firma)
            {
                _ats = ats;
                _firma = firma;
                Stand = null;
                Uebung = null;
                Pruefen = false;
                OnPropertyChanged(nameof(Vorschau));
            }
            // Not awaited, so the practice figures load alongside the status; that fetch does its
            // own staleness checks.
            HoleUebungszahlenAsync();
            await LadeAsync();
        }

        public string UmsatzHinweis => Erklaerungsdaten?.UmsatzHinweis ?? "";

        public string AusgabenHinweis => Erklaerungsdaten?.AusgabenHinweis ?? "";

        public string UebungUmsatzHinweis => Uebungsdaten?.UmsatzHinweis ?? "";

        public string UebungAusgabenHinweis => Uebungsdaten?.AusgabenHinweis ?? "";

        /// <summary>
        /// Die Steuerzahlen eines Monats. <c>null</c>, wenn inzwischen umgeschaltet wurde oder die Anfrage scheitert.
        /// </summary>
        private async Task<Steuerzahlen?> ZahlenAsync(System.DateTime monat)
        {
            // Snapshot of the context at request time. If the user switches from dollar to euro
            // while the call is pending, the dollar figures are discarded as null.
            var ats = _ats;
            var firma = _firma;
            try
            {
                var zahlen = await Api.SteuerzahlenAsync(ats, monat);
                return ats != _ats || firma != _firma ? null : zahlen;
            }
            catch (System.Exception exc) when (exc is ApiException or System.Net.Http.HttpRequestException or TaskCanceledException)
            {
                return null;
            }
        }

        private async Task HoleUebungszahlenAsync()
        {
            // The chosen month is remembered so that a slow reply for an earlier choice cannot
            // overwrite the figures of a month picked later.
            var wahl = Uebungsmonat;
            if (wahl is null)
            {
                return;
            }
            Steuerzahlen? zahlen = await ZahlenAsync(wahl.Monat);
            if (Uebungsmonat == wahl)
            {
                // A null result, whether stale or failed, still clears the old figures when the
                // month is unchanged, so the hints go blank instead of showing another month's
                // data.
                Uebungsdaten = zahlen;
            }
        }

        /// <summary>
        /// Die Zahlen des offenen Monats. Liegt nichts zum Abgeben, bleibt es leer.
        /// </summary>
        private async Task HoleErklaerungszahlenAsync(Steuerstand? stand)
        {
            // Figures are only requested when the status allows submission and names an open
            // month. Otherwise Erklaerungsdaten becomes null and both hint texts fall back to an
            // empty string.
            Steuerzahlen? zahlen = stand?.KannAbgeben == true && stand.OffenerMonat is { } monat ? await ZahlenAsync(monat) : null;
            Erklaerungsdaten = zahlen;
        }

        public bool HatFehler => Fehler.Length > 0;


        /// <summary>Das Waehrungszeichen des Blocks: Dollar bei <c>ats</c>, sonst Euro.</summary>
        public string Zeichen => _ats ? "$" : "€";


        /// <summary>Kann der geoeffnete Monat jetzt weg?</summary>
        public bool KannAbgeben => (Stand?.KannAbgeben ?? false) && !Laedt;


        public string Erklaerungstext => Stand?.Erklaerungstext ?? "";


        /// <summary>Die fuer das Menue wählbaren Monate.</summary>
        public IReadOnlyList<Monatswahl> Uebungsmonate { get; }
        /// <summary>
        /// Every property here reads from Stand, so each must be re-raised when a new status
        /// arrives or is cleared.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(KannAbgeben)), NotifyPropertyChangedFor(nameof(Erklaerungstext)), NotifyPropertyChangedFor(nameof(RuecklageText)), NotifyPropertyChangedFor(nameof(HatOffeneRaten)), NotifyPropertyChangedFor(nameof(OffeneRatenText)), NotifyPropertyChangedFor(nameof(Zeichen))]
        private Steuerstand? _stand;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(UmsatzHinweis)), NotifyPropertyChangedFor(nameof(AusgabenHinweis))]
        private Steuerzahlen? _erklaerungsdaten;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(UebungUmsatzHinweis)), NotifyPropertyChangedFor(nameof(UebungAusgabenHinweis))]
        private Steuerzahlen? _uebungsdaten;
        /// <summary>
        /// Laedt feeds KannAbgeben, so the submit guard reacts as soon as a request starts or ends.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(KannAbgeben))]
        private bool _laedt;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(HatFehler))]
        private string _fehler;
        /// <summary>Der im Übungsblock gewählte Monat.</summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(Uebungstext))]
        private Monatswahl? _uebungsmonat;

        /// <summary>Der Hinweistext zum gewaehlten Uebungsmonat.</summary>
        public string Uebungstext => Steuerregeln.Uebungstext(Uebungsmonat?.Monat ?? Steuerregeln.Uebungsmonat(System.DateTime.UtcNow), System.DateTime.UtcNow);

        /// <summary>
        /// Fire-and-forget: the handler cannot await, and the stale-month check inside protects
        /// against overlapping calls.
        /// </summary>
        partial void OnUebungsmonatChanged(Monatswahl? value) => _ = HoleUebungszahlenAsync();

        /// <summary>Waehlt den Uebungsmonat von aussen, sofern er in der Liste steht.</summary>
        public void UebeMit(System.DateTime monat)
        {
            // Matches by exact DateTime equality. A month not in the list is ignored without an
            // error.
            if (Uebungsmonate.FirstOrDefault(wahl => wahl.Monat == monat) is { } wahl)
            {
                Uebungsmonat = wahl;
            }
        }

        public string RuecklageText => Stand?.RuecklageText ?? "";

        /// <summary>Ob unter den verteilten Steuerforderungen gerade etwas steht (sonst bleibt der Schalter aus).</summary>
        public bool HatOffeneRaten => Stand?.HatOffeneRaten ?? false;

        public string OffeneRatenText => Stand?.OffeneRatenText ?? "";

        /// <summary>
        /// Each keystroke re-raises Vorschau and the recognised-value text, so the preview follows
        /// the typing.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(Vorschau)), NotifyPropertyChangedFor(nameof(UmsatzErkannt))]
        private string _umsatzEingabe;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(Vorschau)), NotifyPropertyChangedFor(nameof(AusgabenErkannt))]
        private string _ausgabenEingabe;

        /// <summary>
        /// Depends on _ats as well as the input, so the same text can be shown differently per
        /// currency.
        /// </summary>
        public string UmsatzErkannt => Steuerregeln.Erkannt(UmsatzEingabe, _ats);


        public string AusgabenErkannt => Steuerregeln.Erkannt(AusgabenEingabe, _ats);


        /// <summary>Die beiden Eingabefelder als Geldbetrag, was die Lesart eben erkennt.</summary>
        private decimal? Umsatz => Steuerregeln.LiesBetrag(UmsatzEingabe);

        /// <summary>
        /// Null when the text cannot be read. Pruefe and AbgebenAsync both treat null as invalid
        /// input.
        /// </summary>
        private decimal? Ausgaben => Steuerregeln.LiesBetrag(AusgabenEingabe);


        /// <summary>Die Vorschau der Steuer zu den beiden Eingaben.</summary>
        public string Vorschau => Steuerregeln.Vorschau(Umsatz, Ausgaben, _ats);


        /// <summary>Die Meldung fuer nicht lesbare Betraege.</summary>
        private static string Eingabefehler => Uebersetzung.Text("Bitte Umsatz und Ausgaben als Zahl eintragen, zum Beispiel 1.250.000 oder 1250000,50.");


        /// <summary>
        /// Two-step flag: false shows the check button, true shows the submit button after a
        /// successful check.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigePruefknopf))]
        private bool _pruefen;

        /// <summary>Welchen Knopf der Block gerade zeigt: erst pruefen, dann abgeben.</summary>
        public bool ZeigePruefknopf => !Pruefen;


        [ObservableProperty, NotifyPropertyChangedFor(nameof(UebungUmsatzErkannt))]
        private string _uebungUmsatzEingabe;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(UebungAusgabenErkannt))]
        private string _uebungAusgabenEingabe;

        /// <summary>Was aus dem Umsatz gelesen wird, schon beim Eintippen.</summary>
        public string UebungUmsatzErkannt => Steuerregeln.Erkannt(UebungUmsatzEingabe, _ats);


        public string UebungAusgabenErkannt => Steuerregeln.Erkannt(UebungAusgabenEingabe, _ats);


        /// <summary>
        /// Holds the last practice result from the server. Collapsing only toggles UebungOffen and
        /// leaves this value in place.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(HatUebung))]
        private Steuerbescheidzeile? _uebung;

        /// <summary>Ob der letzte Lauf zu sehen ist (der Klapper-Pfeil gehoert dann dazu).</summary>
        public bool HatUebung => Uebung is not null;


        /// <summary>Schluckt den Lauf weg oder holt ihn wieder vor (die Antwort vom Server bleibt, nur die Ansicht klappt zu).</summary>
        [RelayCommand]
        private void KlappUebung() => UebungOffen = !UebungOffen;

        [ObservableProperty]
        private bool _uebungOffen;
        /// <summary>
        /// Filled from each returned status and sent back by SpeichereRuecklageAsync.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(ProzentText))]
        private int _prozent;
        [ObservableProperty]
        private IReadOnlyList<Steuervergleich> _vergleich;


        public string ProzentText => Uebersetzung.Text("{0} %", Prozent);


        /// <summary>Den Steuerstand holen.</summary>
        [RelayCommand]
        public async Task LadeAsync()
        {
            // Clears an old message before the request. LadeAsync does not set Laedt, so it can
            // run while a write action is pending.
            Fehler = "";

            try
            {
                var ats = _ats;
                var firma = _firma;
                var stand = await Api.SteuerAsync(ats);
                // The status is applied only if currency and company are the same as when the
                // request started.
                if (ats == _ats && firma == _firma)
                {
                    Uebernimm(stand);
                }
            }
            catch (ApiException fehler)
            {
                // Network failures land here too: ApiClient.Send turns them into an ApiException
                // ("offline" or "timeout").
                Fehler = Klartext(fehler);
            }
        }


        /// <summary>
        /// Prueft die Eingaben nur, nichts wird abgeschickt: stimmen sie, zeigt der Block den Abgabeknopf.
        /// </summary>
        [RelayCommand]
        private void Pruefe()
        {
            // Without an open month, or while loading, the check does nothing, so no error message
            // appears either.
            if (!KannAbgeben)
            {
                return;
            }

            // Both amounts must be readable and pass Steuerregeln.BetragTaugt. Otherwise the input
            // message is shown and the block falls back to the check button.
            if (Umsatz is { } umsatz
                && Ausgaben is { } ausgaben
                && Steuerregeln.BetragTaugt(umsatz)
                && Steuerregeln.BetragTaugt(ausgaben))
            {
                Fehler = "";
                Pruefen = true;
            }
            else
            {
                Fehler = Eingabefehler;
                Pruefen = false;
            }
        }


        [RelayCommand]
        private void Zurueck() => Pruefen = false;


        /// <summary>Gibt die gepruefte Erklaerung ab.</summary>
        [RelayCommand]
        private async Task AbgebenAsync()
        {
            if (!KannAbgeben)
            {
                return;
            }

            // The inputs are read again because they may have been edited after the check step.
            if (Umsatz is not { } umsatz || Ausgaben is not { } ausgaben)
            {
                Fehler = Eingabefehler;
                Pruefen = false;
                return;
            }

            // Setting Laedt turns KannAbgeben false, so a second click returns at the guard above
            // until this request ends.
            Laedt = true;
            Fehler = "";
            try
            {
                var ats = _ats;
                var firma = _firma;
                var stand = await Api.SteuerAbgebenAsync(new Steuerangabe(ats, umsatz, ausgaben));
                // On a context switch the answer is dropped. The finally block still clears Laedt.
                if (ats != _ats || firma != _firma) return;
                Uebernimm(stand);
                // After a successful submission the block returns to the check button.
                Pruefen = false;
            }
            catch (ApiException fehler)
            {
                Fehler = Klartext(fehler);
            }
            finally
            {
                Laedt = false;
            }
        }


        /// <summary>
        /// Rechnet eine Uebungserklaerung fuer den gewaehlten Monat durch und stellt sie den echten Zahlen gegenueber.
        /// </summary>
        [RelayCommand]
        private async Task UebeAsync()
        {
            if (Laedt)
            {
                return;
            }

            // Both practice fields must parse. The chosen month goes along, or null when none is
            // chosen.
            if (Steuerregeln.LiesBetrag(UebungUmsatzEingabe) is not { } umsatz || Steuerregeln.LiesBetrag(UebungAusgabenEingabe) is not { } ausgaben)
            {
                Fehler = Eingabefehler;
                return;
            }

            Laedt = true;
            Fehler = "";
            try
            {
                var ats = _ats;
                var firma = _firma;
                var stand = await Api.SteuerUebenAsync(new Steuerangabe(ats, umsatz, ausgaben, Uebungsmonat?.Monat));
                if (ats != _ats || firma != _firma) return;
                // Computed locally from the entered amounts in cents and divided by 100m, so the
                // comparison row shows the user's own taxable amount next to the server's.
                decimal zuVersteuern = Steuerregeln.ZuVersteuernCents(Steuerregeln.Cents(umsatz), Steuerregeln.Cents(ausgaben), true) / 100m;
                // Each row pairs the user's value with the server's value. For the tax row, the
                // left side is the server's AngegebeneSteuer, or 0 when it sends none.
                Vergleich =
                [
                    new(Uebersetzung.Text("Verdient"), Uebersetzung.Text("Alles, was reingekommen ist: Touren, verkaufte Fahrzeuge und Überweisungen an euch."), umsatz, stand.Umsatz, Zeichen),
                    new(Uebersetzung.Text("Ausgegeben"), Uebersetzung.Text("Löhne, Fahrzeuge, Werkstatt, Sprit, Maut, Strafen und Kreditzinsen. Nicht dazu: Steuerrücklage, die Steuer selbst, Kredit zurückzahlen und Überweisungen an andere."), ausgaben, stand.Ausgaben, Zeichen),
                    new(Uebersetzung.Text("Davon zählt für die Steuer"), Uebersetzung.Text("Verdient minus die Hälfte von dem, was ausgegeben wurde"), zuVersteuern, stand.ZuVersteuern, Zeichen),
                    new(Uebersetzung.Text("Steuer"), Uebersetzung.Text("Je mehr ihr verdient, desto größer der Anteil, zwischen 15 und 45 %"), stand.AngegebeneSteuer ?? 0, stand.EchteSteuer, Zeichen),
                ];
                Uebung = stand;
                // Reopens the result even if the user had collapsed an earlier run.
                UebungOffen = true;
            }
            catch (ApiException fehler)
            {
                Fehler = Klartext(fehler);
            }
            finally
            {
                Laedt = false;
            }
        }


        /// <summary>Alle verteilten Steuerraten auf einmal begleichen, sonst steht nichts und der Knopf bleibt aus.</summary>
        [RelayCommand]
        private async Task ZahleRatenAsync()
        {
            // Paying is only allowed when the current status reports open instalments.
            if (Laedt || !HatOffeneRaten)
            {
                return;
            }

            Laedt = true;
            Fehler = "";
            try
            {
                var ats = _ats;
                var firma = _firma;
                var stand = await Api.SteuerratenZahlenAsync(ats);
                if (ats == _ats && firma == _firma) Uebernimm(stand);
            }
            catch (ApiException fehler)
            {
                Fehler = Klartext(fehler);
            }
            finally
            {
                Laedt = false;
            }
        }


        /// <summary>Speichert den gewaehlten Ruecklage-Prozentsatz.</summary>
        [RelayCommand]
        private async Task SpeichereRuecklageAsync()
        {
            if (Laedt)
            {
                return;
            }

            Laedt = true;
            Fehler = "";
            try
            {
                var ats = _ats;
                var firma = _firma;
                // Sends the percentage as currently set. On success, Uebernimm replaces it with
                // the value the server returns.
                var stand = await Api.SteuerruecklageAsync(new Steuerruecklagewunsch(ats, Prozent));
                if (ats == _ats && firma == _firma) Uebernimm(stand);
            }
            catch (ApiException fehler)
            {
                Fehler = Klartext(fehler);
            }
            finally
            {
                Laedt = false;
            }
        }

        /// <summary>
        /// Central path for applying a status. It overwrites any unsaved Prozent with the server's
        /// value, then fetches the open month's figures without awaiting.
        /// </summary>
        private void Uebernimm(Steuerstand stand)
        {
            Stand = stand;
            Prozent = stand.Prozent;
            _ = HoleErklaerungszahlenAsync(stand);
        }


        /// <summary>Der Fehlercode als ein Satz; bei einer Steuererklaerung ist jeder technische Wortlaut hier verkehrt.</summary>
        private static string Klartext(ApiException fehler) => fehler.Code switch
        {
            "forbidden" => Uebersetzung.Text("Dafür fehlt dir die Berechtigung."),
            "schon_abgegeben" => Uebersetzung.Text("Für diesen Monat ist die Erklärung schon abgegeben."),
            "keine_frist" => Uebersetzung.Text("Gerade ist keine Steuererklärung fällig."),
            "zu_wenig_guthaben" => Uebersetzung.Text("Auf dem Konto ist nicht genug Geld für alle offenen Steuerraten."),
            "betrag_ungueltig" => Uebersetzung.Text("Bitte nur Beträge ab 0 eintragen."),
            _ => fehler.Message,
        };
    }
}
