using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Views;

/// <summary>
/// Eine angeheftete Ankündigung gross und mit der vollen Stufe vorlesen.
/// </summary>
public partial class Ankuendigungsfenster : Window
{
   public Ankuendigungsfenster()
   {
      InitializeComponent();
   }

   /// <summary>
   /// Chains to this() so the named controls exist before they are filled.
   /// </summary>
   public Ankuendigungsfenster(Ankuendigung ankuendigung) : this()
   {
      Stufenzeile.Text = ankuendigung.Stufentext.ToUpperInvariant();
      Titelfeld.Text = ankuendigung.Titel;
      Herkunftszeile.Text = Uebersetzung.Text("Vom {0}  ·  {1}  ·  {2}", ankuendigung.Von, ankuendigung.Laufzeit, ankuendigung.Empfaenger);

      FuelleText(ankuendigung.Text);

      // Any level not listed gets the accent brush. One brush colours the level line, the button
      // and the frame alike.
      IBrush stufe = Pinsel(ankuendigung.Stufe switch { Ankuendigungsstufe.Dringend => "PsBrushDanger", Ankuendigungsstufe.Warnung => "PsBrushPause", Ankuendigungsstufe.Wichtig => "PsBrushFahrt", _ => "PsBrushAccent" });
      Stufenzeile.Foreground = stufe;
      Ausblenden.Background = stufe;
      Rahmenschein.BorderBrush = stufe;
   }

   /// <summary>
   /// Falls back to cyan when there is no application, the key is missing, or the resource is not a
   /// brush.
   /// </summary>
   private static IBrush Pinsel(string name) => Application.Current?.TryGetResource(name, null, out object? wert) == true && wert is IBrush pinsel ? pinsel : Brushes.Cyan;

   /// <summary>
   ///    Baut den Text mit anklickbaren Webadressen und einem Kopieren-Eintrag im Kontextmenue.
   /// </summary>
   private void FuelleText(string text)
   {
      // Inlines can be null. Clearing stops repeated calls from appending the text twice.
      Textfeld.Inlines ??= new InlineCollection();
      Textfeld.Inlines.Clear();
      foreach (Textteil teil in Linkteile.Zerlege(text))
         if (teil.Ziel is not { } ziel)
            Textfeld.Inlines.Add(new Run(teil.Text));
         else
         {
            TextBlock link = new() { Text = teil.Text, Foreground = Pinsel("PsBrushAccent"), TextDecorations = TextDecorations.Underline, Cursor = new Cursor(StandardCursorType.Hand) };
            ToolTip.SetTip(link, ziel.AbsoluteUri);
            // The address goes to "open" as a single argument with no shell, so its characters are
            // never parsed as a command line. Marking the press handled keeps it from also
            // starting a selection in the surrounding text. Without "open" the link stays unopened.
            link.PointerPressed += (_, e) => { try { Process.Start(new ProcessStartInfo("open", new[] { ziel.AbsoluteUri }) { UseShellExecute = false }); } catch (System.ComponentModel.Win32Exception) { } e.Handled = true; };
            Textfeld.Inlines.Add(new InlineUIContainer(link));
         }

      MenuItem kopieren = new() { Header = Uebersetzung.Text("Text kopieren") };
      // Copies the unsplit text. Without a clipboard the click does nothing.
      kopieren.Click += async (_, _) => { if (Clipboard is { } zwischenablage) await zwischenablage.SetTextAsync(text); };
      Textfeld.ContextMenu = new ContextMenu { Items = { kopieren } };
   }

   private void AufAusblenden(object? sender, RoutedEventArgs e) => Close();
}
