using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Die Betriebslage: ob eine Wartung läuft oder geplant ist, die Eingaben für den Plan, die
/// Prüfung eines Texts gegen die Filterwörter und die Tabelle der gesperrten Steam-IDs und Wörter.
/// </summary>
public sealed partial class Betriebslage : ObservableObject
{
    /// <summary>Der Text, den die App einträgt.</summary>
    public const string Vorschlagstext =
        "Kurze Wartung in der Nacht. Deine Fahrten laufen weiter und werden danach nachgeschickt.";

    /// <summary>Der Stand, wie er von der Serverseite kommt.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstWartung), nameof(IstGeplant), nameof(IstNormal), nameof(Standtitel), nameof(Standtext))]
    private Wartungsstand _stand = new() { PlanMinuten = 15, PlanVorwarnung = 5 };

    /// <summary>Die Eingaben des Planfelds, bis sie verschickt sind.</summary>
    [ObservableProperty] private string _planDatum = "";
    [ObservableProperty] private string _planUhrzeit = "";
    /// <summary>
    /// The default is the 30-minute entry. First throws if the list holds no entry for 30. The
    /// picker finds it in Dauern because Minutenwahl is a record and compares by value.
    /// </summary>
    [ObservableProperty] private Minutenwahl _planDauer = new(Betriebsregeln.Wartungsdauern.First(minuten => minuten == 30));
    /// <summary>
    /// The warning lead time also starts at 30 minutes and needs a 30-minute entry in the list.
    /// </summary>
    [ObservableProperty] private Minutenwahl _planVorwarnung = new(Betriebsregeln.Vorwarnungen.First(minuten => minuten == 30));
    [ObservableProperty] private string _planText = Vorschlagstext;

    /// <summary>Ein Probetext, der gegen die Wörter des Filters geprüft wird.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatProbe), nameof(ProbeGut), nameof(ProbeSchlecht), nameof(ProbeVorher), nameof(ProbeTreffer), nameof(ProbeNachher))]
    private string _probe = "";

    /// <summary>Die Art des neuen Eintrags: "steam" oder "wort".</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstNeuSteam), nameof(IstNeuWort), nameof(NeuHinweis))]
    private string _neuArt = "";

    [ObservableProperty] private string _neu = "";
    [ObservableProperty] private string _neuGrund = "";

    /// <summary>Die Auswahl für die Dauer und die Vorwarnung einer geplanten Wartung, genau die Listen, die Betriebsregeln.Planfehler annimmt.</summary>
    public IReadOnlyList<Minutenwahl> Dauern { get; } = [.. Betriebsregeln.Wartungsdauern.Select(minuten => new Minutenwahl(minuten))];

    public IReadOnlyList<Minutenwahl> Warnzeiten { get; } = [.. Betriebsregeln.Vorwarnungen.Select(minuten => new Minutenwahl(minuten))];

    /// <summary>Der Stand, der in der Kopfzeile steht.</summary>
    public bool IstWartung => Stand?.An == true;

    /// <summary>
    /// A stored plan does not count as planned while maintenance is running, so exactly one of the
    /// three states is true.
    /// </summary>
    public bool IstGeplant => !IstWartung && Stand?.HatPlan == true;

    public bool IstNormal => !IstWartung && !IstGeplant;

    public string Standtitel => IstWartung ? "Wartung" : IstGeplant ? "Geplant" : "Normalbetrieb";

    /// <summary>
    /// SpecifyKind forces the value to count as UTC whatever Kind it arrives with. Without it, a
    /// value of unspecified kind would be treated as local by ToLocalTime.
    /// </summary>
    private static DateTime Ortszeit(DateTime utc) => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Der Kasten über den beiden Tabellen: Alles läuft. Etwas ist geplant. Wartung läuft, mit der
    /// Uhrzeit, und wann sie von selbst wieder aus ist, wenn sie aus dem Plan läuft.
    /// </summary>
    public string Standtext
    {
        get
        {
            // A running maintenance takes precedence over a plan. Only when nothing runs is PlanAb
            // looked at. With neither, the normal text is shown.
            if (Stand is { An: true } aktuell)
            {
                var seit = aktuell.Seit is { } an ? $" seit {Ortszeit(an):HH:mm}" : "";
                // The end time only appears when the maintenance was started from a plan and Bis
                // is set. A manual maintenance shows no end.
                var endet = aktuell.AusPlan && aktuell.Bis is { } ende ? $", endet um {Ortszeit(ende):HH:mm} von selbst" : "";
                return $"Wartung läuft{seit}{endet}. Nur das Team kommt rein.";
            }
            if (Stand is { PlanAb: { } ab } plan)
            {
                var zeitpunkt = Ortszeit(ab);
                return $"Wartung geplant für {zeitpunkt:dd.MM.} um {zeitpunkt:HH:mm}, {plan.PlanMinuten} Minuten. " +
                       $"Die Fahrer werden {plan.PlanVorwarnung} Minuten vorher in der App gewarnt.";
            }
            return "Alles läuft. Keine Wartung, keine geplant.";
        }
    }

