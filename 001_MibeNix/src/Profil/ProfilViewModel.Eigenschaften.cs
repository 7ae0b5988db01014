/*
 * Holds the observable state of the profile page's view model as partial properties; the
 * CommunityToolkit source generator supplies their bodies, which raise PropertyChanged when a
 * value changes. Many properties carry NotifyPropertyChangedFor attributes, so one change also
 * raises notifications for the named derived properties, such as KannVerlassen or AustrittBereit,
 * and bound views re-read them. Every string property starts empty and every bool starts false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Win32;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.ViewModels;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using QRCoder;

namespace MibeNix.Profil;

/// <summary>
/// ViewModel der Profilseite: Anzeigename, Firma, Steam-Verknüpfung, Einstellungen.
/// </summary>
public sealed partial class ProfilViewModel : ObservableObject, ISeitenabschied, IProfilseite
{
    [ObservableProperty]
    public partial string Anzeigename { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeNamensfeld))]
    public partial bool NamenAendern { get; set; } = false;

    [ObservableProperty]
    public partial string Wunschname { get; set; } = "";

    [ObservableProperty]
    public partial string SteamId { get; set; } = "";

    [ObservableProperty]
    public partial string? AvatarUrl { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatSpedition))]
    [NotifyPropertyChangedFor(nameof(KannVerlassen))]
    public partial string Spedition { get; set; } = "";

    [ObservableProperty]
    public partial string Rolle { get; set; } = "";

    /// <summary>
    /// A change in ownership re-raises both KannVerlassen and AustrittBereit, so whatever binds to
    /// the leave state is re-evaluated without a separate refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannVerlassen))]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
    public partial bool IstInhaber { get; set; } = false;
	

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
	public partial bool AustrittOffen { get; set; } = false;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
    public partial string Austrittsgrund { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
    public partial bool AustrittLaeuft { get; set; } = false;

    [ObservableProperty]
    public partial string Firmenname { get; set; } = "";

    [ObservableProperty]
    public partial string Firmenrolle { get; set; } = "";

    /// <summary>
    /// Notifies the same two derived properties as IstInhaber, so they are re-read both when
    /// loading starts and when it ends.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannVerlassen))]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
    public partial bool FirmaLaedt { get; set; } = false;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstSpeditionsreiter))]
    [NotifyPropertyChangedFor(nameof(IstBusreiter))]
    public partial Firmenart Firma { get; set; } = Firmenart.None;

    /// <summary>
    /// Five derived text properties depend on this flag, so toggling it updates all company-related
    /// wording in one step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Verlassentext))]
    [NotifyPropertyChangedFor(nameof(Austrittsfrage))]
    [NotifyPropertyChangedFor(nameof(Inhaberhinweis))]
    [NotifyPropertyChangedFor(nameof(Austrittshinweis))]
    [NotifyPropertyChangedFor(nameof(Firmenfeld))]
    public partial bool ImBusunternehmen { get; set; } = false;

    /// <summary>
    /// Nullable and null at start; setting or clearing it refreshes ZeigeZweiteFirma and
    /// ZweiteFirmaText together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeZweiteFirma))]
    [NotifyPropertyChangedFor(nameof(ZweiteFirmaText))]
    public partial Firmenart? FehlendeFirma { get; set; } = null;

    /// <summary>
    /// Without an initializer, Sprache starts at the enum's default value.
    /// </summary>
    [ObservableProperty]
    public partial Sprache Sprache { get; set; }

    [ObservableProperty]
    public partial bool Sprachausgabe
	{
        get; set;
    }

    /// <summary>
    /// Every assignment also raises Betreffvorschau and Tickettextzahl, keeping the preview and the
    /// count in step with the text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Betreffvorschau))]
    [NotifyPropertyChangedFor(nameof(Tickettextzahl))]
    public partial string Tickettext { get; set; } = "";

    [ObservableProperty]
    public partial string Meldung { get; set; } = "";

    [ObservableProperty]
    public partial string Fehler { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeTelemetriebericht))]
    public partial string Telemetriebericht { get; set; } = "";

    /// <summary>
    /// Only TelemetrieBereit is re-raised here; Telemetriebericht drives ZeigeTelemetriebericht
    /// separately.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TelemetrieBereit))]
    public partial bool TelemetrieLaeuft { get; set; } = false;
}
