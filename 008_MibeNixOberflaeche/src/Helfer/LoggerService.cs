using System.Diagnostics;

namespace MibeNix.Oberflaeche.Helfer;

/// <summary>Schreibt eine Zeile ins Protokoll; Fehler als Fehlerzeile.</summary>
public static class LoggerService
{
    public static void Schreiben(string text, bool fehler = false)
    {
        if (fehler)
            Trace.TraceError(text);
        else
            Trace.TraceInformation(text);
    }
}
