/*
 * Checks two static helpers of Steuerregeln with xUnit theories: Rechne turns a month's revenue
 * and expenses in cents into taxable profit and tax, and LiesBetrag parses a typed amount into a
 * decimal or null.
 */
using System.Globalization;
using MibeNix.Contracts.Finanzen;
using Xunit;

namespace MibeNix.Tests.Finanzen;

/// <summary>
/// The row with 1_000 revenue and 5_000 expenses expects 0 taxable and 0 tax, so a loss never
/// yields a negative value.
/// </summary>
public class SteuerregelnTests
{
	/// <summary>Die Steuer eines Monats: Gewinn nie unter null, ohne alle Belege nur die halben Ausgaben, Stufen je Spiel (1 = ATS).</summary>
	[Theory]
	[InlineData(100_000_000L, 0L, 0, true, 100_000_000L, 15_000_000L)]
	[InlineData(200_000_000L, 50_000_000L, 0, true, 150_000_000L, 27_500_000L)]
	[InlineData(200_000_000L, 100_000_001L, 0, false, 150_000_000L, 27_500_000L)]
	[InlineData(150_000_000L, 0L, 1, true, 150_000_000L, 41_500_000L)]
	[InlineData(1_000L, 5_000L, 0, true, 0L, 0L)]
	[InlineData(10L, 0L, 0, true, 10L, 2L)]
	public void Steuer_in_Stufen(long umsatz, long ausgaben, int spiel, bool alleAusgaben, long zuVersteuern, long steuer)
	{
		// Without all receipts, 100_000_001 expenses count as 50_000_000, leaving 150_000_000
		// taxable, the same as 50_000_000 fully documented.
		var rechnung = Steuerregeln.Rechne(umsatz, ausgaben, spiel, alleAusgaben);
		// Comparing as one tuple shows both values in a single failure.
		Assert.Equal((zuVersteuern, steuer), (rechnung.ZuVersteuernCents, rechnung.SteuerCents));
	}

	/// <summary>Was jemand in die Steuererklärung tippt: Tausenderpunkte, Dezimalkomma oder -punkt, Währungszeichen.</summary>
	[Theory]
	[InlineData("1.250.000", "1250000")]
	[InlineData("1250000,50", "1250000.50")]
	[InlineData("1.250,5", "1250.5")]
	[InlineData("12.50", "12.50")]
	[InlineData("1.250", "1250")]
	[InlineData("1,250.75", "1250.75")]
	[InlineData(" 99 € ", "99")]
	[InlineData(",50", "0.50")]
	[InlineData("12,345", null)]
	[InlineData("12a", null)]
	[InlineData("1234567890123456", null)]
	public void Getippter_Betrag(string eingabe, string? betrag)
		=> Assert.Equal(betrag is null ? null : decimal.Parse(betrag, CultureInfo.InvariantCulture), Steuerregeln.LiesBetrag(eingabe));
}
