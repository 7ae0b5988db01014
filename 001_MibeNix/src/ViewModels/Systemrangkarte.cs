/*
 * Builds the view models for a team rank board. Rangleiter.Alle walks the assignable roles and,
 * for each one, collects the admin areas that role may see and the ones that are new compared with
 * the step before. Each Rangstufe backs a Rangspalte, and Fuelle fills that column with
 * Systemrangkarte cards. Each card fixes at construction what the viewer may do with that member.
 * The settable Wunsch and Laeuft then drive its confirmation texts, its area diff and KannSetzen.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>Ein Mitglied im Team mit seinem Rang und dem, was man mit ihm machen darf.</summary>
public sealed partial class Systemrangkarte : ObservableObject
{
    /// <summary>
    /// Target rank picked in the UI; every text and flag that compares against it is re-announced
    /// when it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannSetzen))]
    [NotifyPropertyChangedFor(nameof(IstRueckstufung))]
    [NotifyPropertyChangedFor(nameof(Rueckfragetext))]
    [NotifyPropertyChangedFor(nameof(Bereichsaenderung))]
    [NotifyPropertyChangedFor(nameof(HatBereichsaenderung))]
    [NotifyPropertyChangedFor(nameof(Bestaetigtext))]
    [NotifyPropertyChangedFor(nameof(Entfernt))]
    [NotifyPropertyChangedFor(nameof(Bleibt))]
    private Systemrolle _wunsch;

    /// <summary>
    /// True while a rank change is in progress; KannSetzen stays false as long as it is set.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannSetzen))]
    private bool _laeuft;

    /// <summary>
    /// ich is the viewer's user id; with the default 0, IstIch is true only for a row whose UserId
    /// is 0.
    /// </summary>
    public Systemrangkarte(Systemrollenzeile zeile, Systemrolle eigene, int ich = 0)
    {
        Zeile = zeile;
        Vergebbar = Systemrollen.DarfVergeben(eigene);
        IstIch = zeile.UserId == ich;
        // Only members strictly below the viewer's own role can be changed, so two members of
        // equal rank cannot change each other.
        Aenderbar = Vergebbar && !IstIch && zeile.Rolle < eigene;
        // Raising stops at Supervisor and also requires that the viewer may grant the next role
        // up.
        KannHoch = Aenderbar && zeile.Rolle < Systemrolle.Supervisor && Systemrollen.DarfVergeben(eigene, zeile.Rolle + 1);
        KannRunter = Aenderbar && zeile.Rolle > Systemrolle.Keine;
        // Bringing a member in works only for rows without a role and does not depend on
        // Aenderbar.
        KannHolen = Vergebbar && !IstIch && zeile.Rolle == Systemrolle.Keine;
        // Empty when the viewer cannot assign roles at all, so HatGrund is false then.
        Grund = IstIch
            ? "Das bist du. Die eigene Stufe ändert niemand selbst."
            : Vergebbar && !Aenderbar ? "Steht auf deiner Stufe oder darüber." : "";
    }

    public bool IstIch { get; }
    public bool Aenderbar { get; }
    public bool KannHoch { get; }
    public bool KannRunter { get; }
    public bool KannHolen { get; }

    public bool HatRang => Rolle != Systemrolle.Keine;

    public string Grund { get; }
    public bool HatGrund => Grund.Length > 0;

    public string Hochtext => KannHoch ? "▲ " + Systemrollen.Name(Rolle + 1) : "";

    /// <summary>
    /// For a Supporter the step down means leaving the team, which RunterGefaehrlich flags
    /// separately.
    /// </summary>
    public string Runtertext => Rolle != Systemrolle.Supporter
        ? "▼ " + Systemrollen.Name(Rolle - 1)
        : "▼ Aus dem Team";

    public bool RunterGefaehrlich => KannRunter && Rolle == Systemrolle.Supporter;
    public bool RunterNormal => KannRunter && Rolle != Systemrolle.Supporter;

    public string Speditionszeile => Zeile.Spedition is { Length: > 0 } spedition ? spedition : "ohne Spedition";

    /// <summary>
    /// Zuletzt is read as UTC whatever its Kind, then shown in local time as day.month. hour:minute
    /// with no year.
    /// </summary>
    public string Onlinezeile => Zeile.Zuletzt is { } zuletzt
        ? $"online {DateTime.SpecifyKind(zuletzt, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}"
        : "";

    public bool HatOnlinezeile => Onlinezeile.Length > 0;

    public Systemrollenzeile Zeile { get; }
    public int UserId => Zeile.UserId;
    public string Name => Zeile.Name;
    public string AvatarUrl => Zeile.AvatarUrl;
    public Systemrolle Rolle => Zeile.Rolle;
    public string Rangname => Systemrollen.Name(Zeile.Rolle);

    public string Untertitel => Zeile.Spedition is { Length: > 0 } spedition
        ? $"{spedition} · Nummer {UserId}"
        : $"Ohne Spedition · Nummer {UserId}";

    public bool Vergebbar { get; }

    /// <summary>
    /// True only when the viewer can assign roles, no change is running and the picked rank differs
    /// from the current one.
    /// </summary>
    public bool KannSetzen => Vergebbar && !Laeuft && Wunsch != Rolle;

    public bool IstRueckstufung => Wunsch < Rolle;

    public string Infozeile => Zeile.Infozeile;
    public bool HatInfozeile => Infozeile.Length > 0;

    public bool Entfernt => Wunsch == Systemrolle.Keine;
    public bool Bleibt => !Entfernt;

    public string Rueckfragetext => Wunsch != Systemrolle.Keine
        ? $"{Name}: {Rangname} wird {Systemrollen.Name(Wunsch)}."
        : Name + " aus dem Team nehmen? Die Stufe wird auf Keine gesetzt. Das Adminpanel ist danach sofort zu. Das Konto selbst bleibt, wie es ist.";

    /// <summary>Welche Bereiche des Adminpanels mit dem gewünschten Rang dazukommen oder wegfallen.</summary>
    public string Bereichsaenderung
    {
        get
        {
            // Areas hidden for the current role but visible for the wished one; the second query
            // is the reverse, and both keep the order of Adminbereiche.Alle.
            var neu = Adminbereiche.Alle
                .Where(b => !Adminbereiche.Darf(Rolle, b.Bereich) && Adminbereiche.Darf(Wunsch, b.Bereich))
                .Select(b => b.Name)
                .ToList();
            var weg = Adminbereiche.Alle
                .Where(b => Adminbereiche.Darf(Rolle, b.Bereich) && !Adminbereiche.Darf(Wunsch, b.Bereich))
                .Select(b => b.Name)
                .ToList();
            var teile = new List<string>();
            if (neu.Count > 0) teile.Add("Neu sichtbar: " + string.Join(", ", neu) + ".");
            if (weg.Count > 0) teile.Add("Nicht mehr sichtbar: " + string.Join(", ", weg) + ".");
            // Yields an empty string when both lists are empty, for example when Wunsch equals
            // Rolle, which makes HatBereichsaenderung false.
            return string.Join(" ", teile);
        }
    }

    public bool HatBereichsaenderung => Bereichsaenderung.Length > 0;

    public string Bestaetigtext => Wunsch != Systemrolle.Keine ? "Ändern" : "Aus dem Team nehmen";
}

/// <summary>Eine Spalte je Stufe mit den Karten, die auf ihr stehen.</summary>
public sealed partial class Rangspalte : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Aufklapptext))]
    private bool _offen;

    public required Rangstufe Stufe { get; init; }

    public string Aufklapptext => Offen ? "Zuklappen" : "Was darf diese Stufe";

    /// <summary>
    /// Roles up to Supporter get no note about inheriting the steps below.
    /// </summary>
    public string Darfzeile => Stufe.Rolle <= Systemrolle.Supporter
        ? "Kommt dazu: " + string.Join(", ", Stufe.Neue) + "."
        : "Kommt dazu: " + string.Join(", ", Stufe.Neue) + ". Dazu alles der Stufen darunter.";

    public bool Leer => Karten.Count == 0;

    public bool IstSupervisor => Stufe.Rolle == Systemrolle.Supervisor;
    public bool IstSuperadmin => Stufe.Rolle == Systemrolle.Superadmin;
    public bool IstModerator => Stufe.Rolle == Systemrolle.Moderator;
    public bool IstSupporter => Stufe.Rolle == Systemrolle.Supporter;

    /// <summary>
    /// Replaces all cards; Leer is computed from Karten, so it has to be announced by hand after
    /// filling.
    /// </summary>
    public void Fuelle(IEnumerable<Systemrangkarte> karten)
    {
        Karten.Clear();
        foreach (var karte in karten) Karten.Add(karte);
        OnPropertyChanged(nameof(Leer));
    }

    public ObservableCollection<Systemrangkarte> Karten { get; } = new();
}

/// <summary>Eine Stufe der Rangleiter mit ihren Bereichen im Adminpanel.</summary>
public sealed class Rangstufe
{
    public required Systemrolle Rolle { get; init; }

    public required IReadOnlyList<string> Bereiche { get; init; }

    public string Name => Systemrollen.Name(Rolle);

    public string Stufe => $"Stufe {(int)Rolle}";

    public string Bereichszeile => Bereiche.Count != 0
        ? string.Join(" · ", Bereiche)
        : "Kein Zugang zum Adminpanel";

    public string Neuzeile => Rolle == Systemrolle.Keine
        ? "Kein Zugang zum Adminpanel"
        : Neue.Count != 0
            ? "Neu ab hier: " + string.Join(" · ", Neue)
            : "Nichts Neues gegenüber der Stufe darunter";

    /// <summary>Bereiche, die gegenüber der Stufe darunter dazukommen.</summary>
    public required IReadOnlyList<string> Neue { get; init; }
}

public static class Rangleiter
{
    /// <summary>Alle vergebbaren Stufen von unten nach oben.</summary>
    public static IReadOnlyList<Rangstufe> Alle()
    {
        // vorige holds the previous step's areas, so on the first step every area counts as new.
        var stufen = new List<Rangstufe>();
        IReadOnlyList<string> vorige = [];
        foreach (var rolle in Systemrollen.Vergebbar)
        {
            // Areas are sorted by the numeric value of their Bereich, so every step lists them in
            // the same order.
            var bereiche = Adminbereiche.Alle
                .Where(b => Adminbereiche.Darf(rolle, b.Bereich))
                .OrderBy(b => (int)b.Bereich)
                .Select(b => b.Name)
                .ToList();
            // Except drops anything the step below already had; an area the step below had but
            // this one lacks does not appear here.
            stufen.Add(new Rangstufe { Rolle = rolle, Bereiche = bereiche, Neue = bereiche.Except(vorige).ToList() });
            vorige = bereiche;
        }
        return stufen;
    }
}
