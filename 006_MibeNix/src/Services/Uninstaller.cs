/*
 * Removes the program in four steps: registry entries under the current user, shortcuts, local app
 * data, and finally the program folder through a delayed cmd process. It asks for confirmation
 * first; if the process is not an administrator, it restarts itself with runas and the arguments
 * "--uninstall --elevated". Every step swallows its own exceptions, so one failure does not stop
 * the remaining steps.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Microsoft.Win32;

namespace MibeNix.Services;

/// Entfernt das Programm: Registrierung, Verknüpfungen, Einstellungen. Die Programmdateien übernimmt ein kleines Aufräum-Skript nach dem Ende.
public static class Uninstaller
{
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\MibeNix";
    private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
    private const string RunValue = "MibeNix";
    private const string ShortcutName = RunValue + ".lnk";
    private const string CleanupPathVariable = "AUFRAEUMPFAD";

    public static void Run(bool alreadyElevated)
    {
        // With alreadyElevated set, both the question and the elevation check are skipped.
        if (!alreadyElevated)
        {
            if (System.Windows.MessageBox.Show(
                    "Möchtest du MibeNix wirklich entfernen?",
                    "Deinstallieren",
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            if (!IsElevated())
            {
                RestartElevated();
                // This instance stops here; only the restarted process gets the uninstall
                // arguments.
                return;
            }
        }

        RemoveRegistry();
        RemoveShortcuts();
        RemoveUserData();
        ScheduleProgramFolderRemoval();
    }

    private static bool IsElevated()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    private static void RestartElevated()
    {
        try
        {
            // Verb runas with UseShellExecute triggers the elevation prompt; a refusal throws and
            // is swallowed, so nothing is removed.
            Process.Start(new ProcessStartInfo(Environment.ProcessPath!)
            {
                Arguments = "--uninstall --elevated",
                UseShellExecute = true,
                Verb = "runas",
            });
        }
        catch { }
    }

    private static void RemoveRegistry()
    {
        try
        {
            // throwOnMissingSubKey false makes a missing key a no-op, so a repeated uninstall does
            // not fail here.
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, throwOnMissingSubKey: false);
        }
        catch { }

        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
            key?.DeleteValue(RunValue, throwOnMissingValue: false);
        }
        catch { }
    }

    private static void RemoveShortcuts()
    {
        var desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), ShortcutName);
        var startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "MibeNix");
        var startMenuLink = Path.Combine(startMenu, ShortcutName);

        try
        {
            // The desktop shortcut is deleted only if it exists and ZeigtAufMich accepts it.
            if (File.Exists(desktop) && ZeigtAufMich(desktop))
            {
                File.Delete(desktop);
            }
        }
        catch { }

        try
        {
            if (File.Exists(startMenuLink) && ZeigtAufMich(startMenuLink))
            {
                File.Delete(startMenuLink);
            }
        }
        catch { }

        try
        {
            // The start menu folder is deleted only when empty, so unrelated files in it survive.
            if (Directory.Exists(startMenu) && !Directory.EnumerateFileSystemEntries(startMenu).Any())
            {
                Directory.Delete(startMenu);
            }
        }
        catch { }
    }

    /// Räumt nur die eigene Verknüpfung weg, nicht ein fremdes Programm mit demselben Namen.
    private static bool ZeigtAufMich(string verknuepfung)
    {
        try
        {
            var typ = Type.GetTypeFromProgID("WScript.Shell");
            // If the shell object or the own path is unavailable, the check answers true and the
            // shortcut gets deleted anyway.
            if (typ == null || Environment.ProcessPath is not { Length: > 0 } zielPfad)
            {
                return true;
            }
            dynamic shell = Activator.CreateInstance(typ)!;
            dynamic link = shell.CreateShortcut(verknuepfung);
            // Paths are compared case-insensitively, as Windows paths are.
            return string.Equals((string)link.TargetPath, zielPfad, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return true;
        }
    }

    private static void RemoveUserData()
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RunValue);
        try
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, recursive: true);
            }
        }
        catch { }
    }

    /// <summary>
    /// The program folder cannot be deleted while this process runs from it, so cmd waits first.
    /// </summary>
    private static void ScheduleProgramFolderRemoval()
    {
        var dir = Path.GetDirectoryName(Environment.ProcessPath);
        if (string.IsNullOrEmpty(dir))
        {
            return;
        }

        try
        {
            var start = new ProcessStartInfo("cmd.exe")
            {
                Arguments = $"/v:on /c timeout /t 3 /nobreak >nul & rmdir /s /q \"!{CleanupPathVariable}!\"",
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            // The folder comes from the environment variable, not from the argument string.
            start.Environment[CleanupPathVariable] = dir;
            Process.Start(start);
        }
        catch { }
    }
}
