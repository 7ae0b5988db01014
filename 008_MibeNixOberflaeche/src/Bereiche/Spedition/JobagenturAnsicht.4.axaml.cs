using Avalonia.Controls;
using Avalonia.Interactivity;
using MibeNix.Oberflaeche.Fenster;
using MibeNix.Oberflaeche.Ressourcen;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht : UserControl
{
   /// <summary>
   ///   Initialisiert eine neue instanz der Jobagentur-Ansicht
   /// </summary>
   public JobagenturAnsicht()
   { InitializeComponent(); }

   /// <summary>
   ///   Oeffnet den Laufzettel des gewaehlten Jobkachel im Fenster als Jobkarte
   /// </summary>
   private void Karte_Anklickern(object? absender, RoutedEventArgs e)
   {
      // Both the view's own view model and a control as sender are needed; without either the
      // click cannot reach the open command, so it is ignored.
      if ( DataContext is not JobagenturViewModel ansicht || absender is not Control schild )
      {
         return;
      }
      if ( schild.DataContext is Jobtechnik jobtechnik )
      { ansicht.LaufzettelOeffnen.Execute(jobtechnik); }
   }

   /// <summary>
   ///   Oeffnet nach dem Aufbauen der Oberflaeche die Jobkarte, die ausserhalb der Ansichtskette erstellt wurde (gesetzt von der Fensterverwaltung vor dem Anzeigen)
   /// </summary>
   protected override void OnLoaded(RoutedEventArgs e)
   {
      // Base loading runs first so the control is attached and its top level and resources can be
      // found.
      base.OnLoaded(e);

      Control? ursprung = TopLevel.GetTopLevel(this);
      // Only when the host window carries a pending job and no agency view model is set yet; the
      // job is cleared first so a later load does not reopen it.
      if ( ursprung is Fensterhalter { UmgebungVM.Job: { } job } fenster && ursprung.DataContext is not JobagenturViewModel )
      {
         fenster.UmgebungVM.Job = null;
         ursprung.DataContext  = new JobagenturViewModel(this.FindResource(RessourcenSchluessel.Geraetemaus) as Geraetemaus);
         (ursprung.DataContext as JobagenturViewModel)?.LaufzettelOeffnen.Execute(job);
      }
   }
}
