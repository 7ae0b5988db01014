namespace MibeNix.Contracts.Telemetrie;

public static class Eingriffsregeln
{
    /// <summary>Die Motorlast, ab der der Start hakeln kann.</summary>
    public const float StartfehlerAb = 5f;
    /// <summary>Die Motorlast, ab der der Motor im Notbetrieb läuft.</summary>
    public const float NotlaufAb = 40f;
    /// <summary>Die Getriebelast, ab der er im ersten Gang hängen bleibt.</summary>
    public const float GangAb = 60f;
    /// <summary>Die Fahrgestell-Schwelle für die schwergängige Lenkung.</summary>
    public const float LenkungAb = 60f;
    /// <summary>Die gemeinsame Schwelle, ab der nichts mehr geht.</summary>
    public const float LiegenAb = 90f;

    /// <summary>Der größte Anteil der Drehmomentkraft, den die wegrutschende Kupplung verliert.</summary>
    public const float HoechsteKupplung = 0.6f;
    /// <summary>Die Tempogrenze im Notbetrieb, in km/h.</summary>
    public const float NotlaufTempo = 50f;
    /// <summary>Die Spanne über der Tempogrenze, ab der die Bremse zu ziehen beginnt.</summary>
    public const float NotlaufSpanne = 5f;
    /// <summary>Der stärkste Anteil der Bremskraft, der im Notbetrieb noch zieht.</summary>
    public const float HoechsteNotlaufbremse = 0.5f;
    /// <summary>Der stärkste Lenkeinschlag, den das schwere Lenkgestänge zulässt.</summary>
    public const float HoechsterLenkzug = 0.08f;
    /// <summary>Die Sicherheitsbremse, solange das Gestänge klemmt.</summary>
    public const float Bremszug = 0.15f;
    /// <summary>Der Tankstand, ab dem die Pumpe genügend Kraftstoff hat.</summary>
    public const float LeererTank = 0.5f;

    /// <summary>Wieviel Meter des Laufbalkens ein Sprung ist, hinter dem ein LKW abgeschleppt wurde.</summary>
    public const double Abschleppsprung = 2000;
    /// <summary>Wie schnell der Tacho noch sein darf, damit er als abgeschleppt gilt.</summary>
    public const float AbschleppTachoKm = 1;

    /// <summary>Die Schonfrist, bis der Öldruck ausfällt. Länger als jedes Ruckeln, kürzer als eine Fahrt.</summary>
    public static readonly TimeSpan OelSchonfrist = TimeSpan.FromSeconds(30);
    /// <summary>Die Schonfrist bei niedriger Batteriespannung.</summary>
    public static readonly TimeSpan BatterieSchonfrist = TimeSpan.FromMinutes(2);
    /// <summary>Wie lange der Pannendienst braucht.</summary>
    public static readonly TimeSpan Pannendienstdauer = TimeSpan.FromMinutes(15);

    /// <summary>Das Pannendienst-Entgelt im Euro-Tarif.</summary>
    public static readonly decimal PannendienstEuro = 12000m;
    /// <summary>
    /// In the ATS tariff this becomes 40000 × 1.08 = 43200, rounded to whole units.
    /// </summary>
    public static readonly decimal AbschleppenEuro = 40000m;
    /// <summary>Der einheitliche Geld-Umrechnungsfaktor Euro zu Dollar in ATS.</summary>
    public static readonly decimal Dollarfaktor = 1.08m;

    /// <summary>Der Betrag des Pannendienstes, gerundet im Spielgeld.</summary>
    public static decimal Pannendienst(bool ats) => ats ? decimal.Round(PannendienstEuro * Dollarfaktor, 0) : PannendienstEuro;

    /// <summary>Der Betrag des Abschleppens, im ATS-Tarif umgerechnet.</summary>
    public static decimal Abschleppen(bool ats) => ats ? decimal.Round(AbschleppenEuro * Dollarfaktor, 0) : AbschleppenEuro;

    /// <summary>Ob ein Sprung im Laufbalken wahrscheinlich ein Abschleppen war.</summary>
    public static bool Abgeschleppt(double sprungMeter, float tachoKm) {
        // The jump must be strictly over 2000 m while the speedometer shows under 1 km/h. Math.Abs
        // lets a slow reverse count as standing still.
        return sprungMeter > Abschleppsprung && Math.Abs(tachoKm) < AbschleppTachoKm;
    }

