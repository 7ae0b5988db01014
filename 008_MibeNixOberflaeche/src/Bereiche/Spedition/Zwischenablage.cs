using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Kopiert den Wortlaut in die Zwischenablage des Rechners, auf dem die Anwendung läuft.</summary>
/// <remarks>Die Zwischenablage hängt am obersten Knoten des Baums; ohne ein offenes Fenster wird nichts kopiert.</remarks>
public sealed class Zwischenablage : IZwischenablage
{
	/// <summary>Schreibt den Wortlaut in die Zwischenablage des Fensters, das gerade offen ist.</summary>
	public void Kopiere(string text)
	{
		// Desktop takes the main window, a single view takes the top level of its view; otherwise
		// there is no node and nothing is copied.
		TopLevel? knoten = Application.Current?.ApplicationLifetime switch
		{
			IClassicDesktopStyleApplicationLifetime hauptfenster => hauptfenster.MainWindow,
			ISingleViewApplicationLifetime einansichten => TopLevel.GetTopLevel(einansichten.MainView),
			_ => null,
		};
		if (knoten?.Clipboard is { } zwischenablage)
		{
			// The task is not awaited, so the call returns before the text is set and any failure
			// is not seen here.
			_ = zwischenablage.SetTextAsync(text);
		}
	}
}
