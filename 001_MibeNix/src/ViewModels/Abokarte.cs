using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using Abozeile = MibeNix.Services.ApiClient.Abozeile;
using Aboereignis = MibeNix.Services.ApiClient.Aboereignis;

namespace MibeNix.ViewModels;

/// <summary>
/// Ein Abo, eine Karte: links der Mensch, rechts die Zahlen.
///
/// Die Zeile vom Server ist nur Rohmaterial. Wie ein Abo gerade dasteht,
/// rechnet <see cref="Overlayaboregeln"/> aus. Diese Karte zählt die Tage
/// vom selben Stand aus und zeigt nur an.
/// <para>
/// Datumszahlen kommen als UTC und werden für die Anzeige in Ortszeit umgerechnet.
/// </para>
/// </summary>
public sealed class Abokarte
{
    /// <summary>Ab hier zeigt die Karte, dass das Ende naht.</summary>
    public const int Warntage = 7;

    public Abokarte(Abozeile zeile, bool darf, DateTime jetzt)
    {
        Zeile = zeile;
        Darf = darf;

        // The status is worked out from the same instant passed in as now, so the status and the
        // day counts below never disagree about where the plan stands.
        Overlay = (OverlayAboStatus)Overlayaboregeln.Wirksam(zeile.OverlayStatus, zeile.OverlayProbeBisAm,
            zeile.OverlayGueltigBisAm, jetzt);

        // Bis wann die Karte die Tage zählt: eine Probe bis zum Probeende, ein
        // gekauftes Abo bis zu seinem Ende, ein abgelaufenes zeigt, wann es endete.
        Ende = Overlay switch
        {
            OverlayAboStatus.Aktiv => zeile.OverlayGueltigBisAm,
            OverlayAboStatus.Probe => zeile.OverlayProbeBisAm,
            OverlayAboStatus.Abgelaufen => zeile.OverlayGueltigBisAm ?? zeile.OverlayProbeBisAm,
            _ => null,
        };

        // Rounds up, so any part of a day counts as a whole one: an end 30 hours from now shows 2
        // days, and 1 hour shows 1. An end at or before now gives 0, never a negative count.
        RestTage = Ende is { } ende && ende > jetzt
            ? (int)Math.Ceiling((ende - jetzt).TotalDays)
            : 0;

        // Was von der Handyprobe noch frei ist. Ist das Handy gekauft, zählt keine Probe mehr.
        Handyprobetage = zeile.HandyGekauftAm is null
            && zeile.HandyProbeBisAm is { } handyprobe && handyprobe > jetzt
            ? (int)Math.Ceiling((handyprobe - jetzt).TotalDays)
            : 0;
    }

    public Abozeile Zeile { get; }

    /// <summary>Ob der Admin die Knöpfe hier hat, rechnet der Server vor.</summary>
    public bool Darf { get; }

    public OverlayAboStatus Overlay { get; }

    public DateTime? Ende { get; }
    public int RestTage { get; }
    public int Handyprobetage { get; }

    public int UserId => Zeile.UserId;
    public string Name => Zeile.Wer;

    // Fünf Kästchen, immer eines voll.
    public bool IstAktiv => Overlay == OverlayAboStatus.Aktiv;
    public bool IstProbe => Overlay == OverlayAboStatus.Probe;
    public bool IstWartet => Overlay == OverlayAboStatus.Wartet;
    public bool IstAbgelaufen => Overlay == OverlayAboStatus.Abgelaufen;
    public bool IstOhneAbo => Overlay == OverlayAboStatus.KeinAbo;

    /// <summary>
    /// The order does not matter, because exactly one of the five flags above is true for any
    /// status.
    /// </summary>
    public string Overlaytext => IstAktiv ? "Aktiv"
        : IstProbe ? "Probezeit"
        : IstWartet ? "Schlüssel nicht eingelöst"
        : IstAbgelaufen ? "Abgelaufen"
        : "Kein Abo";

    public bool OverlayGruen => IstAktiv;
    public bool OverlayCyan => IstProbe;
    public bool OverlayGelb => IstWartet;
    public bool OverlayGrau => IstAbgelaufen || IstOhneAbo;

    /// <summary>Probe oder Abo vor dem Aus, das ist das, was der Filter "Bald" sucht.</summary>
    public bool LaeuftBald => (IstAktiv || IstProbe) && Ende is not null && RestTage <= Warntage;

    /// <summary>
    /// Stored dates carry no kind, so they are marked as UTC first; without that, ToLocalTime would
    /// treat an unspecified value as UTC anyway, but a local one would not be shifted at all.
    /// </summary>
    private string Endetext => Ende is { } ende
        ? $"{DateTime.SpecifyKind(ende, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}"
        : "";

    public string Resttext => (IstAktiv || IstProbe) && Ende is not null
            ? $"bis {Endetext}, noch {RestTage} {(RestTage == 1 ? "Tag" : "Tage")}"
        : IstAbgelaufen && Ende is not null ? "seit " + Endetext + " vorbei"
        : IstWartet ? "bezahlt, wartet auf Einlösung"
        : "";

    public bool HatResttext => Resttext.Length > 0;
    /// <summary>
    /// Yellow and normal exclude each other, and both stay off when there is no remaining text, so
    /// at most one style applies.
    /// </summary>
    public bool RestGelb => HatResttext && LaeuftBald;
    public bool RestNormal => HatResttext && !LaeuftBald;

