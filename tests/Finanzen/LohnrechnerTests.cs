using MibeNix.Contracts.Companies;
using Xunit;

namespace MibeNix.Tests.Finanzen;

public class LohnrechnerTests
{
	/// <summary>Der Mindeststempel ist das kleinste ganze Brutto, das 2.400 € netto bringt (die Suche endet).</summary>
	[Fact(Timeout = 10_000)]
	public async Task Mindestlohn_netto_ist_das_kleinste_Brutto_fuer_das_Mindestnetto()
	{
		var brutto = await Task.Run(() => Lohnrechner.MindestlohnNetto);
		Assert.True(Lohnrechner.Netto(brutto) >= Lohnrechner.MindestNetto);
		Assert.True(Lohnrechner.Netto(brutto - 1m) < Lohnrechner.MindestNetto);
	}
}
