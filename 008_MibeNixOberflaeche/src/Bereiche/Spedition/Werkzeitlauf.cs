using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Lässt an ein Feld gebundene Abschnitte mit der Uhr wachsen – ein angezeigter Fristverlauf.</summary>
/// <remarks>An einem Feld setzt man einen Anfang und ein Ende in UTC; die Breite wächst dann im Takt von links. Was aus dem
/// Baum fällt oder abgelaufen ist, tritt aus dem Takt.</remarks>
public sealed class Werkzeitlauf
{
	/// <summary>Die Stelle, an der der Abschnitt beginnt, in UTC; ohne Wert läuft das Feld nicht.</summary>
	public static readonly AttachedProperty<DateTime?> AnfangProperty =
		AvaloniaProperty.RegisterAttached<Werkzeitlauf, Control, DateTime?>("Anfang");

	/// <summary>Die Stelle, an der der Abschnitt endet, in UTC; ohne Wert läuft das Feld nicht.</summary>
	public static readonly AttachedProperty<DateTime?> EndeProperty =
		AvaloniaProperty.RegisterAttached<Werkzeitlauf, Control, DateTime?>("Ende");

	/// <summary>
	/// Fields that are still running and attached to a tree; the single shared timer walks this
	/// set, and an empty set stops the timer.
	/// </summary>
	private static readonly HashSet<Control> Laufende = [];
	private static readonly DispatcherTimer Uhr = new() { Interval = TimeSpan.FromMilliseconds(250) };

	public static DateTime? GetAnfang(Control feld) => feld.GetValue(AnfangProperty);
	public static void SetAnfang(Control feld, DateTime? wert) => feld.SetValue(AnfangProperty, wert);
	public static DateTime? GetEnde(Control feld) => feld.GetValue(EndeProperty);
	public static void SetEnde(Control feld, DateTime? wert) => feld.SetValue(EndeProperty, wert);

	static Werkzeitlauf()
	{
		AnfangProperty.Changed.AddClassHandler<Control>((feld, _) => Melde(feld));
		EndeProperty.Changed.AddClassHandler<Control>((feld, _) => Melde(feld));
		Uhr.Tick += (_, _) => Takte();
	}

	private static void Melde(Control feld)
	{
		// Unsubscribing before subscribing keeps one handler per field, however often the start or
		// the end changes.
		feld.AttachedToVisualTree -= AufAngehaengt;
		feld.AttachedToVisualTree += AufAngehaengt;
		feld.DetachedFromVisualTree -= AufAbgehaengt;
		feld.DetachedFromVisualTree += AufAbgehaengt;
		// Only a field already in a tree with a top level starts now; others start when they are
		// attached.
		if (TopLevel.GetTopLevel(feld) is not null)
		{
			Starte(feld);
		}
	}

	private static void AufAngehaengt(object? sender, VisualTreeAttachmentEventArgs e)
	{
		if (sender is Control feld)
		{
			Starte(feld);
		}
	}

	private static void AufAbgehaengt(object? sender, VisualTreeAttachmentEventArgs e)
	{
		if (sender is Control feld)
		{
			Laufende.Remove(feld);
		}
		// Runs even when the sender is no control, so an empty set always stops the timer.
		if (Laufende.Count is 0)
		{
			Uhr.Stop();
		}
	}

	private static void Starte(Control feld)
	{
		// A field with no start or end, or one already run out, is set once and then kept out of
		// the set.
		if (!Stelle(feld))
		{
			Laufende.Remove(feld);
			return;
		}
		_ = Laufende.Add(feld);
		if (!Uhr.IsEnabled)
		{
			Uhr.Start();
		}
	}

	private static void Takte()
	{
		// A copy is walked because finished fields are removed from the set during the loop.
		foreach (Control feld in Laufende.ToArray())
		{
			if (!Stelle(feld))
			{
				_ = Laufende.Remove(feld);
			}
		}
		if (Laufende.Count is 0)
		{
			Uhr.Stop();
		}
	}

	/// <summary>Stellt das Feld nach der laufenden Zeit; gibt an, ob der Abschnitt noch läuft.</summary>
	private static bool Stelle(Control feld)
	{
		if (GetAnfang(feld) is not { } anfang || GetEnde(feld) is not { } ende)
		{
			return false;
		}
		double anteil = Anteil(anfang, ende, DateTime.UtcNow);
		// Origin at the left edge, so the width grows from left to right.
		feld.RenderTransformOrigin = new RelativePoint(0, .5, RelativeUnit.Relative);
		// An existing scale transform is reused, so each tick does not build a new transform.
		if (feld.RenderTransform is ScaleTransform knick)
		{
			knick.ScaleX = anteil;
		}
		else
		{
			feld.RenderTransform = new ScaleTransform(anteil, 1);
		}
		// At a share of one the field stays full and leaves the timer.
		return anteil < 1;
	}

	/// <summary>Der abgelaufene Teil des Abschnitts, von null bis zu eins.</summary>
	private static double Anteil(DateTime anfang, DateTime ende, DateTime jetzt)
	{
		double spanne = (ende - anfang).TotalMilliseconds;
		// An end at or before the start counts as run out. Example: start 10:00, end 10:10, now
		// 10:05 gives 0.5.
		return spanne <= 0 ? 1 : Math.Clamp((jetzt - anfang).TotalMilliseconds / spanne, 0, 1);
	}
}
