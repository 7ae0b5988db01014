using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;

namespace MibeNix.Services;

/// <summary>
/// Startet ein Programm mit den Rechten des angemeldeten Benutzers. Läuft dieses Programm als
/// Administrator, erbte ein direkt gestartetes Programm diese erhöhten Rechte.
/// </summary>
public static class Normalstart
{
    public static bool Erhoeht
    {
        get
        {
            try
            {
                using var identitaet = WindowsIdentity.GetCurrent();
                return new WindowsPrincipal(identitaet).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                // If the identity cannot be queried, the process counts as not elevated and the
                // program is started directly.
                return false;
            }
        }
    }

    /// <param name="ziel">Die Programmdatei, die gestartet wird.</param>
    /// <param name="ordner">Das Arbeitsverzeichnis des neuen Prozesses beim direkten Start.</param>
    public static void Oeffne(string ziel, string? ordner = null)
    {
        // The Explorer route is only used when elevated. If it fails, the direct start runs and
        // the program inherits the elevated rights. ordner is ignored on the Explorer route.
        if (Erhoeht && UeberDenExplorer(ziel))
            return;
        Direkt(ziel, ordner);
    }

    /// <summary>
    /// Bittet den Explorer des angemeldeten Benutzers um den Start; das neue Programm erbt dort dessen
    /// Rechte. <c>false</c>, wenn der Start so nicht gelingt.
    /// </summary>
    static bool UeberDenExplorer(string ziel)
    {
        try
        {
            // The quotes keep a path with spaces as one argument. Success only means explorer.exe
            // started, not that it opened the target.
            return Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"\"{ziel}\"",
                UseShellExecute = false,
                CreateNoWindow = true,
            }) is not null;
        }
        catch (Exception ausnahme) when (ausnahme is InvalidOperationException or Win32Exception)
        {
            return false;
        }
    }

    /// <summary>Der direkte Start.</summary>
    static void Direkt(string ziel, string? ordner) => Process.Start(new ProcessStartInfo
    {
        FileName = ziel,
        WorkingDirectory = ordner ?? "",
        UseShellExecute = true,
    });
}
