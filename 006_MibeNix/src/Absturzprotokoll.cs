/*
 * Appends error reports to a text file under the local application data folder, each entry a
 * timestamped block ending in a blank line. Schreibe records any exception with a caller-supplied
 * origin label. MerkeErsteStelle records only ArgumentExceptions raised while the current stack
 * passes through a ConditionalWeakTable, and a per-thread flag makes a nested call on the same
 * thread return at once. Both swallow I/O and permission failures.
 */
namespace MibeNix;

using System;
using System.IO;

public static class Absturzprotokoll
{
    public static string Ordner { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MibeNix");

    public static string Pfad => Path.Combine(Ordner, "absturz.txt");

    [ThreadStatic]
    private static bool _schreibt;

    public static void Schreibe(string herkunft, Exception ex)
    {
        try
        {
            Directory.CreateDirectory(Ordner);
            File.AppendAllText(
                Pfad,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {herkunft}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }

    public static void MerkeErsteStelle(Exception ex)
    {
        if (_schreibt)
        {
            return;
        }

        if (ex is not ArgumentException)
        {
            return;
        }

        _schreibt = true;

        // The current call stack is read here rather than ex.StackTrace, so the entry shows where
        // this method was reached from.
        string stapel = Environment.StackTrace;
        try
        {
            if (!stapel.Contains("ConditionalWeakTable", StringComparison.Ordinal))
            {
                return;
            }

            Directory.CreateDirectory(Ordner);
            File.AppendAllText(
                Pfad,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Erste Stelle{Environment.NewLine}{ex.Message}{Environment.NewLine}{stapel}{Environment.NewLine}{Environment.NewLine}");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
        finally
        {
            // Reset in finally so that an early return or a swallowed write error still lets later
            // calls on this thread log.
            _schreibt = false;
        }
    }
}
