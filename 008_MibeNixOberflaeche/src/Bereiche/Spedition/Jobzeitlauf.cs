/*
 * Animates job progress bars from start and end times set as attached properties on a control.
 * Setting any of the three properties hooks the control's attach, detach and size events, and
 * starts it at once if it is already in the visual tree. Started controls go into one shared set,
 * which a single render-priority timer walks four times a second. Each tick reads the current UTC
 * clock and recomputes the fraction, so a changed end time simply moves the mark. A control leaves
 * the set when a time is missing, its fraction reaches 1, it has no control parent in Fahren mode,
 * or it is detached. The timer stops once the set is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Eine Balkenstrecke, die über Anfang und Ende an eine echte Job-Dauer gebunden ist. Nichts
/// wird angetrieben: Jeder Schritt liest die Uhr und rechnet den Anteil nach, der von der
/// Gesamtdauer der Anteil der Vergangenheit ist. Eine verkürzte Hochrechnung zieht die Marke
/// darum rückwärts, ohne dass hier irgendwer etwas sagt.
/// </summary>
public sealed class Jobzeitlauf : AvaloniaObject
{
	public static readonly AttachedProperty<DateTime?> AnfangProperty =
		AvaloniaProperty.RegisterAttached<Jobzeitlauf, Control, DateTime?>("Anfang");

	public static readonly AttachedProperty<DateTime?> EndeProperty =
		AvaloniaProperty.RegisterAttached<Jobzeitlauf, Control, DateTime?>("Ende");

	public static readonly AttachedProperty<Jobzeitlaufart> ArtProperty =
		AvaloniaProperty.RegisterAttached<Jobzeitlauf, Control, Jobzeitlaufart>("Art", Jobzeitlaufart.Fuellen);

	private const int BilderJeSekunde = 4;

	/// <summary>
	/// Shared by all controls. Only Starte adds entries; they are removed when Setze returns false
	/// or on detach.
	/// </summary>
	private static readonly HashSet<Control> Laufend = [];

	private static readonly DispatcherTimer Uhr = new(DispatcherPriority.Render)
	{
		Interval = TimeSpan.FromSeconds(1.0 / BilderJeSekunde),
	};

	static Jobzeitlauf()
	{
		AnfangProperty.Changed.AddClassHandler<Control>((feld, _) => Melde(feld));
		EndeProperty.Changed.AddClassHandler<Control>((feld, _) => Melde(feld));
		ArtProperty.Changed.AddClassHandler<Control>((feld, _) => Melde(feld));
		Uhr.Tick += (_, _) => Schritt();
	}

	public static DateTime? GetAnfang(Control feld) => feld.GetValue(AnfangProperty);
	public static void SetAnfang(Control feld, DateTime? wert) => feld.SetValue(AnfangProperty, wert);

	public static DateTime? GetEnde(Control feld) => feld.GetValue(EndeProperty);
	public static void SetEnde(Control feld, DateTime? wert) => feld.SetValue(EndeProperty, wert);

	public static Jobzeitlaufart GetArt(Control feld) => feld.GetValue(ArtProperty);
	public static void SetArt(Control feld, Jobzeitlaufart wert) => feld.SetValue(ArtProperty, wert);

	/// <summary>Der von der Gesamtdauer der Anteil, der vergangen ist.</summary>
	public static double Anteil(DateTime anfang, DateTime ende, DateTime jetzt)
	{
		double gesamt = (ende - anfang).TotalMilliseconds;

		// Example: start 10:00, end 10:10, now 10:04 gives 240000/600000 = 0.4. A zero or negative
		// duration counts as finished (1).
		return gesamt <= 0 ? 1 : Math.Clamp((jetzt - anfang).TotalMilliseconds / gesamt, 0, 1);
	}

	private static void Melde(Control feld)
	{
		// Removing before adding keeps a single subscription per handler, even though Melde runs
		// on every property change.
		feld.AttachedToVisualTree -= AufAngehaengt;
		feld.AttachedToVisualTree += AufAngehaengt;

		feld.DetachedFromVisualTree -= AufAbgehaengt;
		feld.DetachedFromVisualTree += AufAbgehaengt;

		feld.SizeChanged -= AufGroesse;
		feld.SizeChanged += AufGroesse;

		if (feld.IsAttachedToVisualTree())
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
			Laufend.Remove(feld);
		}

		if (Laufend.Count == 0)
		{
			Uhr.Stop();
		}
	}

	private static void AufGroesse(object? sender, SizeChangedEventArgs e)
	{
		// Fahren's travel depends on widths, so a width change redraws at once and may put the
		// control back into the running set.
		if (sender is Control feld && e.WidthChanged && feld.IsAttachedToVisualTree())
		{
			Starte(feld);
		}
	}

	private static void Starte(Control feld)
	{
		if (!Setze(feld))
		{
			Laufend.Remove(feld);

			return;
		}

		Laufend.Add(feld);

		if (!Uhr.IsEnabled)
		{
			Uhr.Start();
		}
	}

	private static void Schritt()
	{
		// Iterating a copy lets failed controls be removed from the set during the loop.
		foreach (Control feld in Laufend.ToArray())
		{
			if (!Setze(feld))
			{
				Laufend.Remove(feld);
			}
		}

		if (Laufend.Count == 0)
		{
			Uhr.Stop();
		}
	}

	private static bool Setze(Control feld)
	{
		if (GetAnfang(feld) is not { } anfang || GetEnde(feld) is not { } ende)
		{
			return false;
		}

		double anteil = Anteil(anfang, ende, DateTime.UtcNow);

		switch (GetArt(feld))
		{
			case Jobzeitlaufart.Fuellen:
			case Jobzeitlaufart.Leeren:
				// Leeren shows what remains: at 0.4 elapsed, the bar is scaled to 0.6.
				Strecke(feld, GetArt(feld) == Jobzeitlaufart.Fuellen ? anteil : 1 - anteil);
				break;
			case Jobzeitlaufart.Fahren:
				if (feld.Parent is not Control rahmen)
				{
					return false;
				}

				// Example: a 300-wide parent and a 20-wide control give 280, so at 0.5 the control
				// sits at 140. A control wider than its parent stays at 0.
				double raum = Math.Max(0, rahmen.Bounds.Width - feld.Bounds.Width);

				// An existing TranslateTransform is reused; any other transform is replaced.
				if (feld.RenderTransform is TranslateTransform linie)
				{
					linie.X = raum * anteil;
				}
				else
				{
					feld.RenderTransform = new TranslateTransform(raum * anteil, 0);
				}
				break;
		}

		// The final position is drawn first, then false drops the finished control from the timer.
		return anteil < 1;
	}

	private static void Strecke(Control feld, double wert)
	{
		// The origin sits at the left edge and vertical centre, so the scale grows rightward from
		// the left.
		feld.RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative);

		if (feld.RenderTransform is ScaleTransform strecke)
		{
			strecke.ScaleX = wert;

			return;
		}

		feld.RenderTransform = new ScaleTransform(wert, 1);
	}
}
