using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Telemetrie
{
    /// <summary>
    /// Was vom Fahrer gerade bekannt ist. Alle Werte sind best-effort.
    /// Fehlende Werte bleiben 0 bzw. ein leerer Text, die Darstellung muss damit umgehen.
    /// </summary>
    public sealed record FahrerStand(
        int UserId,
        string Name,
        string AvatarUrl,
        TelemetrieZustand Zustand,
        string Spiel = null,
        int Tempo = 0)
    {
        /// <summary>Der eigene Eintrag im Fahrerverzeichnis.</summary>
        public bool IchSelbst { get; init; }

        /// <summary>Kürzel der Firma, etwa "KBT". Leer bei Privatfahrern.</summary>
        public string Kuerzel { get; init; } = "";

        /// <summary>Partner-Firma.</summary>
        public bool IstPartner { get; init; }

        /// <summary>Fahrer des Betakanals.</summary>
        public bool IstBetaTester { get; init; }

        /// <summary>Firmen-ID, wenn der Fahrer für eine Firma fährt. 0 bei Privatfahrern.</summary>
        public int FirmaId { get; init; }

        /// <summary>Geschmückter Firmenname.</summary>
        public Schmuck Schmuck { get; init; } = Schmuck.Keiner;

        /// <summary>Logo der Firma. Leer bedeutet: das Kürzel zeichnen.</summary>
        public string LogoUrl { get; init; } = "";

        /// <summary>Firma wirbt: ein Logo zählt als Werbefläche.</summary>
        public bool Werbung { get; init; }

        /// <summary>
        /// Fahrer war zuvor aktiv und ist jetzt schlafend aus dem Verzeichnis übernommen: Server oder
        /// Spielserver gerade nicht erreichbar.
        /// </summary>
        public bool Zuletzt { get; init; }

        /// <summary>Ein Kürzel ist vorhanden.</summary>
        public bool ZeigeKuerzel => Kuerzel.Length > 0;

        /// <summary>Namenszeile wie gemeldet: mit Kürzel davor, sonst nur der Name.</summary>
        public string Namenszeile => Kuerzel.Length > 0 ? "[" + Kuerzel + "] " + Name : Name;

        // ---- Auftrag, Spiel, Ort, Fortschritt: alles optional, nur was bekannt ist. ----

        /// <summary>Transportierte Ware, etwa "tires". Leer, wenn gerade nichts geladen ist.</summary>
        public string Fracht { get; init; } = "";

        /// <summary>Ladungsgewicht in Tonnen, 0 wenn unbekannt.</summary>
        public float FrachtTonnen { get; init; }

        /// <summary>Einordnung des Gewichts, etwa "M".</summary>
        public string FrachtKategorie { get; init; } = "";

        /// <summary>Gewicht mit Einordnung, etwa "18,0 t · M". Bequemer für die Textvorlagen.</summary>
        public string FrachtGewichtText =>
            FrachtTonnen > 0
                ? FrachtKategorie.Length > 0
                    ? Anzeigetext.Text("{0:N1} t · {1}", FrachtTonnen, FrachtKategorie)
                    : Anzeigetext.Text("{0:N1} t", FrachtTonnen)
                : "";

        /// <summary>Die Auftrags-ID des Fahrers, 0 ohne Auftrag.</summary>
        public int AuftragId { get; init; }

        /// <summary>Auftrags-ID zeigen, sobald eine da ist.</summary>
        public bool ZeigeAuftragId => AuftragId > 0;

        /// <summary>Die Auftrags-ID als Anzeige, etwa "Auftrag #123456".</summary>
        public string AuftragText => Anzeigetext.Text("Auftrag #{0}", AuftragId);

        /// <summary>Busauftrag: Linie statt Start-/Zielort, Fahrgäste.</summary>
        public bool Bus { get; init; }

        /// <summary>Das Fahrzeug ist ein Bus.</summary>
        public bool Busfahrzeug { get; init; }

        /// <summary>Nächste Haltestelle auf der Route, leer wenn unbekannt.</summary>
        public string NaechsterHalt { get; init; } = "";

        /// <summary>Mitfahrer im Bus, 0 ohne Bus.</summary>
        public int Fahrgaeste { get; init; }

        /// <summary>Minuten unpünktlich am letzten Halt.</summary>
        public int Verspaetung { get; init; }

        /// <summary>Linie als Text, etwa "Hamburg → Bremen". Leer ohne Bus.</summary>
        public string Linientext =>
            Bus ? Stadtanzeige.Name(VonStadt) + " → " + Stadtanzeige.Name(NachStadt) : "";

        /// <summary>Ladungszeilen Fracht und Schäden nur zeigen, solange ein Transportauftrag läuft.</summary>
        public bool ZeigeLadung => HatAuftrag && !Bus;

        /// <summary>Der Halt als Text, leer ohne Bus oder ohne Route.</summary>
        public string Halttext =>
            Bus && NaechsterHalt.Length > 0 ? Anzeigetext.Text("Nächster Halt: {0}", NaechsterHalt) : "";

        /// <summary>Die Mitfahrer als Text im Fahrgast-Sinn, leer ohne Bus.</summary>
        public string Fahrgasttext =>
            Bus
                ? Fahrgaeste == 1
                    ? Anzeigetext.Text("1 Fahrgast an Bord")
                    : Anzeigetext.Text("{0} Fahrgäste an Bord", Fahrgaeste)
                : "";

        /// <summary>Die Verspätung am letzten Halt als Text, leer ohne Bus.</summary>
        public string Verspaetungstext =>
            Bus ? (Verspaetung > 0 ? Anzeigetext.Text("{0} Min. Verspätung am letzten Halt", Verspaetung) : Anzeigetext.Text("Pünktlich")) : "";

        /// <summary>Start als Stadt-ID aus dem Spiel, etwa "hamburg". Leer wenn unbekannt.</summary>
        public string VonStadt { get; init; } = "";

        /// <summary>Ziel als Stadt-ID, etwa "frankfurt_main". Leer wenn unbekannt.</summary>
        public string NachStadt { get; init; } = "";

        /// <summary>Firma am Start, sonst leer.</summary>
        public string VonFirma { get; init; } = "";

        /// <summary>Firma am Ziel; siehe auch <see cref="VonFirma"/>.</summary>
        public string NachFirma { get; init; } = "";

        /// <summary>Geplante Routenkm. 0 wenn noch gar nichts geplant ist.</summary>
        public float GeplantKm { get; init; }

        /// <summary>Noch zu fahren.</summary>
        public float RestKm { get; init; }

        /// <summary>0 bis 1, also 0,45 heißt 45 %.</summary>
        public float Fortschritt { get; init; }

        /// <summary>Tankanteil 0 bis 1.</summary>
        public float TankAnteil { get; init; }

        // ---- Zustände: Anteile 0 bis 1, der Anzeigetext entsteht erst in den Messwerten. ----

        /// <summary>LKW-Verschleiß als Anteil, also 0,25 heißt 25 %.</summary>
        public float SchadenLkw { get; init; }

        /// <summary>Anhängerverschleiß als Anteil, 0 wenn kein Anhänger da ist.</summary>
        public float SchadenAnhaenger { get; init; }

        /// <summary>Frachtschaden als Anteil, 0 wenn nichts geladen ist.</summary>
        public float SchadenFracht { get; init; }

        /// <summary>Anhängerzustand ist gemeldet: die Messwertzeile zeigt einen Fortschritt, sonst einen Strich.</summary>
        public bool AnhaengerBekannt { get; init; }

        /// <summary>Tankanteil ist gemeldet: die Messwertzeile zeigt einen Fortschritt, sonst einen Strich.</summary>
        public bool TankBekannt { get; init; } = false;

        /// <summary>Frachtschaden ist gemeldet: die Messwertzeile zeigt einen Fortschritt, sonst einen Strich.</summary>
        public bool FrachtBekannt { get; init; } = false;

        /// <summary>LKW-Zustand ist gemeldet: die Messwertzeile zeigt einen Fortschritt, sonst einen Strich.</summary>
        public bool LkwBekannt { get; init; } = false;

        /// <summary>Zugmaschine als Marke und Modell, leer bei unbekanntem Fahrzeug.</summary>
        public string Lkw { get; init; } = "";

        /// <summary>Fahrzeug im Kopf zeigen, sobald eine Zugmaschine bekannt ist.</summary>
        public bool ZeigtFahrzeug => Lkw.Length > 0;

        /// <summary>Kennzeichen der Zugmaschine, leer wenn keines gemeldet ist.</summary>
        public string Kennzeichen { get; init; } = "";

        /// <summary>Ein Kennzeichen ist gemeldet.</summary>
        public bool HatKennzeichen => Kennzeichen.Length > 0;

        /// <summary>Position in Spielkoordinaten (Metern). Null, wenn noch nichts gemeldet ist.</summary>
        public double? WeltX { get; init; }

        /// <summary>Z-Koordinate der Position. Null, wenn noch nichts gemeldet ist.</summary>
        public double? WeltZ { get; init; }

        /// <summary>Eine Position ist gemeldet.</summary>
        public bool HatOrt => WeltX is not null && WeltZ is not null;

        /// <summary>Fahrtrichtung in Grad.</summary>
        public float Richtung { get; init; }

        /// <summary>Zugmaschine plus Auflieger als Text, etwa "4·0·3".</summary>
        public string Kette { get; init; } = "";

        /// <summary>
        /// Defaults to an empty array and never to null, so readers can go through it without a
        /// null check.
        /// </summary>
        public double[] Anhaengerteile { get; init; } = Array.Empty<double>();

        /// <summary>Im Spiel mit Fracht und bekanntem Start oder Ziel.</summary>
        public bool HatAuftrag => ImSpiel && Fracht.Length > 0 && (VonStadt.Length > 0 || NachStadt.Length > 0);

        /// <summary>Fracht und Verschleiß zeigen, sobald der Fahrer im Spiel ist.</summary>
        public bool ZeigeMesswerte => ImSpiel;

        /// <summary>
        /// Only the state Verbunden counts as driving; Pause and every other state do not.
        /// ZustandText shows the speed in km/h for this same single state.
        /// </summary>
        public bool Faehrt => Zustand == TelemetrieZustand.Verbunden;
        /// <summary>Der Telemetriezustand als Name.</summary>
        public string Zustandsname => Zustand.ToString();
        /// <summary>
        /// Every state except NichtInstalliert counts as in the game. That includes Pause, so
        /// HatAuftrag, the gauges, the game abbreviation and the mode still show while paused.
        /// </summary>
        public bool ImSpiel => Zustand != TelemetrieZustand.NichtInstalliert;
        /// <summary>
        /// The exact opposite of ImSpiel: only the state NichtInstalliert counts as app only.
        /// </summary>
        public bool NurApp => !ImSpiel;

        /// <summary>
        /// "87 km/h", "Pause" oder "In der App", oder "Zuletzt hier gesehen",
        /// wenn der Eintrag schlafend aus dem Verzeichnis kommt.
        /// </summary>
        public string ZustandText =>
            Zuletzt ? Anzeigetext.Text("Zuletzt hier gesehen") :
            Zustand switch
            {
                TelemetrieZustand.Pause => Anzeigetext.Text("Pause"),
                TelemetrieZustand.Verbunden => Anzeigetext.Text("{0} km/h", Tempo),
                _ => Anzeigetext.Text("In der App")
            };

        /// <summary>ETS2 oder ATS im Spiel, sonst leer.</summary>
        public string SpielKurz => !ImSpiel ? "" : Spiel switch
        {
            "Euro Truck Simulator 2" => "ETS2",
            "American Truck Simulator" => "ATS",
            _ => ""
        };

        /// <summary>
        /// Der Modus als Text für den Eintrag, etwa die Spielvariante. Leer heißt: keine Modusanzeige.
        /// </summary>
        public string Modus { get; init; } = "";

        /// <summary>Modus im Status zeigen: nur im Spiel, und nur wenn es einen Modus gibt.</summary>
        public bool ZeigeModus => ImSpiel && Modus.Length > 0;

        /// <summary>
        /// Der Farbton der Rolle als Textschlüssel, nicht als Palettenname. Leer heißt: keine Rollenfarbe.
        /// </summary>
        public string Rollenfarbe { get; init; } = "";

        /// <summary>Rollenfarbe vorhanden.</summary>
        public bool HatRollenfarbe => Rollenfarbe.Length > 0;

        /// <summary>Strecke als stehende Zeile, erst mit bekanntem Start und bekanntem Ziel.</summary>
        public string Strecke =>
            VonStadt.Length > 0 && NachStadt.Length > 0
                ? Stadtanzeige.Name(VonStadt) + " → " + Stadtanzeige.Name(NachStadt)
                : "";

        /// <summary>Startzeile mit Firma dahinter.</summary>
        public string VonZeile =>
            VonFirma.Length > 0 ? Stadtanzeige.Name(VonStadt) + " · " + VonFirma : Stadtanzeige.Name(VonStadt);

        /// <summary>Zielzeile mit Firma, siehe <see cref="VonZeile"/>.</summary>
        public string NachZeile =>
            NachFirma.Length > 0 ? Stadtanzeige.Name(NachStadt) + " · " + NachFirma : Stadtanzeige.Name(NachStadt);

        /// <summary>Routenlänge: das Größere aus geplanter und restlicher Strecke.</summary>
        public float GesamtKm => Math.Max(GeplantKm, RestKm);

        /// <summary>Was noch offen ist, von der Reststrecke abgeleitet, nie negativ.</summary>
        public float OffenKm => Math.Max(0f, RestKm);

        /// <summary>"340 / 1100 km", erst mit bekannter Routenlänge.</summary>
        public string Reststrecke => GesamtKm > 0 ? $"{OffenKm:N0} / {GesamtKm:N0} km" : "";

        /// <summary>"61 % · noch 430 km".</summary>
        public string Fortschrittstext =>
            GesamtKm > 0 ? Anzeigetext.Text("{0:N0} % · noch {1:N0} km", Fortschritt * 100f, OffenKm) : "";

        /// <summary>Ankunft in Zeit, nur mit Tempo und offener Strecke, sonst leer.</summary>
        public string EtaText
        {
            // The text is worked out anew on every read from Tempo and RestKm, so it always
            // matches the current record and is never stored.
            get
            {
                // Without speed or without open distance there is no estimate. The check on Tempo
                // also keeps the division below from dividing by zero or by a negative speed, and
                // OffenKm is never below 0, so only an exact 0 ends up here.
                if (Tempo <= 0 || OffenKm <= 0)
                    return "";
                // Minutes from distance and speed, rounded to the nearest whole minute: 340 km at
                // 80 km/h gives 340 / 80 * 60 = 255 minutes. Tempo is an int and OffenKm a float,
                // so the division runs in float and is not cut off as integer division would be.
                var minuten = (int)Math.Round(OffenKm / Tempo * 60f);
                // Whole hours of the rounded total; the 255 minutes from above become 4 h.
                var h = minuten / 60;
                // The minutes left over after the whole hours; 255 minutes leave 15, so the text
                // reads "Ankunft in 4 h 15 min".
                var m = minuten % 60;
                // Below one hour only the minutes are shown, so 45 minutes read "Ankunft in 45
                // min" and not "0 h 45 min". A rounded total of 0 minutes still gives "Ankunft in
                // 0 min".
                return h > 0 ? Anzeigetext.Text("Ankunft in {0} h {1} min", h, m) : Anzeigetext.Text("Ankunft in {0} min", m);
            }
        }

        /// <summary>Strecke oder Reststrecke zeigen, solange ein Auftrag läuft.</summary>
        public bool ZeigeStrecke => HatAuftrag && (Strecke.Length > 0 || Reststrecke.Length > 0);

        /// <summary>Avatarplatzhalter, wenn kein Bild da ist: erster Buchstabe des Namens, sonst "?".</summary>
        public string Initiale => Name.Length > 0 ? Name.Substring(0, 1).ToUpperInvariant() : "?";

        // ---- Messwerte ----

        /// <summary>
        /// Die Messwerte in ihrer festen Reihenfolge Tank, LKW, Anhänger, Fracht.
        /// </summary>
        public IReadOnlyList<Messwert> Messwerte =>
        [
            Messwert(Anzeigetext.Text("Tank"), TankAnteil, TankStufe, TankBekannt),
            Messwert(Anzeigetext.Text("LKW"), SchadenLkw, Schadstufe(SchadenLkw), LkwBekannt),
            Messwert(Anzeigetext.Text("Anhänger"), SchadenAnhaenger, Schadstufe(SchadenAnhaenger), AnhaengerBekannt),
            Messwert(Anzeigetext.Text("Fracht"), SchadenFracht, Schadstufe(SchadenFracht), FrachtBekannt)
        ];

        /// <summary>
        /// Ein Messwert-Text: Prozent plus Stufe, oder ein Strich mit Stufe "Gut", wenn der Wert
        /// nicht gemeldet ist.
        /// </summary>
        static Messwert Messwert(string name, float anteil, string stufe, bool bekannt)
            => bekannt
                ? new Messwert(name, anteil.ToString("P0"), anteil, stufe)
                : new Messwert(name, "–", 0f, "Gut", true);

        /// <summary>
        /// Tank-Stufe: wenig ist schlecht, anders als beim Verschleiß. Unter 10 Prozent
        /// Schlecht, unter 25 Mittel, darüber Gut.
        /// </summary>
        string TankStufe => TankAnteil < 0.10f ? "Schlecht" : TankAnteil < 0.25f ? "Mittel" : "Gut";

        /// <summary>
        /// Schadenstufe: ab 60 Prozent Schlecht, ab 25 Mittel, darunter Gut.
        /// </summary>
        static string Schadstufe(float schaden) => schaden >= 0.60f ? "Schlecht" : schaden >= 0.25f ? "Mittel" : "Gut";

        // ---- Abbildung vom Telemetriestand ----

        /// <summary>
        /// Abbildung vom geparsten Telemetriestand auf den Fahrerstand.
        /// </summary>
        public static FahrerStand Aus(int userId, string name, string avatarUrl, TelemetrieStand stand,
            bool ichSelbst = false)
            => new FahrerStand(userId, name, avatarUrl, stand.Zustand, stand.Spiel, stand.Tempo)
            {
                IchSelbst = ichSelbst,
                Fracht = stand.Fracht,
                FrachtTonnen = stand.FrachtTonnen,
                VonStadt = stand.VonStadt,
                NachStadt = stand.NachStadt,
                VonFirma = stand.VonFirma,
                NachFirma = stand.NachFirma,
                GeplantKm = stand.GeplantKm,
                RestKm = stand.RestKm,
                Fortschritt = stand.Fortschritt,
                TankAnteil = stand.TankAnteil,
                SchadenLkw = stand.VerschleissAerger,
                SchadenFracht = stand.FrachtSchaden,
                SchadenAnhaenger = stand.VerschleissAnhaenger,
                // Anhängerzustand nur, wenn der Anhänger dran ist und sein Verschleiß gemeldet wird.
                AnhaengerBekannt = stand.HatFahrzeug && stand.AnhaengerDran && stand.AnhaengerVerschleissBekannt,
                // Tank und LKW gelten als gemeldet, sobald ein Fahrzeug da ist;
                // Frachtschaden nur mit laufendem Auftrag.
                TankBekannt = stand.HatFahrzeug,
                FrachtBekannt = stand.HatFahrzeug && stand.AuftragLaeuft,
                LkwBekannt = stand.HatFahrzeug,
                Lkw = string.Join(" ", new[] { stand.LkwMarke, stand.LkwName }.Where(t => t.Length > 0)),
                Kennzeichen = stand.Kennzeichen
            };
    }
}
