/*
 * Turns a yyyy-MM month string into that month's first day, marked as UTC.
 */
using System.Globalization;

namespace MibeNix.Contracts.Zugang;

public static class Statistikmonat
{
	public static DateTime? Beginn(string? monat)
	{
		// Null, blank or malformed input returns null; surrounding whitespace is ignored.
		if (!DateTime.TryParseExact(
			(monat ?? "").Trim(),
			"yyyy-MM",
			CultureInfo.InvariantCulture,
			DateTimeStyles.None,
			out var tag))
			return null;

		return DateTime.SpecifyKind(tag, DateTimeKind.Utc);
	}
}
