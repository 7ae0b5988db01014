using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was der Server über die Ereignisse weiß, für die Leitstelle: Gruppen nach
/// Regel, Bereich und Aktion, dazu das Stundenbild und die Fassungen.
/// Allein das Bildschirmstück, §§ 199 bis 201.
/// </summary>
public sealed class Ereignislage
{
    /// <summary>
    /// Stand is taken as UTC. Ortszeit forces that kind before converting, so a value that arrives
    /// with an unspecified kind is still shifted to local time.
    /// </summary>
    public System.DateTime Stand { get; init; }

    /// <summary>Die Ampeln, § 187d.</summary>
    public System.Collections.Generic.IReadOnlyList<Ereignisampel> Ampeln { get; init; }
        = System.Array.Empty<Ereignisampel>();

    public System.Collections.Generic.IReadOnlyList<Ereignisstunde> Stunden { get; init; }
        = System.Array.Empty<Ereignisstunde>();
    public System.Collections.Generic.IReadOnlyList<Ereignismarke> Marken { get; init; }
        = System.Array.Empty<Ereignismarke>();
    public System.Collections.Generic.IReadOnlyList<Ereignisgruppe> Gruppen { get; init; }
        = System.Array.Empty<Ereignisgruppe>();
    public System.Collections.Generic.IReadOnlyList<Fassungsverteilung> Fassungen { get; init; }
        = System.Array.Empty<Fassungsverteilung>();

    /// <summary>
    /// True for an empty list. The list is never null unless a caller sets it to null explicitly.
    /// </summary>
    public bool KeineGruppen => this.Gruppen.Count == 0;


    /// <summary>Die Zeit der Lage am Ort des Rechners, § 199a, Absatz 5.</summary>
    private System.DateTime Ortszeit => System.DateTime.SpecifyKind(this.Stand, System.DateTimeKind.Utc).ToLocalTime();

    /// <summary>Die Mitte der Stundenleiste, zwölf Stunden vor dem Stand, § 199a, Absatz 6.</summary>
    public string Achsemitte
    {
        get
        {
            // The middle is compared with Ortszeit by calendar date, not by hour count. Before
            // noon local time, twelve hours back falls on the previous day and the label reads
            // "gestern".
            var mitte = this.Ortszeit.AddHours(-12);
            return mitte.Date == this.Ortszeit.Date
                ? mitte.ToString("'heute' H 'Uhr'")
                : mitte.ToString("'gestern' H 'Uhr'");
        }
    }

    /// <summary>Der linke Rand der Zeitleiste, ein Tag vor dem Stand, § 199a, Absatz 6.</summary>
    public string Achseanfang => this.Ortszeit.AddHours(-24).ToString("'gestern' H 'Uhr'");

    /// <summary>
    /// Das Stundenbild mit den Marken an jeder Stunde, § 199a.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Ereignisstunde> Stundenbild
    {
        get
        {
            // Each hour keeps its position in Stunden, and that index is the hour number matched
            // against the marks below.
            return [.. this.Stunden.Select((stunde, stelle) => new Ereignisstunde
            {
                Anzahl = stunde.Anzahl,
                Hoehe = stunde.Hoehe,
                Hoch = stunde.Hoch,
                Marke = System.String.Join(", ", from marke in this.Marken
                                                 where System.Math.Clamp((int)(marke.Stelle * 24), 0, 23) == stelle
                                                 select marke.Text)
            })];
        }
    }

    /// <summary>
    /// Die Fassungschips mit der Anzahl, neueste markiert, § 199c. Leere Namen rutschen
    /// raus.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Ereignisfassung> Fassungschips
    {
        get
        {
            // Empty names are dropped before the newest version is chosen, so they can neither be
            // picked nor shown as a chip.
            var fassungen = (from fassung in this.Fassungen
                             where fassung.Fassung.Length > 0
                             select fassung).ToList();
            // Several entries with the same name as the newest are all marked.
            var neueste = Ereigniswissen.NeuesteFassung(from fassung in fassungen select fassung.Fassung);
            return [.. from fassung in fassungen
                       select new Ereignisfassung { Text = $"{fassung.Fassung} · {fassung.Anzahl}", Neueste = fassung.Fassung == neueste }];
        }
    }
}

