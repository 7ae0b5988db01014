/*
 * Shows one announcement in its own window. The constructor fills the level line, title, origin
 * line and body from the Ankuendigung. It then picks a single brush by level and applies it to the
 * level text, the dismiss button background and the frame border. FuelleText rebuilds the body
 * from the segments that Linkteile.Zerlege returns, and linked segments open through the shell.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Views;

public partial class Ankuendigungsfenster : Window
{
    public Ankuendigungsfenster(Ankuendigung ankuendigung)
    {
        InitializeComponent();
        Stufenzeile.Text = ankuendigung.Stufentext.ToUpperInvariant();
        Titelfeld.Text = ankuendigung.Titel;
        Herkunftszeile.Text = $"Vom {ankuendigung.Von}  ·  {ankuendigung.Laufzeit}  ·  {ankuendigung.Empfaenger}";
        FuelleText(ankuendigung.Text);

        // Warnung, Hinweis and Info each get their own resource brush. Any other level falls back
        // to the accent brush, so the switch always has a match.
        var stufenFarbe = ankuendigung.Stufe switch
        {
            Ankuendigungsstufe.Warnung => (Brush)FindResource("PsBrushDanger"),
            Ankuendigungsstufe.Hinweis => (Brush)FindResource("PsBrushPause"),
            Ankuendigungsstufe.Info => (Brush)FindResource("PsBrushFahrt"),
            _ => (Brush)FindResource("PsBrushAccent"),
        };
        Stufenzeile.Foreground = stufenFarbe;
        Ausblenden.Background = stufenFarbe;
        Rahmenschein.BorderBrush = stufenFarbe;
    }

    private void FuelleText(string text)
    {
        // Die eingebetteten Links sind klickbar; ein Kontextmenü macht den Text
        // mit einem Griff kopierbar.
        Textfeld.Inlines.Clear();
        foreach (var textteil in Linkteile.Zerlege(text))
        {
            // Segments without a Ziel become plain runs. Only segments with a target become
            // hyperlinks, and each shows its absolute URI as a tooltip.
            if (textteil.Ziel is not { } ziel)
            {
                Textfeld.Inlines.Add(new Run(textteil.Text));
                continue;
            }
            var verweis = new Hyperlink(new Run(textteil.Text)) { NavigateUri = ziel };
            verweis.Foreground = (Brush)FindResource("PsBrushAccent");
            verweis.Cursor = System.Windows.Input.Cursors.Hand;
            verweis.ToolTip = ziel.AbsoluteUri;
            verweis.RequestNavigate += (_, e) =>
            {
                // Die Windows-Shell reicht das Ziel an den Standardbrowser weiter.
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
                    {
                        UseShellExecute = true,
                    });
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // Kein Programm für dieses Ziel registriert; der Link bleibt ungeöffnet.
                }
                // The navigation is marked handled even when no program could open the target.
                e.Handled = true;
            };
            Textfeld.Inlines.Add(verweis);
        }

        var menuepunkt = new System.Windows.Controls.MenuItem { Header = "Text kopieren" };
        // This copies the whole text passed in, not the separate visible runs.
        menuepunkt.Click += (_, _) => Clipboard.SetText(text);
        Textfeld.ContextMenu = new System.Windows.Controls.ContextMenu { Items = { menuepunkt } };
    }

    private void AusblendenGeklickt(object sender, RoutedEventArgs e) => Close();
}
