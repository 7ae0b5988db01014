using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionsausweisAnsicht : UserControl
{
    // Zeit des zuletzt beendeten Klicks aufs Namensfeld. Das Flyout wird zuerst
    // zugeklappt (der Klick draußen), dann läuft der Klick am Knopf noch ein: ohne
    // diesen Zeitstempel ließe sich das Flyout gar nicht mehr schließen.
    private static readonly TimeSpan Klicksperre = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Starting at MinValue makes the first click's difference far above 250 ms, so the first press
    /// can always open the panel.
    /// </summary>
    private DateTime _zuletztZu = DateTime.MinValue;

    public SpeditionsausweisAnsicht()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Das Feld ist zu, auch wenn ein Klick daneben es geschlossen hat: sonst bliebe der Antrag offen, und das Feld
    /// ginge mit dem alten Namen wieder auf, sobald die Seite neu meldet.
    /// </summary>
    private void AufNamensfeldZu(object? sender, EventArgs e)
    {
        _zuletztZu = DateTime.UtcNow;
        if (DataContext is SpeditionViewModel modell) modell.NamensantragOffen = false;
    }

    /// <summary>
    /// This is an async void handler, so exception types outside the filter escape unhandled.
    /// </summary>
    private async void AufLogoknopf(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SpeditionViewModel modell || TopLevel.GetTopLevel(this) is not { } fenster)
        {
            return;
        }

        IStorageProvider anbieter = fenster.StorageProvider;
        FilePickerOpenOptions optionen = new()
        {
            Title = Uebersetzung.Text("Logo der Spedition wählen"),
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(Uebersetzung.Text("Bilder")) { Patterns = ["*.png", "*.jpg", "*.jpeg"] }]
        };

        IStorageFile? gewaehlt = (await anbieter.OpenFilePickerAsync(optionen)).FirstOrDefault();
        // A file with no local path is treated like a cancelled picker and ignored.
        string? pfad = gewaehlt?.TryGetLocalPath();
        if (pfad is null)
        {
            return;
        }

        try
        {
            // Shrinking runs before the command. A failure to read the image therefore reaches the
            // filter below and never starts an upload.
            modell.LadeLogoHochCommand.Execute(Logovorbereitung.Verkleinere(pfad));
        }
        catch (Exception ex) when (ex is NotSupportedException or FormatException or IOException or UnauthorizedAccessException or ArgumentException or InvalidOperationException)
        {
            // Das eingelesene Verkleinern erkennt ein Bild, das sich gar nicht lesen ließ.
            modell.Logofehler = Uebersetzung.Text("Das Bild ließ sich nicht öffnen. Bitte ein PNG oder JPG nehmen.");
        }
    }

    /// <summary>
    /// Toggles the name-change panel, but forces it closed when the flyout closed less than 250 ms
    /// ago. For example, if it closed at t and the button click arrives at t+100 ms, the result is
    /// false and the panel is not reopened.
    /// </summary>
    private void AufNamensknopf(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SpeditionViewModel modell)
        {
            return;
        }

        // Wer gerade am Namensfeld editiert (Antrag noch offen), schließt den Kasten mit dem
        // Knopf. Liegt das letzte Zuklappen (durch diesen Klick selbst) noch im Piks, bleibt
        // es zu; das gibt den Haken wieder frei, ohne Editiermodus daneben aufzumachen.
        modell.NamensantragOffen = (DateTime.UtcNow - _zuletztZu >= Klicksperre) && !modell.NamensantragOffen;
    }
}
