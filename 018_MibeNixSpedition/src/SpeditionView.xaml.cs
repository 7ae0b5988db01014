using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using MibeNix.Bausteine;

namespace MibeNix.Spedition;

/// <summary>
/// Der Sperrbildschirm der Spedition.
/// </summary>
public partial class SpeditionView
{
    /// <summary>
    /// A click within 250 ms after the name popup closes counts as the click that closed it.
    /// </summary>
    private static readonly TimeSpan Klicksperre = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// MinValue means the very first click is never blocked.
    /// </summary>
    private DateTime _zuletztZu = DateTime.MinValue;

    public SpeditionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// UTC is used so a change of clock time zone cannot skew the interval.
    /// </summary>
    private void AufNamensfeldZu(object? sender, EventArgs e) => _zuletztZu = DateTime.UtcNow;

    private void AufLogoknopf(object sender, RoutedEventArgs e)
    {
        // Without the expected view model the button does nothing.
        if (DataContext is not SpeditionViewModel model) return;
        var ort = new OpenFileDialog
        {
            Title = "Logo der Spedition wählen",
            Filter = "Bilder|*.png;*.jpg;*.jpeg",
            CheckFileExists = true,
        };
        if (ort.ShowDialog() != true) return;
        try
        {
            // Das Bild wird verkleinert, ehe es hochgeladen wird.
            model.LadeLogoHochCommand.Execute(Logovorbereitung.Verkleinere(ort.FileName));
        }
        catch (Exception ex) when (
            ex is NotSupportedException or FormatException or IOException
                or UnauthorizedAccessException or ArgumentException or ExternalException)
        {
            model.Logofehler = "Das Bild ließ sich nicht öffnen. Bitte ein PNG oder JPG nehmen.";
        }
    }

    // Hat sich das Namensfeld gerade erst geschlossen, gehört der Klick noch
    // zum Zuklappen; dann öffnet der Knopf es nicht sofort wieder.
    private void AufNamensknopf(object sender, RoutedEventArgs e)
    {
        if (DataContext is not SpeditionViewModel model) return;
        // Within the lock interval the result is always false, so the click only closes the popup
        // and never reopens it.
        model.NamensantragOffen = DateTime.UtcNow - _zuletztZu >= Klicksperre
                                  && !model.NamensantragOffen;
    }
}
