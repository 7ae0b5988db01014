using System;
using System.IO;
using Avalonia.Media.Imaging;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Lädt Bilder aus dem Assets-Ordner neben dem Programm. Fehlt ein Bild oder lässt es sich nicht
/// lesen, kommt null zurück.
/// </summary>
public static class Bilddatei
{
    /// <summary>Wo der Ordner im fertigen Programm liegt: neben der ausführbaren Datei, unter Assets.</summary>
    public static string Pfad(string ordner, string name) =>
        Path.Combine(AppContext.BaseDirectory, "Assets", ordner, name + ".png");

    public static Bitmap? Lade(string ordner, string name)
    {
        var pfad = Pfad(ordner, name);
        // A missing file gives null without an exception.
        if (!File.Exists(pfad))
        {
            return null;
        }
        try
        {
            return new Bitmap(pfad);
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }
    }
}
