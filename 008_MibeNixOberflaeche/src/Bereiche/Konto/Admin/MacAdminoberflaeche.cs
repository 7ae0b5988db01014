/*
 * Avalonia implementation of the admin interface that sends clipboard copies, save-location
 * prompts and yes/no questions through the window assigned to Fenster. While no window is set,
 * each operation does nothing and returns null or false, so Fenster must be assigned before these
 * calls take effect.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using MibeNix.ViewModels;


namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;


/// <summary>
/// Verbindet die Einstellungen mit Fenstern, Zwischenablage und Dateien.
/// </summary>
public sealed class MacAdminoberflaeche : IAdminoberflaeche
{
    public Window? Fenster { get; set; }


    /// <summary>Kopiert den Text in die Zwischenablage des Macs.</summary>
    public async Task KopiereAsync(string text)
    {
        // If there is no window or it offers no clipboard, the text is dropped without an error.
        IClipboard? zwischenablage = Fenster?.Clipboard;
        if (zwischenablage is not null)
        {
            await zwischenablage.SetTextAsync(text);
        }
    }


    /// <summary>Fragt, wo etwas gespeichert werden soll.</summary>
    public async Task<string?> SpeicherortAsync(string vorschlag, string art, string endung)
    {
        if (Fenster == null)
        {
            return null;
        }

        IStorageProvider dateien = Fenster.StorageProvider;
        // The single file type limits the picker to the given extension, so endung "csv" gives the
        // pattern "*.csv".
        FilePickerSaveOptions optionen = new()
        {
            SuggestedFileName = vorschlag,
            DefaultExtension = endung,
            FileTypeChoices =
            [
                new FilePickerFileType(art) { Patterns = ["*." + endung] }
            ]
        };
        IStorageFile? ziel = await dateien.SaveFilePickerAsync(optionen);
        // Null when the user cancels or the chosen file has no local path.
        return ziel?.TryGetLocalPath();
    }


    /// <summary>Stellt eine Rückfrage und liefert die Antwort.</summary>
    public async Task<bool> FrageAsync(string titel, string text)
    {
        if (Fenster == null)
        {
            return false;
        }

        Rueckfragefenster rueckfrage = new(titel, text);
        // Shows the prompt modally over Fenster and returns the bool the dialog closes with.
        return await rueckfrage.ShowDialog<bool>(Fenster);
    }
}