    // Wo das Handy gerade steht. Fünf Zustände, je einer leuchtet.
    public string Handyart => Zeile.HandyGekauftAm is not null ? "gekauft"
        : Handyprobetage > 0 ? "probe"
        : Zeile.HandyZahlstatus == 0 ? "offen"
        : Zeile.HandyZahlstatus == 2 ? "fehler"
        : "kein";

    public string Handytext
    {
        get
        {
            var text = Handyart switch
            {
                "gekauft" => "Gekauft",
                "probe" => "Probe",
                "offen" => "Zahlung offen",
                "fehler" => "Zahlung fehlgeschlagen",
                _ => "Nicht gekauft",
            };
            // Der Zahlweg steht dahinter, wenn einer bekannt ist.
            return Handyart != "kein" && Zeile.HandyWeg.Length > 0
                ? $"{text} · {Zeile.HandyWeg}"
                : text;
        }
    }

    public bool HandyGruen => Handyart == "gekauft";
    public bool HandyCyan => Handyart == "probe";
    public bool HandyGelb => Handyart == "offen";
    public bool HandyRot => Handyart == "fehler";
    public bool HandyGrau => Handyart == "kein";
    public bool HandyInProbe => Handyart == "probe";

    /// <summary>Die Handyzahlung ist offen oder fehlgeschlagen.</summary>
    public bool ZahlungHaengt => Handyart is "offen" or "fehler";

    /// <summary>
    /// Only meaningful while the phone is in trial; at 0 days it would read as zero days left.
    /// </summary>
    public string Handyprobetext => Handyprobetage == 1
        ? "noch 1 Tag Probe"
        : $"noch {Handyprobetage} Tage Probe";

    // Wann er zuletzt da war, in Ortszeit.
    public string Zuletzttext => Zeile.Zuletzt is { } zuletzt
        ? $"{DateTime.SpecifyKind(zuletzt, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}"
        : "";

    /// <summary>
    /// Extending needs only the right, so it is offered even to a card with no plan at all, unlike
    /// resetting.
    /// </summary>
    public bool KannVerlaengern => Darf;

    /// <summary>Nur mit Recht und nur, wenn es ein Abo gibt.</summary>
    public bool KannZuruecksetzen => Darf && !IstOhneAbo;

    /// <summary>
    /// Die Suche der Abokarte: nach dem Namen oder einer ganzen Zahlungsid.
    /// </summary>
    public bool Findet(string suche)
    {
        // An empty search matches every card, so clearing the box shows the full list again.
        if (suche.Length == 0)
            return true;

        // Eine Zahlungsid zählt nur ganz, nicht als Teilstück.
        return Name.Contains(suche, StringComparison.OrdinalIgnoreCase)
            || Zeile.Zahlungsids.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Any(kennung => string.Equals(kennung, suche, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Kästchen des Filters, dieselben, auf die die Zeilen oben hören.</summary>
    public bool PasstZu(string filter) => filter switch
    {
        "bald" => LaeuftBald,
        // Probe im Abo oder beim Handy.
        "probe" => IstProbe || HandyInProbe,
        // Handyzahlung offen oder fehlgeschlagen.
        "geld" => ZahlungHaengt,
        "wartet" => IstWartet,
        _ => true,
    };
}

/// <summary>
/// Ein Eintrag im Verlauf eines Abos.
/// </summary>
public sealed partial class Aboschritt : ObservableObject
{
    public Aboschritt(Aboereignis ereignis, string gezeigteIp)
    {
        Ereignis = ereignis;
        // A shown address passed in wins over the mask; with neither, the text is empty rather
        // than null, because the bound property is a non-nullable string.
        _iptext = gezeigteIp ?? ereignis.IpMaske ?? "";
        // The address counts as hidden exactly when no full address was passed in, even though the
        // mask may already be showing.
        _ipVersteckt = gezeigteIp is null;
    }

    public Aboereignis Ereignis { get; }

    public string Zeittext => $"{DateTime.SpecifyKind(Ereignis.Zeitpunkt, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}";

    public string Artname => Ereignis.Art switch
    {
        "kauf" => "Kauf",
        "zust" => "Zustimmung",
        "offen" => "Zahlung offen",
        "fehler" => "Fehlgeschlagen",
        _ => "Team",
    };

    public bool ChipGruen => Ereignis.Art == "kauf";
    public bool ChipCyan => Ereignis.Art == "zust";
    public bool ChipGelb => Ereignis.Art == "offen";
    public bool ChipRot => Ereignis.Art == "fehler";
    public bool ChipLila => Ereignis.Art == "team";

    public string Text => Ereignis.Text;
    public string Zahlungsid => Ereignis.Zahlungsid ?? "";
    public bool HatZahlungsid => Zahlungsid.Length > 0;

    /// <summary>
    /// Both parts are needed to ask for the full address, so an entry missing either one offers no
    /// button to show it.
    /// </summary>
    public bool HatIp => Ereignis.IpId is not null && Ereignis.IpQuelle is not null;
    /// <summary>
    /// This key is only meaningful when HatIp is true; otherwise one side of the colon is empty.
    /// </summary>
    public string Ipschluessel => $"{Ereignis.IpQuelle}:{Ereignis.IpId}";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannIpZeigen))]
    private bool _ipVersteckt;

    [ObservableProperty]
    private string _iptext;

    /// <summary>
    /// The button goes away once the address has been shown, because setting IpVersteckt to false
    /// also raises a change for this property.
    /// </summary>
    public bool KannIpZeigen => HatIp && IpVersteckt;
}
