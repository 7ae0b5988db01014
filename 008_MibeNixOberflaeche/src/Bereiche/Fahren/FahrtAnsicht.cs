namespace MibeNix.Oberflaeche.Bereiche.Fahren;

using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MibeNix.Fahrt;

/// <summary>
/// Die Ansicht einer <see cref="FahrtViewModel"/>: ihr Inhalt lässt sich in ein eigenes
/// <see cref="Fahrtfenster"/> abtrennen und wandert beim Schließen zurück zur Tafel.
/// </summary>
public partial class FahrtAnsicht : UserControl
{
	/// <summary>
	/// Static, so all views share one detached window: while any trip is detached, no other view
	/// can open a second one.
	/// </summary>
	private static Fahrtfenster? _fenster;
	private FahrtViewModel? _betrachtet;

	/// <summary>
	/// Static, so every loaded view repaints its board when any view detaches or returns its
	/// content.
	/// </summary>
	private static event Action? Umgehaengt;

	[SuppressMessage("Usage", "AVA200")]
	public FahrtAnsicht()
	{
		InitializeComponent();
		Inhalt.Loaded += (_, _) =>
		{
			// If DataContext is not a FahrtViewModel, the last one seen is kept, so Unloaded can
			// still end its tracking.
			_betrachtet = DataContext as FahrtViewModel ?? _betrachtet;
			_betrachtet?.Betrachte(Inhalt, true);
		};
		Inhalt.Unloaded += (_, _) =>
		{
		    // Ist der Inhalt beim Umhängen schon wieder geladen, läuft die Betrachtung weiter.
		    if (!Inhalt.IsLoaded)
		        _betrachtet?.Betrachte(Inhalt, false);
		};
		Loaded += (_, _) => { Umgehaengt += ZeigeTafel; ZeigeTafel(); };
		Unloaded += (_, _) => Umgehaengt -= ZeigeTafel;
	}

	private void ZeigeTafel()
	{
		bool abgetrennt = _fenster is not null;
		bool hierher = ReferenceEquals(_fenster?.Fahrtinhalt.Content, Inhalt);

		// The content stays visible when nothing is detached, or when this view's content is the
		// one in the window; other views show the hint instead.
		Inhalt.IsVisible = !abgetrennt || hierher;
		Tafelhinweis.IsVisible = abgetrennt && !hierher;
		Abtrennknopf.IsVisible = !hierher;
		Zurueckknopf.IsVisible = hierher;
	}

	private void AufAbtrennen(object? sender, RoutedEventArgs e)
	{
		if (_fenster is { } schon)
		{
			// Es gibt nur ein Fahrtfenster; ist es schon offen, wird es nach vorn geholt.
			schon.Activate();
			return;
		}

		if (Inhalt.Parent is not Grid tafelRahmen)
			return; // Keine Tafel, keine Ablage.
		var fahrt = DataContext as FahrtViewModel;

		// Inhalt must leave the grid before it becomes the window's content, because an Avalonia
		// control can have only one parent.
		tafelRahmen.Children.Remove(Inhalt);
		var fenster = new Fahrtfenster { DataContext = fahrt };

		// Zuletzt gemerkte Lage, sonst Avalonias Standardplatz.
		var lage = fahrt?.Fensterlage?.Lies();

		if (lage is not null)
		{
			fenster.WindowStartupLocation = WindowStartupLocation.Manual;
			fenster.Position = new PixelPoint((int)lage.Links, (int)lage.Oben);
			fenster.Width = lage.Breite;
			fenster.Height = lage.Hoehe;
		}

		fenster.Fahrtinhalt.Content = Inhalt;

		// Die Lage nur in der üblichen Form merken - ein Fenster ist auch maximierbar, und dessen
		// Größe wäre die vom ganzen Bildschirm.
		fenster.Closing += (_, _) =>
		{
			if (fenster.WindowState is not WindowState.Normal)
				return;

			fahrt?.Fensterlage?.Merke(new Fensterlage(
				fenster.Position.X, fenster.Position.Y, fenster.ClientSize.Width, fenster.ClientSize.Height));
		};

		fenster.Closed += (_, _) =>
		{
			fenster.Fahrtinhalt.Content = null; // hängt den Inhalt aus dem Fenster, ZUERST - sonst liegt er in zwei logischen Bäumen
			// The check avoids adding Inhalt twice; index 0 puts it back first in the grid.
			if (!tafelRahmen.Children.Contains(Inhalt))
				tafelRahmen.Children.Insert(0, Inhalt);

			// Cleared before notifying, so the other views see that nothing is detached.
			_fenster = null;
			Umgehaengt?.Invoke();
			ZeigeTafel();

			if (fahrt is not null)
				fahrt.Abgetrennt = false;
		};

		_fenster = fenster;
		Umgehaengt?.Invoke();
		ZeigeTafel();
		fenster.Show();

		if (fahrt is not null)
			fahrt.Abgetrennt = true;
	}

	private void AufZurueckholen(object? sender, RoutedEventArgs e) => _fenster?.Close();
}