/// <summary>
/// A group is keyed by Regel, Bereich and Aktion, the same fields a change request carries.
/// </summary>
public sealed class Ereignisgruppe
{
    public string Regel { get; init; } = "";
    public string Bereich { get; init; } = "";
    public string Aktion { get; init; } = "";
    public string Art { get; init; } = "";
    public string Ampelbereich { get; init; } = "";
    public string Ursache { get; init; } = "";
    public string Titel { get; init; } = "";
    public string Notiz { get; init; } = "";
    public int Anzahl { get; init; }
    public int Fahrer { get; init; }
    public int Zustand { get; init; }
    public System.DateTime Zuletzt { get; init; }

    /// <summary>§ 195e: Zustand 1 steht für in Arbeit.</summary>
    public bool HatNotiz => this.Notiz.Length > 0;
    /// <summary>
    /// Only the value 1 counts. Every other Zustand reads as not in progress.
    /// </summary>
    public bool InArbeit => this.Zustand == 1;

    /// <summary>
    /// § 195e, Absatz 3: Bei in Arbeit steht "In Arbeit" vor der Notiz, ohne Notiz allein.
    /// Sonst steht nur die Notiz da.
    /// </summary>
    public string Unterzeile => InArbeit && HatNotiz ? "In Arbeit: " + this.Notiz
        : InArbeit ? "In Arbeit" : this.Notiz;

    /// <summary>§ 195e, Absatz 4: sonst entfällt die Standzeile.</summary>
    public bool HatUnterzeile => this.Unterzeile.Length > 0;

    // § 195b: Ursachen mit eigener Festlegung.
    public bool UrsacheRot => this.Ursache == "Server";
    /// <summary>
    /// The colour flags are exclusive. A cause outside these five values sets none of them.
    /// </summary>
    public bool UrsacheCyan => this.Ursache == "App";
    public bool UrsacheGelb => this.Ursache == "Rechner";
    public bool UrsacheGrau => this.Ursache is "Internet" or "Fahrer";
}

/// <summary>
/// Die Wirklichkeit hinter einer Aktionszeile, § 200: was der Server über die Gruppe
/// weiß, mit Erklärung, Schritten, Stunden und den Fahrern mit Namen.
/// </summary>
public sealed class Ereignisdetail
{
    /// <summary>
    /// Defaults to an empty group, so the derived texts work without null checks.
    /// </summary>
    public Ereignisgruppe Gruppe { get; init; } = new Ereignisgruppe();
    public bool DarfGefixt { get; init; }

    public string Erklaerung { get; init; } = "";

    /// <summary>§ 201b: die Schritte der Erklärung.</summary>
    public System.Collections.Generic.IReadOnlyList<string> Schritte { get; init; }
        = System.Array.Empty<string>();

    public string AbFassung { get; init; } = "";

    /// <summary>§ 201b: die Stunden der Gruppe.</summary>
    public System.Collections.Generic.IReadOnlyList<Ereignisstunde> Stunden { get; init; }
        = System.Array.Empty<Ereignisstunde>();

    /// <summary>§ 201b: die Fahrer der Gruppe mit Namen, Zeile und Fassung.</summary>
    public System.Collections.Generic.IReadOnlyList<Ereignisperson> Leute { get; init; }
        = System.Array.Empty<Ereignisperson>();

    /// <summary>Das Rohergebnis, § 93.</summary>
    public string Roh { get; init; } = "";

    /// <summary>
    /// § 201c: ein Satz, warum der Fixschalter zu ist, der leer ist, wenn er offen ist.
    /// </summary>
    public string Gefixtsperre { get; init; } = "";

