using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Ziele;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>
/// Der Assistent rund um das Spedition-Ziel: für jedes Spiel läuft höchstens ein Ziel, bis es erreicht oder abgebrochen ist. Das ETS-2-Ziel und das ATS-Ziel einer Spedition laufen also unabhängig voneinander.
///
/// Der Assistent hat vier Stufen: erst das Spiel und die Art des Ziels – in Geld in der Landeswährung oder in Kilometern –, danach die Zahl, dann den Ablauf und zum Schluss Bonus und Schadensgrenze. Die Nutzerin kann in jeder Stufe zu einer anderen springen.
/// </summary>
public sealed partial class ZielViewModel : ObservableObject
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;

    public ObservableCollection<Zielkarte> Karten { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatZiel), nameof(KannAnlegen), nameof(FreieSpiele), nameof(AlleLaufenText))]
    private Zielansicht _ansicht = Zielansicht.Leer;

    [ObservableProperty]
    private bool _offen;

    [ObservableProperty]
    private bool _laedt;

    [ObservableProperty]
    private string _fehler = "";

    [ObservableProperty]
    private Zielkarte? _gewaehlteKarte;

    [ObservableProperty]
    private bool _imAssistenten;

    public ZielViewModel(ApiClient api, SessionState sitzung)
    {
        _api = api;
        _sitzung = sitzung;

        // Rights and the user can change during the session, so every property derived from them
        // is raised again here. These properties have no backing field that could notify on its
        // own.
        _sitzung.Changed += () =>
        {
            OnPropertyChanged(nameof(DarfVerwalten));
            OnPropertyChanged(nameof(DarfBonus));
            OnPropertyChanged(nameof(ZeigeKnopf));
            OnPropertyChanged(nameof(Stufen));
            MeldeAnsicht();
        };

        // Die Frist steht anfangs eine Woche ab heute um 20 Uhr.
        SetzeFristAuf(7);
    }

    /// <summary>
    /// The Zeige flags depend on view, selection and wizard state but are computed properties, so
    /// each of these changes raises them explicitly.
    /// </summary>
    partial void OnAnsichtChanged(Zielansicht value) => MeldeAnsicht();

    partial void OnGewaehlteKarteChanged(Zielkarte? value) => MeldeAnsicht();

    partial void OnImAssistentenChanged(bool value) => MeldeAnsicht();

    /// <summary>Nur wer dieses Recht hat, stellt Ziele ein und baut sie auf; alle anderen sehen nur zu.</summary>
    public bool DarfVerwalten => _sitzung.Darf(Recht.ZielVerwalten);

    /// <summary>Wer dieses Recht hat, kann dem Ziel einen Bonus mitgeben – sonst gibt es keinen Bonus und keine Bonusstufe.</summary>
    public bool DarfBonus => _sitzung.Darf(Recht.GeldwechselnRecht);

    /// <summary>Den Zielknopf sieht, wer in einer Firma ist: Ziele gehören der Firma.</summary>
    public bool ZeigeKnopf => _sitzung.User?.CompanyId is not null;

    public bool HatZiel => Ansicht.HatZiel;

    /// <summary>Für welche Spiele gerade noch ein Ziel angelegt werden darf.</summary>
    public IReadOnlyList<string> FreieSpiele => Ansicht.FreieSpiele;

    public bool KannAnlegen => FreieSpiele.Count > 0;

    /// <summary>Der Stand, wenn schon für beide Spiele ein Ziel läuft – eine freundliche Zeile statt eines Knopfes, der zu nichts durchkommt.</summary>
    public string AlleLaufenText => KannAnlegen
        ? string.Empty
        : Uebersetzung.Text("Für ETS2 und ATS läuft schon ein Ziel. Beende eines, um ein neues zu starten.");

    /// <summary>Der Assistent ist die Schrittansicht, nicht die Tafel: beim Anlegen eines neuen Ziels oder wenn noch keines läuft. Wer nur zusieht, sieht die Tafel.</summary>
    public bool ZeigeAssistent => DarfVerwalten && KannAnlegen && (ImAssistenten || !HatZiel);

    /// <summary>Die Einzelheiten der gewählten Karte, solange der Assistent nicht offen ist.</summary>
    public bool ZeigeDetail => !ZeigeAssistent && GewaehlteKarte is not null;

    /// <summary>Der Knopf an der Tafel, solange es noch ein Spiel frei gibt.</summary>
    public bool ZeigeNeuKarte => DarfVerwalten && KannAnlegen && !ZeigeAssistent;

    public bool ZeigeAlleLaufen => DarfVerwalten && !KannAnlegen;

    /// <summary>Die leere Tafel erscheint nur, wenn es gerade kein Ziel gibt und der Assistent nicht offen ist.</summary>
    public bool ZeigeLeer => !HatZiel && !ZeigeAssistent;

    /// <summary>Der leere Stand für alle, die keine Ziele verwalten dürfen.</summary>
    public bool ZeigeLeerKarte => !HatZiel && !DarfVerwalten;

    public bool Ets2Frei => FreieSpiele.Contains("ETS2");

    /// <summary>American Truck Simulator wird einem Busunternehmen gar nicht erst angeboten.</summary>
    public bool AtsFrei => FreieSpiele.Contains("ATS") && _sitzung.User?.ImBusunternehmen != true;

    // Auswahl im Assistenten

    public bool SpielEts2
    {
        get => Waehrung.Normalisiere(GewaehltesSpiel) == "ETS2";
        // Setting false is ignored. The game only changes when the other radio button is set.
        set { if (value) GewaehltesSpiel = "ETS2"; }
    }

    public bool SpielAts
    {
        get => Waehrung.Normalisiere(GewaehltesSpiel) == "ATS";
        // ATS is only accepted while it is free and not blocked for a bus company. Setting false
        // never changes the game, because the radio pair clears the other option itself.
        set { if (value && AtsFrei) GewaehltesSpiel = "ATS"; }
    }

    private static string[] StufenMitBonus => [Uebersetzung.Text("Spiel und Art"), Uebersetzung.Text("Wie viel"), Uebersetzung.Text("Bis wann"), Uebersetzung.Text("Bonus und Schaden")];

    private static string[] StufenOhneBonus => [Uebersetzung.Text("Spiel und Art"), Uebersetzung.Text("Wie viel"), Uebersetzung.Text("Bis wann"), Uebersetzung.Text("Schaden")];

    /// <summary>Die Reiter oben im Assistenten; wer keinen Bonus verteilen darf, bekommt ihn gar nicht zu sehen.</summary>
    public IReadOnlyList<Zielstufe> Stufen => (DarfBonus ? StufenMitBonus : StufenOhneBonus)
        .Select((name, i) => new Zielstufe(i + 1, name, Stufe == i + 1, Stufe > i + 1))
        .ToList();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Stufen), nameof(ZeigeStufe1), nameof(ZeigeStufe2), nameof(ZeigeStufe3), nameof(ZeigeStufe4), nameof(IstErsteStufe), nameof(IstLetzteStufe), nameof(KannWeiter), nameof(KannZurueck))]
    private int _stufe = 1;

    public bool ZeigeStufe1 => Stufe == 1;
    public bool ZeigeStufe2 => Stufe == 2;
    public bool ZeigeStufe3 => Stufe == 3;
    public bool ZeigeStufe4 => Stufe == 4;
    public bool IstErsteStufe => Stufe == 1;
    public bool IstLetzteStufe => Stufe == 4;
    public bool KannWeiter => Stufe < 4;
    public bool KannZurueck => Stufe > 1;

    // Zusammenfassung

    public string ZusSpiel => Waehrung.Normalisiere(GewaehltesSpiel);

    public string ZusArt => InKilometern ? Uebersetzung.Text("Kilometer") : Uebersetzung.Text("Geld");

    public string ZusMenge => decimal.TryParse(NeuesZiel, out var menge)
        ? Uebersetzung.Text("Noch {0:N0} {1}", menge, Zieleinheit)
        : Uebersetzung.Text("Ziel fehlt noch");

    /// <summary>
    /// The summary shows a deadline only once it passes the same rule as creation; otherwise it
    /// says the deadline is still missing.
    /// </summary>
    public string ZusFrist => Frist() is { } frist && Zielregeln.FristGeht(frist.ToUniversalTime(), DateTime.UtcNow)
        ? Uebersetzung.Text("Läuft bis {0:dd.MM.yyyy} um {1:HH:mm} Uhr", frist, frist)
        : Uebersetzung.Text("Ablauf fehlt noch");

    public string ZusBonus
    {
        get
        {
            // Unreadable input counts as 0 here, as it does in LegeAnAsync, so the summary shows
            // what would actually be sent.
            var wert = decimal.TryParse(Bonuswert, out var eingabe) ? eingabe : 0m;
            return Art switch
            {
                Bonusart.AnteilProz when InKilometern => Uebersetzung.Text("{0:N2} {1} je gefahrenem Kilometer", wert, Zeichen),
                Bonusart.AnteilProz => Uebersetzung.Text("{0:N0} % von dem, was jeder gefahren hat", wert),
                Bonusart.FesterTopf => Uebersetzung.Text("{0:N0} {1} werden am Ende aufgeteilt", wert, Zeichen),
                _ => Uebersetzung.Text(BonusKeiner),
            };
        }
    }

    public string ZusSchaden => NurOhneFrachtschaden
        ? Uebersetzung.Text("Nur ganz heile Fahrten zählen")
        : decimal.TryParse(HoechstSchaden, out var grenze) && grenze > 0m
            ? Uebersetzung.Text("Fahrten bis {0:N0} % Frachtschaden zählen", grenze)
            : Uebersetzung.Text("Jede Fahrt zählt, auch mit Schaden");

    private void MeldeAnsicht()
    {
        OnPropertyChanged(nameof(ZeigeAssistent));
        OnPropertyChanged(nameof(ZeigeDetail));
        OnPropertyChanged(nameof(ZeigeNeuKarte));
        OnPropertyChanged(nameof(ZeigeAlleLaufen));
        OnPropertyChanged(nameof(ZeigeLeer));
        OnPropertyChanged(nameof(ZeigeLeerKarte));
        OnPropertyChanged(nameof(Ets2Frei));
        OnPropertyChanged(nameof(AtsFrei));
    }

    private void MeldeZusammenfassung()
    {
        OnPropertyChanged(nameof(ZusSpiel));
        OnPropertyChanged(nameof(ZusArt));
        OnPropertyChanged(nameof(ZusMenge));
        OnPropertyChanged(nameof(ZusFrist));
        OnPropertyChanged(nameof(ZusBonus));
        OnPropertyChanged(nameof(ZusSchaden));
    }

    // Schritte im Assistenten

    [RelayCommand]
    private void NeuesZielAnlegen()
    {
        Fehler = "";
        Stufe = 1;
        ImAssistenten = true;
    }

    [RelayCommand]
    private void BrichAnlageAb()
    {
        Fehler = "";
        Stufe = 1;
        ImAssistenten = false;
    }

    [RelayCommand]
    private void WaehleKarte(Zielkarte karte)
    {
        Fehler = "";
        ImAssistenten = false;
        GewaehlteKarte = karte;
    }

    [RelayCommand]
    private void GeheZuStufe(Zielstufe stufe) => Stufe = Math.Clamp(stufe.Nummer, 1, 4);

    [RelayCommand]
    private void NaechsteStufe() => Stufe = Math.Min(4, Stufe + 1);

    [RelayCommand]
    private void VorigeStufe() => Stufe = Math.Max(1, Stufe - 1);

    [ObservableProperty]
    private string _neuesZiel = "1500000";

    partial void OnNeuesZielChanged(string value) => MeldeZusammenfassung();

    // Die Frist tippt die Nutzerin in drei Feldern und einer Uhrzeit ein.

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Fristvorschau))]
    private string _ablaufTag = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Fristvorschau))]
    private string _ablaufMonat = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Fristvorschau))]
    private string _ablaufJahr = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Fristvorschau))]
    private string _ablaufUhrzeit = "20:00";

    partial void OnAblaufTagChanged(string value) => MeldeZusammenfassung();

    partial void OnAblaufMonatChanged(string value) => MeldeZusammenfassung();

    partial void OnAblaufJahrChanged(string value) => MeldeZusammenfassung();

    partial void OnAblaufUhrzeitChanged(string value) => MeldeZusammenfassung();

    public IReadOnlyList<string> Fristvorschlaege { get; } = ["7", "14", "30", "90"];

    /// <summary>Das Ziel darf nicht in der Vergangenheit enden, muss mindestens eine Stunde und darf höchstens ein Jahr laufen.</summary>
    public string Fristvorschau => Frist() is not { } frist
        ? Uebersetzung.Text("Trag Tag, Monat, Jahr und Uhrzeit ein.")
        : !Zielregeln.FristGeht(frist.ToUniversalTime(), DateTime.UtcNow)
            ? Uebersetzung.Text(frist <= DateTime.Now ? "Der Zeitpunkt liegt in der Vergangenheit." : "Das Ziel muss mindestens eine Stunde und darf höchstens ein Jahr laufen.")
            : Uebersetzung.Text("Läuft bis {0:dddd, dd.MM.yyyy} um {1:HH:mm} Uhr ({2})", frist, frist, Zielregeln.Restzeittext(frist.ToUniversalTime(), DateTime.UtcNow));

    /// <summary>Die Frist aus den Feldern, in der Ortszeit der Nutzerin.</summary>
    private DateTime? Frist()
    {
        if (!int.TryParse(AblaufTag, out var tag) || !int.TryParse(AblaufMonat, out var monat) || !int.TryParse(AblaufJahr, out var jahr))
        {
            return null;
        }

        // A two-digit year is read as this century, so 26 becomes 2026. Three-digit years stay as
        // typed and are then rejected by the range rule.
        if (jahr < 100)
        {
            jahr += 2000;
        }

        // DaysInMonth and the DateTime constructor throw outside the years 1 to 9999, so such a
        // year yields no deadline.
        if (jahr is < 1 or > 9999 || monat is < 1 or > 12 || tag < 1 || tag > DateTime.DaysInMonth(Math.Clamp(jahr, 1, 9999), monat))
        {
            return null;
        }

        // Only the forms hh:mm, h:mm and hh.mm are accepted, parsed culture-independently. A value
        // of 24:00 or more is refused, so the time always falls within the chosen day.
        if (!TimeSpan.TryParseExact(AblaufUhrzeit.Trim(), ["hh\\:mm", "h\\:mm", "hh\\.mm"], System.Globalization.CultureInfo.InvariantCulture, out var uhrzeit) || uhrzeit < TimeSpan.Zero || uhrzeit >= TimeSpan.FromDays(1))
        {
            return null;
        }

        return new DateTime(jahr, monat, tag, 0, 0, 0, DateTimeKind.Local) + uhrzeit;
    }

    private void SetzeFristAuf(int tage)
    {
        // The date is counted from today's local date, and the time is always reset to 20:00.
        var frist = DateTime.Now.Date.AddDays(tage);
        AblaufTag = frist.Day.ToString(System.Globalization.CultureInfo.InvariantCulture);
        AblaufMonat = frist.Month.ToString(System.Globalization.CultureInfo.InvariantCulture);
        AblaufJahr = frist.Year.ToString(System.Globalization.CultureInfo.InvariantCulture);
        AblaufUhrzeit = "20:00";
    }

    [RelayCommand]
    private void NimmFrist(string tage) => SetzeFristAuf(int.TryParse(tage, out var t) ? t : 7);

    // Bonus: die drei Arten

    public const string BonusKeiner = "Kein Bonus";
    public const string BonusAnteil = "Jeder bekommt einen Teil von dem, was er gefahren hat";
    public const string BonusTopf = "Eine feste Summe wird am Ende aufgeteilt";

    public IReadOnlyList<string> Bonusarten { get; } = [BonusKeiner, BonusAnteil, BonusTopf];

    public static string Bonusname(string art) => art switch
    {
        BonusAnteil => Uebersetzung.Text(BonusAnteil),
        BonusTopf => Uebersetzung.Text(BonusTopf),
        _ => Uebersetzung.Text(BonusKeiner),
    };

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Bonusbeschriftung), nameof(ZeigeBonuswert), nameof(Beispiel))]
    private string _gewaehlteBonusart = BonusAnteil;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Beispiel))]
    private string _bonuswert = "10";

    partial void OnGewaehlteBonusartChanged(string value) => MeldeZusammenfassung();

    partial void OnBonuswertChanged(string value) => MeldeZusammenfassung();

    /// <summary>Was gezählt wird – Geld in der Landeswährung oder Kilometer. Das ist die Frage der ersten Stufe.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(InKilometern), nameof(Zieleinheit), nameof(Bonushinweis), nameof(Vorschlaege), nameof(Zielbeispiel), nameof(Artwechsel), nameof(Bonusbeschriftung), nameof(Beispiel))]
    private Zielart _zielart;

    /// <summary>Beim Wechsel der Art wird der voreingestellte Bonuswert mitgenommen: 10 Prozent beim Geld, 0,05 je Kilometer.</summary>
    partial void OnZielartChanged(Zielart value)
    {
        // Only the untouched default is carried over, compared as exact text. A value the user
        // typed herself, such as "12", is never rewritten when the kind changes.
        if (value == Zielart.Kilometer && Bonuswert == "10")
        {
            Bonuswert = "0,05";
        }
        else if (value == Zielart.Geld && Bonuswert == "0,05")
        {
            Bonuswert = "10";
        }

        MeldeZusammenfassung();
    }

    public bool InKilometern
    {
        get => Zielart == Zielart.Kilometer;
        // Only a real change writes Zielart, so the binding does not fire OnZielartChanged twice
        // for the same value.
        set { if (value != InKilometern) Zielart = value ? Zielart.Kilometer : Zielart.Geld; }
    }

    public bool InGeld
    {
        get => Zielart == Zielart.Geld;
        set { if (value != InGeld) Zielart = value ? Zielart.Geld : Zielart.Kilometer; }
    }

    [ObservableProperty]
    private string _hoechstSchaden = "5";

    partial void OnHoechstSchadenChanged(string value) => MeldeZusammenfassung();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeSchadensgrenze))]
    private bool _nurOhneFrachtschaden;

    partial void OnNurOhneFrachtschadenChanged(bool value) => MeldeZusammenfassung();

    /// <summary>Bei «Nur völlig intakte Ladung» gibt es keine Schadensgrenze einzutragen.</summary>
    public bool ZeigeSchadensgrenze => !NurOhneFrachtschaden;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Bonusbeschriftung), nameof(Beispiel), nameof(Spielhinweis), nameof(Zielbeispiel), nameof(Artwechsel), nameof(Zieleinheit))]
    private string _gewaehltesSpiel = "ETS2";

    partial void OnGewaehltesSpielChanged(string value)
    {
        OnPropertyChanged(nameof(SpielEts2));
        OnPropertyChanged(nameof(SpielAts));
        MeldeZusammenfassung();
    }

    /// <summary>Der Hinweis zum Spiel und seiner Währung.</summary>
    public string Spielhinweis => Waehrung.Normalisiere(GewaehltesSpiel) == "ATS"
        ? Uebersetzung.Text("Nur Fahrten aus dem American Truck Simulator zählen. Gerechnet wird in Dollar.")
        : Uebersetzung.Text("Nur Fahrten aus dem Euro Truck Simulator 2 zählen. Gerechnet wird in Euro.");

    /// <summary>
    /// Without the bonus right the kind is always Keiner, whatever the dropdown holds. The summary,
    /// the example and the value sent on creation therefore all drop the bonus.
    /// </summary>
    private Bonusart Art => !DarfBonus ? Bonusart.Keiner : GewaehlteBonusart switch
    {
        BonusAnteil => Bonusart.AnteilProz,
        BonusTopf => Bonusart.FesterTopf,
        _ => Bonusart.Keiner,
    };

    private string Zeichen => Waehrung.Zeichen(GewaehltesSpiel);

    public bool ZeigeBonuswert => Art != Bonusart.Keiner;

    /// <summary>Die Frage am Bonusfeld, je nach Bonusart und Art des Ziels.</summary>
    public string Bonusbeschriftung => Art switch
    {
        Bonusart.AnteilProz when InKilometern => Uebersetzung.Text("Wie viel {0} je Kilometer?", Zeichen),
        Bonusart.AnteilProz => Uebersetzung.Text("Wie viel Prozent?"),
        Bonusart.FesterTopf => Uebersetzung.Text("Wie viel {0} insgesamt?", Zeichen),
        _ => "",
    };

    /// <summary>Ein Rechenbeispiel zum eingetragenen Bonus: der Anteil ist Prozent von dem, was jeder selbst gefahren hat; der Topf wird nach dem Anteil am Ziel aufgeteilt.</summary>
    public string Beispiel => decimal.TryParse(Bonuswert, out var eingabe) && eingabe > 0
        ? Art switch
        {
            Bonusart.AnteilProz when InKilometern => Uebersetzung.Text("Beispiel: Wer 2.000 km fährt, bekommt {0:N0} {1}.", 2000m * eingabe, Zeichen),
            Bonusart.AnteilProz => Uebersetzung.Text("Beispiel: Wer 100.000 {0} fährt, bekommt {1:N0} {0}.", Zeichen, 100000m * eingabe / 100m),
            Bonusart.FesterTopf => Uebersetzung.Text("Beispiel: Wer ein Viertel des Ziels fährt, bekommt {0:N0} {1}.", eingabe / 4m, Zeichen),
            _ => "",
        }
        : "";

    /// <summary>Die Schnellwahl am Betrag: in Geld in der Landeswährung, sonst in Kilometern.</summary>
    public IReadOnlyList<string> Vorschlaege => InKilometern
        ? ["10000", "25000", "50000", "100000"]
        : ["500000", "1000000", "1500000", "5000000"];

    /// <summary>Das Beispiel am Ziel, je nach Art in Landeswährung oder in Kilometern.</summary>
    public string Zielbeispiel => InKilometern
        ? Uebersetzung.Text("Zum Beispiel 50.000 km in vier Wochen. Jede abgelieferte Fahrt zählt mit ihrer gefahrenen Strecke.")
        : Uebersetzung.Text("Zum Beispiel 1.000.000 {0} in vier Wochen. Jede abgelieferte Fahrt zählt mit ihrem Nettoerlös.", Waehrung.Zeichen(GewaehltesSpiel));

    /// <summary>Der Hinweis zum Wechsel der Art.</summary>
    public string Artwechsel => InKilometern
        ? Uebersetzung.Text("Gezählt werden ab jetzt Kilometer, nicht Euro. Trag also eine Strecke ein.")
        : Uebersetzung.Text("Gezählt wird der Nettoerlös in {0}. Trag also einen Betrag ein.", Waehrung.Klarname(GewaehltesSpiel));

    public string Zieleinheit => InKilometern ? "km" : Waehrung.Zeichen(GewaehltesSpiel);

    public string Bonushinweis => Art switch
    {
        Bonusart.AnteilProz when InKilometern => Uebersetzung.Text("Betrag je gefahrenem Kilometer, zum Beispiel 0,05"),
        Bonusart.AnteilProz => Uebersetzung.Text("Anteil in Prozent vom eigenen Beitrag"),
        Bonusart.FesterTopf => Uebersetzung.Text("Ein fester Topf, der nach Anteil geteilt wird"),
        _ => "",
    };

    [RelayCommand]
    private void NimmVorschlag(string betrag) => NeuesZiel = betrag;

    // Laden und Anlegen

    public async Task LadeAsync()
    {
        // Users who may not see the goal button make no request at all.
        if (!ZeigeKnopf)
        {
            return;
        }

        Laedt = true;
        Fehler = "";
        try
        {
            Uebernimm(await _api.ZielAsync());
        }
        catch (ApiException fehler)
        {
            Fehler = fehler.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>Setzt die ganze Tafel neu – Laden, Anlegen, Erhöhen und Abbrechen melden die frische Lage mit der Antwort zurück.</summary>
    private void Uebernimm(Zielansicht ansicht)
    {
        Ansicht = ansicht;

        // 0 stands in for a missing user, so no board row is marked as one's own.
        var meine = _sitzung.User?.Id ?? 0;
        // Remember the game of the open card before clearing the cards, so the same game stays
        // selected after a reload. If it has gone, the first card is shown instead, or none when
        // the list is empty.
        var vorher = GewaehlteKarte?.Spiel;
        Karten.Clear();
        foreach (var tafel in ansicht.Tafeln)
        {
            Karten.Add(new Zielkarte(tafel, tafel.Platztext(meine), DarfVerwalten, meine));
        }

        GewaehlteKarte = Karten.FirstOrDefault(k => k.Spiel == vorher) ?? Karten.FirstOrDefault();

        // Keep the wizard's game selectable. If the chosen game already has a goal, switch to the
        // first free one that is offered. When nothing is free or offered the choice is left
        // alone.
        var freiesSpiel = ansicht.FreieSpiele.FirstOrDefault(s => Waehrung.Normalisiere(s) != "ATS" || AtsFrei);
        if (freiesSpiel is not null && !ansicht.FreieSpiele.Contains(GewaehltesSpiel))
        {
            GewaehltesSpiel = freiesSpiel;
        }
    }

    [RelayCommand]
    private async Task KlappAufAsync()
    {
        // A second open while already open does not reload.
        if (Offen)
        {
            return;
        }

        Offen = true;
        await LadeAsync();
    }

    /// <summary>Legt das Ziel für das gewählte Spiel an. Ziel, Frist und Bonus werden vorher geprüft.</summary>
    [RelayCommand]
    private async Task LegeAnAsync()
    {
        Fehler = "";

        if (!decimal.TryParse(NeuesZiel, out var zielBetrag) || !Zielregeln.ZielGeht(zielBetrag))
        {
            Fehler = Uebersetzung.Text("Das Ziel muss zwischen {0:N0} und {1:N0} liegen.", Zielregeln.Kleinstziel, Zielregeln.Hoechstziel);
            return;
        }

        if (Frist() is not { } frist)
        {
            Fehler = Uebersetzung.Text("Trag ein Ablaufdatum ein: Tag, Monat, Jahr und Uhrzeit.");
            return;
        }

        if (!Zielregeln.FristGeht(frist.ToUniversalTime(), DateTime.UtcNow))
        {
            Fehler = Uebersetzung.Text("Das Ziel muss mindestens eine Stunde und darf höchstens ein Jahr laufen.");
            return;
        }

        // An empty or unreadable bonus becomes 0. For Keiner this is expected to pass
        // BonuswertGeht, while a share or a pot of 0 is refused with the message below.
        if (!decimal.TryParse(Bonuswert, out var bonusWert))
        {
            bonusWert = 0m;
        }

        if (!Zielregeln.BonuswertGeht(Art, bonusWert))
        {
            // The message only distinguishes share from pot. Keiner is not expected to fail this
            // check.
            Fehler = Art == Bonusart.AnteilProz
                ? Uebersetzung.Text("Der Anteil muss zwischen 1 und 100 Prozent liegen.")
                : Uebersetzung.Text("Der Topf muss größer als null sein.");
            return;
        }

        // An unreadable damage limit is sent as 0, which the summary describes as every trip
        // counting.
        if (!decimal.TryParse(HoechstSchaden, out var schadensgrenze))
        {
            schadensgrenze = 0m;
        }

        Laedt = true;
        var spiel = Waehrung.Normalisiere(GewaehltesSpiel);
        try
        {
            Uebernimm(await _api.LegeZielAnAsync(new Zielanlage(zielBetrag, spiel, frist, Art, bonusWert, NurOhneFrachtschaden, schadensgrenze, Zielart)));
            // Leave the wizard only after a successful reply. On an error the user stays on the
            // same step with her input intact.
            ImAssistenten = false;
            Stufe = 1;
            // Die Karte des frisch angelegten Ziels gleich zeigen.
            GewaehlteKarte = Karten.FirstOrDefault(k => k.Spiel == spiel) ?? GewaehlteKarte;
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

    /// <summary>Bricht das laufende Ziel des Spiels ab.</summary>
    [RelayCommand]
    private async Task BrichAbAsync(string spiel)
    {
        Fehler = "";
        Laedt = true;
        try
        {
            // The game is normalised before sending, as it is on creation, so the server gets the
            // same spelling.
            Uebernimm(await _api.BrichZielAbAsync(Waehrung.Normalisiere(spiel)));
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

    [RelayCommand]
    private async Task ErhoeheAsync(Zielkarte karte)
    {
        Fehler = "";
        // The increase is checked against the current goal in cents. The message shows the goal in
        // its unit, together with the upper limit of 1,000,000,000.
        if (!decimal.TryParse(karte.Erhoehung, out var neuesZiel) || !Zielregeln.ErhoehungGeht(karte.Ziel.ZielCents, neuesZiel))
        {
            Fehler = Uebersetzung.Text("Das neue Ziel muss über {0:N0} {1} liegen und darf höchstens {2:N0} sein.",
                karte.Ziel.Ziel, karte.Ziel.Einheit, 1000000000m);
            return;
        }

        Laedt = true;
        try
        {
            // The card's game is sent as stored on the card, without normalising.
            Uebernimm(await _api.ErhoeheZielAsync(karte.Spiel, new Zielerhoehung(neuesZiel)));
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

    /// <summary>Übersetzt die Fehlercodes des Servers in Klartext.</summary>
    private static string Klartext(ApiException fehler) => fehler.Code switch
    {
        "laeuft_schon" => Uebersetzung.Text("Für dieses Spiel läuft schon ein Ziel. Beende es zuerst."),
        "kein_ziel" => Uebersetzung.Text("Für dieses Spiel läuft gerade kein Ziel."),
        "ziel_ungueltig" => Uebersetzung.Text("Dieser Zielbetrag geht nicht."),
        "bonus_ungueltig" => Uebersetzung.Text("Dieser Bonuswert geht nicht."),
        "frist_ungueltig" => Uebersetzung.Text("Das Ablaufdatum geht nicht. Mindestens eine Stunde, höchstens ein Jahr."),
        "forbidden" => Uebersetzung.Text("Dafür fehlt dir die Berechtigung."),
        _ => fehler.Message,
    };
}