    /// <summary>Ob der LKW abgeschleppt werden kann: nur, wenn er liegen geblieben ist.</summary>
    public static bool KannAbgeschlepptWerden(Pannenstand panne) => panne == Pannenstand.Liegt;

    /// <summary>Wie groß die Chance ist, daß der Motor stummbleibt.</summary>
    public static double Startfehlerchance(float motor) => motor < StartfehlerAb ? 0 : Math.Min(0.85, motor / 100.0 * 1.5);

    /// <summary>Welchen Anteil der Drehmomentkraft die Kupplung verliert.</summary>
    public static float Kupplung(float motor, float getriebe) {
        // The heavier of engine and gearbox damage decides, so either one alone can make the
        // clutch slip.
        var schwerste = Math.Max(motor, getriebe);
        // Slip rises linearly from NotlaufAb. For example, 70 gives (70 − 40) / 60 × 0.6 = 0.3,
        // and 100 reaches the cap of 0.6.
        return schwerste < NotlaufAb ? 0f : Math.Min(HoechsteKupplung, (schwerste - NotlaufAb) / 60f * HoechsteKupplung);
    }

    /// <summary>Ob das Tempo begrenzt gehört, mit dem Kriechstreifen über der Schwelle.</summary>
    public static bool Begrenzt(float tempo, bool bisher) => tempo > (bisher ? 45f : NotlaufTempo);

    /// <summary>Wie die Tempobegrenzung den LKW bremst.</summary>
    public static float Notlaufbremse(float tempo) => Math.Clamp((tempo - NotlaufTempo - NotlaufSpanne) / 20f, 0f, HoechsteNotlaufbremse);

    /// <summary>Wie groß die Chance je Sekunde ist, daß das Getriebe einrastet.</summary>
    public static double GangChanceJeSekunde(float getriebe) => getriebe < GangAb ? 0 : (getriebe - GangAb) / 40.0 * 0.5 / 60.0;

    /// <summary>Wie hart das Klemmen der Lenkung ausfällt.</summary>
    public static float Lenkzug(float fahrgestell) => fahrgestell < LenkungAb ? 0f : Math.Min(HoechsterLenkzug, (fahrgestell - LenkungAb) / NotlaufAb * HoechsterLenkzug);

    /// <summary>Der nächste Wert aus dem bisherigen und dem Schadensbefehl.</summary>
    public static float Jetzt(float bisher, float basis, float spielwert) =>
        Wartung.Verschleissregeln.Fortschreiben(bisher, basis, Math.Clamp(spielwert, 0f, 100f)).Neu;

    /// <summary>Der Grund, aus dem der LKW nicht anspringt, sonst leer.</summary>
    public static string? Sperre(Fahrzeuglage lage, DateTime jetzt) {
        // An explicit lock reason always wins over the inspection check. An empty string counts as
        // no reason.
        if (lage.Sperrgrund is { Length: > 0 } sperre) return sperre;
        // A due date equal to now already counts as expired.
        if (lage.HuFaelligAm is { } hu && hu <= jetzt) return Anzeigetext.Text("Die Hauptuntersuchung ist abgelaufen. Erst nach der HU in der Werkstatt fährt der LKW wieder.");
        // Null means the truck may start.
        return null;
    }

    /// <summary>Der eine Satz, der in der Durchsage und auf der Karte steht.</summary>
    public static string Pannentext(Pannengrund grund) => grund switch {
        Pannengrund.TankLeer => Anzeigetext.Text("Der Tank ist leer."),
        Pannengrund.Oeldruck => Anzeigetext.Text("Kein Öldruck mehr, der Motor ist aus."),
        Pannengrund.Motorschaden => Anzeigetext.Text("Der Motor ist kaputt."),
        Pannengrund.Batterie => Anzeigetext.Text("Die Batterie ist leer, die Lichtmaschine lädt nicht mehr. Der Motor ist aus."),
        _ => Anzeigetext.Text("Der LKW ist liegen geblieben."),
    };

    /// <summary>Ob die Zündung vom Fahrer getrennt werden muß, damit sie wieder anspringt.</summary>
    public static bool StromAbschalten(bool zuendungGetrennt, bool stromAn, string? sperre) => zuendungGetrennt && stromAn && sperre != null;

    /// <summary>Ob die Panne nur in der Werkstatt behoben wird.</summary>
    public static bool BrauchtWerkstatt(Pannengrund grund) => grund is Pannengrund.Oeldruck or Pannengrund.Motorschaden or Pannengrund.Batterie;
}