    /// <summary>§ 201b, Absatz 7, Z. 1: der Ampelbereich in Großbuchstaben.</summary>
    public string Etikett => Gruppe.Ampelbereich.ToUpperInvariant();

    /// <summary>§ 201b, Absatz 7, Z. 2: das Datum aus dem Zeitstempel.</summary>
    public string Zuletzttext =>
        System.DateTime.SpecifyKind(Gruppe.Zuletzt, System.DateTimeKind.Utc).ToLocalTime().ToString("dd.MM. HH:mm");

    /// <summary>§ 201b, Absatz 7, Z. 3: die AbFassung, "unbekannt" wo sie fehlt.</summary>
    public string AbFassungtext => AbFassung.Length > 0 ? AbFassung : "unbekannt";

    /// <summary>Die Schritte, durchnummeriert ab eins.</summary>
    public System.Collections.Generic.IReadOnlyList<string> Schrittliste
        => [.. Schritte.Select((schritt, stelle) => $"{stelle + 1}. {schritt}")];

    /// <summary>
    /// Exactly one driver. An empty list is false here too.
    /// </summary>
    public bool EinFahrer => Leute.Count == 1;
    public bool HatGefixtsperre => Gefixtsperre.Length > 0;

    /// <summary>§ 201b, Absatz 8, Z. 1: der Text des Vorgangschips.</summary>
    public string Inarbeittext => Gruppe.InArbeit ? "Notiz speichern" : "In Arbeit";

    /// <summary>§ 201b, Absatz 8, Z. 2.</summary>
    public string Gefixttext => Gruppe.Anzahl > 1 ? "Alle gleichen gefixt" : "Gefixt";

    /// <summary>§ 201b, Absatz 9, Z. 3: die Erklärung der Ursache.</summary>
    public string Liegtantext => Gruppe.Ursache switch
    {
        "Server" => "Liegt an uns: Server",
        "App" => "Liegt an uns: App",
        "Rechner" => "Liegt am Rechner des Fahrers",
        "Internet" => "Liegt am Internet des Fahrers",
        _ => "Liegt beim Fahrer",
    };

    /// <summary>§ 201b, Absatz 10, Z. 1: die Karte Stand.</summary>
    public string Standtext => Gruppe.InArbeit ? "In Arbeit"
        : NichtsZuTun ? "Nichts zu tun"
        : $"Beobachten, {Gruppe.Fahrer} Fahrer";

    /// <summary>§ 201b, Absatz 10, Z. 1 und 3: die Farbe der Standzeile.</summary>
    public bool StandCyan => Gruppe.InArbeit;
    /// <summary>
    /// Exactly one of the three Stand flags is true for any group. In progress takes precedence
    /// over the cause.
    /// </summary>
    public bool StandGrau => !Gruppe.InArbeit && NichtsZuTun;
    public bool StandGelb => !Gruppe.InArbeit && !NichtsZuTun;
    /// <summary>
    /// Must match the grey cause set in Ereignisgruppe.UrsacheGrau, so the Stand text and the cause
    /// colour agree.
    /// </summary>
    bool NichtsZuTun => Gruppe.Ursache is "Internet" or "Fahrer";
}

/// <summary>Ein Fahrer in einer Ereignisgruppe, § 201.</summary>
public sealed class Ereignisperson
{
    /// <summary>
    /// The driver's user id. Initialen below is derived from Name only.
    /// </summary>
    public int UserId { get; init; }
    public string Name { get; init; } = "";
    public string Zeile { get; init; } = "";
    public string Fassung { get; init; } = "";

    /// <summary>Die Initialen des Namens, § 201c.</summary>
    public string Initialen => Ereigniswissen.Initialen(Name);
}

/// <summary>Was für eine Ereignisgruppe gesetzt werden soll, § 165b und § 201c.</summary>
public sealed record Ereignisgruppenwunsch(
    string Regel,
    string Bereich,
    string Aktion,
    string Art,
    int Zustand = 0,
    string Notiz = null);