    /// <summary>Die Wörter des Filters, wie sie zuletzt übernommen wurden.</summary>
    public IReadOnlyList<string> Woerter { get; private set; } = [];

    /// <summary>Die erste verbotene Stelle in der Probe, nach den Betriebsregeln.</summary>
    private (int Start, string Wort)? Fund => Betriebsregeln.VerboteneStelle(Probe, Woerter);

    public bool HatProbe => Probe.Length > 0;

    public bool ProbeGut => HatProbe && Fund is null;

    public bool ProbeSchlecht => HatProbe && Fund is not null;

    public string ProbeVorher => Fund is { } fund ? Probe[..fund.Start] : "";

    /// <summary>
    /// The cut assumes the hit covers as many characters in Probe as the word has. For example,
    /// Start 4 and a word of length 3 give the characters 4 to 6, and ProbeNachher starts at 7.
    /// </summary>
    public string ProbeTreffer => Fund is { } fund ? Probe.Substring(fund.Start, fund.Wort.Length) : "";

    public string ProbeNachher => Fund is { } fund ? Probe[(fund.Start + fund.Wort.Length)..] : "";

    /// <summary>Die Neu-Zeile: eine Steam-ID oder ein Wort.</summary>
    public bool IstNeuSteam => NeuArt == "steam";

    public bool IstNeuWort => NeuArt == "wort";

    public string NeuHinweis => IstNeuSteam ? "Steam-ID oder Profil-Link" : "Wort, mindestens 3 Zeichen";

    /// <summary>Die Tabelle, aus der die Zeilen der Sicht gesiebt werden: die Steamsperren zuerst, dann die Wortfilter.</summary>
    public IReadOnlyList<Sperrzeile> Alle { get; private set; } = [];

    public ObservableCollection<Sperrzeile> Zeilen { get; } = [];

    /// <summary>Der Filter der Tabelle, neben der Suche: alle, nur Steam-IDs, nur Wörter.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstAlles), nameof(IstSteamfilter), nameof(IstWortfilter))]
    private string _filter = "alle";

    public bool IstAlles => Filter == "alle";

    public bool IstSteamfilter => Filter == "Steam";

    public bool IstWortfilter => Filter == "Wort";

    /// <summary>Die Suche über den Tab mit den vielen Steam-IDs.</summary>
    [ObservableProperty]
    private string _suche = "";

    /// <summary>Wahr, wenn nichts zum Filter und zur Suche passt.</summary>
    [ObservableProperty]
    private bool _leer;

    /// <summary>
    /// Every change of the filter or the search rebuilds the visible rows from Alle, without asking
    /// the server.
    /// </summary>
    partial void OnFilterChanged(string value) => Siebe();

    partial void OnSucheChanged(string value) => Siebe();

    /// <summary>Übernimmt den Stand und die Tabelle und siebt danach die Zeilen neu.</summary>
    public void Fuelle(Wartungsstand stand, IEnumerable<Steamsperre> sperren, IEnumerable<Filterwort> woerter)
    {
        Stand = stand;
        // The words are materialised once because they are read twice, for Woerter and for the
        // table rows.
        var woerterListe = woerter.ToList();
        // The words are copied into a new list, so later changes to the incoming entries do not
        // move Woerter.
        Woerter = new List<string>(woerterListe.Select(wort => wort.Wort));
        var zeilen = new List<Sperrzeile>();
        // The Steam locks are added before the filter words, which gives the order of the table.
        zeilen.AddRange(sperren.Select(sperre => new Sperrzeile(sperre)));
        zeilen.AddRange(woerterListe.Select(wort => new Sperrzeile(wort)));
        Alle = zeilen;
        // The Probe text has not changed, but the hit depends on Woerter, which was just replaced.
        // These notifications make the view recompute the split of the test text against the new
        // words.
        OnPropertyChanged(nameof(Probe));
        OnPropertyChanged(nameof(ProbeGut));
        OnPropertyChanged(nameof(ProbeSchlecht));
        OnPropertyChanged(nameof(ProbeVorher));
        OnPropertyChanged(nameof(ProbeTreffer));
        OnPropertyChanged(nameof(ProbeNachher));
        // The rows are sieved only after Alle is set, so the view never shows rows from the
        // previous table.
        Siebe();
    }

    /// <summary>Was zum eingestellten Filter und zur Suche passt, aus der Tabelle, nicht vom Server.</summary>
    private void Siebe()
    {
        // Surrounding spaces in the search field are trimmed so they do not hide matching rows.
        var suche = Suche.Trim();
        Zeilen.Clear();
        foreach (var zeile in Alle.Where(zeile => zeile.Passt(Filter, suche)))
        {
            Zeilen.Add(zeile);
        }
        // Leer is also true when the table itself is empty, not only when the filter or the search
        // excludes everything.
        Leer = Zeilen.Count == 0;
    }
}
