/*
 * Repoints existing desktop and Start menu shortcuts named MibeNix.lnk to a given executable.
 * ZeigeHierher reads each shortcut's target through the WScript.Shell COM object and rewrites only
 * those that point elsewhere. It always hands the executable to the autostart setup, and notifies
 * the shell only when a shortcut changed. Shortcuts that don't exist are never created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace MibeNix.Services;

public static class Verknuepfungen
{
	private const string Dateiname = "MibeNix.lnk";
	private const string Startmenueordner = "MibeNix";
	[System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
	private static extern void SHChangeNotify(int eventId, uint flags, System.IntPtr item1, System.IntPtr item2);
	public static void ZeigeHierher(string exe)
	{
		// An empty path or a missing file returns before anything is touched, including the
		// autostart setup.
		if (exe.Length == 0 || !File.Exists(exe))
		{
			return;
		}
		bool geaendert = false;
		foreach (string pfad in Stellen())
		{
			if (File.Exists(pfad) && !ZeigtSchonHierher(pfad, exe))
			{
				Haenge(pfad, exe);
				geaendert = true;
			}
		}
		Einstellungen.RichteAutostartAus(exe);
		if (geaendert)
		{
			SymboleAuffrischen();
		}
	}
	public static void SymboleAuffrischen()
	{
		try
		{
			// Sends a fixed event code with no item pointers to the shell's change notification,
			// and a Win32Exception is ignored.
			SHChangeNotify(134217728, 0u, System.IntPtr.Zero, System.IntPtr.Zero);
		}
		catch (Win32Exception)
		{
		}
	}
	private static IEnumerable<string> Stellen()
	{
		yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "MibeNix.lnk");
		yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu), "Programs", "MibeNix", "MibeNix.lnk");
	}
	private static bool ZeigtSchonHierher(string pfad, string exe)
	{
		try
		{
			System.Type? type = System.Type.GetTypeFromProgID("WScript.Shell");
			if (type == null)
			{
				// When WScript.Shell is unavailable or reading the target fails, the shortcut
				// counts as already correct, so it is left untouched.
				return true;
			}
			dynamic skript = System.Activator.CreateInstance(type);
			dynamic ziel = skript.CreateShortcut(pfad);
			string bisher = ziel.TargetPath;
			return string.Equals(bisher, exe, StringComparison.OrdinalIgnoreCase);
		}
		catch (System.Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Runtime.InteropServices.COMException)
		{
			return true;
		}
	}
	private static void Haenge(string pfad, string exe)
	{
		try
		{
			System.Type? type = System.Type.GetTypeFromProgID("WScript.Shell");
			if (type == null)
			{
				return;
			}
			dynamic skript = System.Activator.CreateInstance(type);
			dynamic ziel = skript.CreateShortcut(pfad);
			ziel.TargetPath = exe;
			// The working directory becomes the executable's folder, or empty when it has none.
			ziel.WorkingDirectory = Path.GetDirectoryName(exe) ?? "";
			ziel.Description = "MibeNix";
			ziel.Save();
		}
		catch (System.Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Runtime.InteropServices.COMException)
		{
		}
	}
}
