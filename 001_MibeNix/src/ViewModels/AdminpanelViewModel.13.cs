/*
 * Holds the observable state of the admin panel: the selected section, the status and inbox data,
 * the overview and the event view. The CommunityToolkit generator turns each private field into a
 * public property. Each NotifyPropertyChangedFor attribute makes that property's setter also raise
 * change notifications for the properties derived from it, so bound views refresh together.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>Das Adminpanel: Bereichsauswahl, Bereichsinhalt, API und Ereignisse.</summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
   /// <summary>
   /// The selected section starts as Dashboard. Assigning a different section re-notifies Titel,
   /// Gesperrt, Sperrgrund and every Ist flag, so views bound to those flags switch in one step.
   /// Assigning the same section raises nothing, because the generated setter skips equal values.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Bereich))]
   [NotifyPropertyChangedFor(nameof(Titel))]
   [NotifyPropertyChangedFor(nameof(Bereichserklaerung))]
   [NotifyPropertyChangedFor(nameof(Gesperrt))]
   [NotifyPropertyChangedFor(nameof(Sperrgrund))]
   [NotifyPropertyChangedFor(nameof(IstDashboard))]
   [NotifyPropertyChangedFor(nameof(IstEreignisse))]
   [NotifyPropertyChangedFor(nameof(IstTickets))]
   [NotifyPropertyChangedFor(nameof(IstBenutzer))]
   [NotifyPropertyChangedFor(nameof(IstAntraege))]
   [NotifyPropertyChangedFor(nameof(IstSystemrollen))]
   [NotifyPropertyChangedFor(nameof(IstLage))]
   [NotifyPropertyChangedFor(nameof(IstAnkuendigungen))]
   [NotifyPropertyChangedFor(nameof(IstUmfragen))]
   [NotifyPropertyChangedFor(nameof(IstSpeditionen))]
   [NotifyPropertyChangedFor(nameof(IstBetaTester))]
   [NotifyPropertyChangedFor(nameof(IstFunktionen))]
   [NotifyPropertyChangedFor(nameof(IstAbos))]
   [NotifyPropertyChangedFor(nameof(IstFahrten))]
   [NotifyPropertyChangedFor(nameof(IstProduktschluessel))]
   [NotifyPropertyChangedFor(nameof(IstAuffaellig))]
   [NotifyPropertyChangedFor(nameof(IstBetrieb))]
   [NotifyPropertyChangedFor(nameof(IstUpdates))]
   [NotifyPropertyChangedFor(nameof(IstProtokoll))]
   [NotifyPropertyChangedFor(nameof(IstDatenbank))]
   [NotifyPropertyChangedFor(nameof(IstPlatzhalter))]
   private Adminbereich bereich = Adminbereich.Dashboard;

   /// <summary>
   /// Lage stays null until assigned, and ZeigeLage is re-notified whenever it changes.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(ZeigeLage))]
   private Lagebild? lage;

   /// <summary>
   /// Rangsuche starts empty, so it is never null.
   /// </summary>
   [ObservableProperty]
   private string rangsuche = string.Empty;

   /// <summary>
   /// Setting or clearing Rangrueckfrage re-notifies ZeigeRangrueckfrage.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(ZeigeRangrueckfrage))]
   private Systemrangkarte? rangrueckfrage;

   /// <summary>
   /// Changes here refresh Apizeile and ApiStoerung.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Apizeile))]
   [NotifyPropertyChangedFor(nameof(ApiStoerung))]
   private bool apiLaeuft;

   /// <summary>
   /// Only assigning a different list re-notifies Apizeile, InDerApp, Fahren and their Zeige flags.
   /// Changing the contents of the current list goes through no setter and raises nothing.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Apizeile))]
   [NotifyPropertyChangedFor(nameof(InDerApp))]
   [NotifyPropertyChangedFor(nameof(ZeigeInDerApp))]
   [NotifyPropertyChangedFor(nameof(Fahren))]
   [NotifyPropertyChangedFor(nameof(ZeigeFahren))]
   private Eingangsliste? eingangsliste;

   /// <summary>
   /// Eingangsstand drives Standzeile, Wartend, Eingangskarten and EingangLeer. Assigning the same
   /// DateTime value leaves those four properties unrefreshed.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Standzeile))]
   [NotifyPropertyChangedFor(nameof(Wartend))]
   [NotifyPropertyChangedFor(nameof(Eingangskarten))]
   [NotifyPropertyChangedFor(nameof(EingangLeer))]
   private DateTime eingangsstand;

   /// <summary>
   /// Uebersicht starts as a fresh instance rather than null, and replacing it re-notifies
   /// Uebersichtsgruppen.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Uebersichtsgruppen))]
   private Adminuebersicht uebersicht = new();

   /// <summary>
   /// Ereignislage stays null until assigned, and each change re-notifies ZeigeEreignisse.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(ZeigeEreignisse))]
   private Ereignislage? ereignislage;

   /// <summary>
   /// Ereignisfilter starts empty, and each change re-notifies HatEreignisfilter.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HatEreignisfilter))]
   private string ereignisfilter = string.Empty;

   /// <summary>
   /// Setting or clearing Ereignisdetail re-notifies EreignisschubladeOffen.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(EreignisschubladeOffen))]
   private Ereignisdetail? ereignisdetail;

   /// <summary>Die Notiz zum gewählten Ereignis.</summary>
   [ObservableProperty] private string ereignisnotiz = string.Empty;

   /// <summary>Suchtext der Treffersuche in der Rollenwahl.</summary>
   [ObservableProperty] private string suche = string.Empty;

   /// <summary>Ist die Trefferliste der Rollenwahl aufgeklappt?</summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(ZeigeTreffer))]
   private bool trefferOffen;

   /// <summary>Sind die Rechte aufgeklappt?</summary>
   [ObservableProperty] private bool rechteOffen;

   /// <summary>Die Rolle, die in der Rollenwahl gewählt ist.</summary>
   [ObservableProperty] private Rollenwahl? gewaehlteRolle;

   /// <summary>Begründung eines Rollenwechsels.</summary>
   [ObservableProperty] private string rollenwechselgrund = string.Empty;

   /// <summary>Betreff der mitzuschickenden Nachricht.</summary>
   [ObservableProperty] private string nachrichtTitel = string.Empty;

   /// <summary>Text der mitzuschickenden Nachricht.</summary>
   [ObservableProperty] private string nachrichtText = string.Empty;

}
