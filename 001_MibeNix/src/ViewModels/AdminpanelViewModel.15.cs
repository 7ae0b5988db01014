/*
 * Holds bindable admin-panel state as observable partial properties, whose implementations the
 * CommunityToolkit.Mvvm source generator writes. A generated setter skips equal values; otherwise
 * it stores the value and raises PropertyChanged for the property itself. Each
 * NotifyPropertyChangedFor then raises PropertyChanged for the named derived property, so bindings
 * to that derived value refresh too. The state covers rejecting a Namensantrag, a stepped
 * Ankuendigung editor with recipients, checks and date and time fields, a chosen CompanySummary,
 * and a dialog for a new survey.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel (IApiClient? apiClient) : ObservableObject
{

    /// <summary>
    /// Setting the request to reject also refreshes ZeigeAblehnung.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAblehnung))]
    public partial Namensantrag AbzulehnenderAntrag {get; set;}
    /// <summary>
    /// Toggling the archive refreshes both view flags and the empty-list text together, so they
    /// switch in the same update.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstAnkuendigungsarchiv))]
    [NotifyPropertyChangedFor(nameof(IstAktiveAnkuendigungen))]
    [NotifyPropertyChangedFor(nameof(Ankuendigungsleertext))]
    public partial bool AnkuendigungsarchivOffen {get; set;}
    [ObservableProperty]
    public partial bool AnkuendigungenLeer {get; set;} = false;

    /// <summary>
    /// The initializer null! only silences the nullable warning; the value is null at runtime until
    /// something assigns it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ankuendigungsformtitel))]
    [NotifyPropertyChangedFor(nameof(Ankuendigungsknopf))]
    [NotifyPropertyChangedFor(nameof(BearbeitetAnkuendigung))]
    public partial Ankuendigung AnkuendigungInBearbeitung {get; set;} = null!;


    /// <summary>
    /// One step counter drives the four per-step flags and the back, forward and preview flags, so
    /// changing it is enough to move the editor.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ankuendigungsschritte))]
    [NotifyPropertyChangedFor(nameof(IstAnkuendigungsschritt1))]
    [NotifyPropertyChangedFor(nameof(IstAnkuendigungsschritt2))]
    [NotifyPropertyChangedFor(nameof(IstAnkuendigungsschritt3))]
    [NotifyPropertyChangedFor(nameof(IstAnkuendigungsschritt4))]
    [NotifyPropertyChangedFor(nameof(HatAnkuendigungZurueck))]
    [NotifyPropertyChangedFor(nameof(HatAnkuendigungWeiter))]
    [NotifyPropertyChangedFor(nameof(ZeigtAnkuendigungsvorschau))]
    public partial int Ankuendigungsschritt {get; set;}
    /// <summary>
    /// The MemberNotNull on a setter tells nullable analysis that the property is non-null once
    /// assigned. Code that calls the setter can therefore satisfy the non-nullable type without a
    /// warning.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ankuendigungsempfaengerkarten))]
    public partial Ankuendigungsempfaenger Ankuendigungsempfaengerzahlen {get; [MemberNotNull(nameof(Ankuendigungsempfaengerzahlen))] set;} = null!;


    /// <summary>
    /// No initializer is given, so the property holds null until its setter runs.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ankuendigungsempfaengerkarten))]
    [NotifyPropertyChangedFor(nameof(IstAnkuendigungFuerSpedition))]
    public partial string Ankuendigungsempfaengerart {get; [MemberNotNull(nameof(Ankuendigungsempfaengerart))] set;}
    [ObservableProperty]
    public partial string Ankuendigungszusammenfassung {get; [MemberNotNull(nameof(Ankuendigungszusammenfassung))] set;}
    /// <summary>
    /// Both HatAnkuendigungspruefung and AnkuendigungOhnePruefung are refreshed, keeping the two
    /// opposite flags in step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatAnkuendigungspruefung))]
    [NotifyPropertyChangedFor(nameof(AnkuendigungOhnePruefung))]
    public partial string Ankuendigungspruefung { get; [MemberNotNull(nameof(Ankuendigungspruefung))] set; }
    /// <summary>
    /// Title and text each refresh their own counter on every accepted change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ankuendigungstitelzaehler))]
    public partial string NeueAnkuendigungTitel {get; [MemberNotNull(nameof(NeueAnkuendigungTitel))] set;}
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ankuendigungstextzaehler))]
    public partial string NeueAnkuendigungText {get; [MemberNotNull(nameof(NeueAnkuendigungText))] set;}
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Ankuendigungsarten))]
    public partial Ankuendigungsstufe NeueAnkuendigungStufe {get; set;} = Ankuendigungsstufe.Information;
    /// <summary>
    /// Start and end are kept as separate date and time strings.
    /// </summary>
    [ObservableProperty]
    public partial string NeueAnkuendigungAbDatum { get; [MemberNotNull(nameof(NeueAnkuendigungAbDatum))] set;} = null!;
    [ObservableProperty]
    public partial string NeueAnkuendigungAbUhrzeit { get; [MemberNotNull(nameof(NeueAnkuendigungAbUhrzeit))] set; } = null!;

    [ObservableProperty]
    public partial string NeueAnkuendigungBisDatum { get; [MemberNotNull(nameof(NeueAnkuendigungBisDatum))] set; } = null!;
    [ObservableProperty]
    public partial string NeueAnkuendigungBisUhrzeit { get; [MemberNotNull(nameof(NeueAnkuendigungBisUhrzeit))] set; } = null!;

    [ObservableProperty]
    public partial string SpeditionSuchtext { get; [MemberNotNull(nameof(SpeditionSuchtext))] set; }

    /// <summary>
    /// Changing the selection refreshes both the selected and the none-selected flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatGewaehlteSpedition))]
    [NotifyPropertyChangedFor(nameof(KeineSpeditionGewaehlt))]
    public partial CompanySummary GewaehlteSpedition {get; set;} = null!;

    [ObservableProperty]
    public partial Umfragezeile GewaehlteUmfrage {get; set;} = null!;
    /// <summary>
    /// ZeigeUmfragedialog is refreshed whenever this flag flips.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeUmfragedialog))]
    public partial bool ZeigeNeueUmfrage { get; set; } = false;
    [ObservableProperty]
    public partial string NeueUmfrageTitel { get; [MemberNotNull(nameof(NeueUmfrageTitel))] set; } = null!;
    [ObservableProperty]
    public partial string NeueUmfrageEinleitung { get; [MemberNotNull(nameof(NeueUmfrageEinleitung))] set; } = null!;

}
