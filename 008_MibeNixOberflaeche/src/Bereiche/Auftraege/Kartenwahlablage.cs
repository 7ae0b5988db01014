/*
 * Keeps one text value, the card choice, in a file inside the session storage folder, read and
 * written through a single property. I/O and access-rights failures are traced as warnings instead
 * of thrown.
 */
using System.IO;
using System.Diagnostics;
using MibeNix.Oberflaeche.Dienste;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public sealed class Kartenwahlablage : MibeNix.Services.IKartenwahlablage
{
    private readonly string _pfad = Path.Combine(Sitzungsablage.Ordner(), "kartenwahl.txt");

    public string? Kartenwahl
    {
        get
        {
            try
            {
                // A missing file reads as null.
                return File.Exists(_pfad) ? File.ReadAllText(_pfad) : null;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Trace.TraceWarning("Kartenwahl nicht lesbar: " + ex.Message);
                return null;
            }
        }

        set
        {
            try
            {
                // The folder is created before writing because WriteAllText fails when the
                // directory does not exist.
                Directory.CreateDirectory(Sitzungsablage.Ordner());
                // Null is written as an empty file, so it reads back as an empty string, not null.
                File.WriteAllText(_pfad, value ?? "");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Trace.TraceWarning("Kartenwahl nicht gespeichert: " + ex.Message);
            }
        }
    }
}
