namespace MibeNix.Contracts.Telemetrie;

// Fahrtschnitt<para>
//
// Die Fahrtgeschwindigkeit wird nicht in einem Punkt gemessen, sondern als Weg über
// einen gleitenden Zeitraum: aus dem Restweg, der dabei sinkt, und der Zeit, die
// das dauert.<para>
//
// Eine Zeit, in der das Fahrzeug stand, zählt nicht mit. <see cref="Steht" /> beginnt einen Stand,
// <see cref="Merke" /> beendet ihn.</para></para>
public sealed class Fahrtschnitt
{
	public static readonly TimeSpan Fenster = TimeSpan.FromMinutes(3.0);

	public static readonly TimeSpan Mindestzeit = TimeSpan.FromSeconds(30.0);

	private readonly Queue<(DateTime Zeit, float RestKm)> _punkte = new Queue<(DateTime, float)>();

	private readonly Queue<(DateTime Von, DateTime Bis)> _pausen = new Queue<(DateTime, DateTime)>();

	private DateTime? _stehtSeit;

	public void Steht(DateTime jetzt)
	{
		// A stop that has already begun keeps its first start time when Steht is called again.
		_stehtSeit = _stehtSeit ?? jetzt;
	}

	public void Merke(DateTime jetzt, float restKm)
	{
		DateTime? stehtSeit = _stehtSeit;
		if (stehtSeit.HasValue)
		{
			DateTime von = stehtSeit.GetValueOrDefault();
			// A stop with no length is not recorded.
			if (jetzt > von)
			{
				_pausen.Enqueue((von, jetzt));
			}
			_stehtSeit = null;
		}
		// Zero, negative, NaN and infinite remaining distances are not stored, but they still end
		// a stop.
		if (!(restKm <= 0f) && !float.IsNaN(restKm) && !float.IsInfinity(restKm))
		{
			_punkte.Enqueue((jetzt, restKm));
			// Always keeps at least one point, even if it is older than the window.
			while (_punkte.Count > 1 && jetzt - _punkte.Peek().Zeit > Fenster)
			{
				_punkte.Dequeue();
			}
			// Pauses that ended before the oldest point kept no longer matter.
			while (_pausen.Count > 0 && _pausen.Peek().Bis <= _punkte.Peek().Zeit)
			{
				_pausen.Dequeue();
			}
		}
	}

	public void Vergiss()
	{
		_punkte.Clear();
		_pausen.Clear();
		_stehtSeit = null;
	}

	public float? Schnitt(DateTime jetzt)
	{
		if (_punkte.Count < 2)
		{
			return null;
		}
		(DateTime Zeit, float RestKm) alt = _punkte.Peek();
		DateTime altZeit = alt.Zeit;
		float altRest = alt.RestKm;
		(DateTime Zeit, float RestKm) neu = _punkte.Last();
		DateTime neuZeit = neu.Zeit;
		float neuRest = neu.RestKm;
		// Stopped time inside the window is taken off the span. Example: 3 minutes with 1 minute
		// standing leaves 2 minutes.
		TimeSpan zeit = neuZeit - altZeit - Stillstand(altZeit, neuZeit);
		if (zeit < Mindestzeit)
		{
			return null;
		}
		float weg = altRest - neuRest;
		// A remaining distance that stays the same or grows, such as after a new route, gives no
		// average.
		if (weg <= 0f)
		{
			return null;
		}
		float kmh = weg / (float)zeit.TotalHours;
		if (kmh < 5f)
		{
			return null;
		}
		return kmh;
	}

	private TimeSpan Stillstand(DateTime von, DateTime bis)
	{
		TimeSpan gesamt = TimeSpan.Zero;
		foreach (var (pVon, pBis) in _pausen)
		{
			// Only the part of each pause that overlaps the span counts.
			DateTime a = ((pVon > von) ? pVon : von);
			DateTime b = ((pBis < bis) ? pBis : bis);
			if (!(b <= a))
			{
				gesamt += b - a;
			}
		}
		return gesamt;
	}
}
