using MibeNix.Services;
using Xunit;

namespace MibeNix.Tests.Navigation;

public class StrassennetzTests
{
	private static readonly Strassennetz Netz = Strassennetz.AusDerApp(Strassennetz.DlcsIm(null));

	/// <summary>Die Route zwischen zwei Städten des eingebauten Netzes, als Folge der Städte, durch die sie führt.</summary>
	[Theory]
	[InlineData("Berlin", "Hamburg", "Berlin,Hamburg")]
	[InlineData("Berlin", "Hannover", "Berlin,Leipzig,Hannover")]
	[InlineData("Dresden", "Dresden", "Dresden")]
	[InlineData("Berlin", "Atlantis", null)]
	public void Route_zwischen_Staedten(string von, string nach, string? ueber)
	{
		var start = Netz.Ort(Ortsart.Stadt, von)!;
		var ziel = Netz.Ort(Ortsart.Stadt, nach);
		if (ueber is null)
		{
			Assert.Null(ziel);
			return;
		}
		foreach (var art in new[] { Wegart.Schnell, Wegart.Kuerzeste })
		{
			var weg = Netz.Suche(start.X, start.Z, ziel!.X, ziel.Z, art);
			Assert.NotNull(weg);
			Assert.Equal(ueber, string.Join(",", weg.Knoten.Select(k => Netz.Orte.First(o => Netz.Naechster(o.X, o.Z) == k).Name)));
			// Die Länge ist nie kürzer als die Luftlinie.
			Assert.True(weg.Meter >= Math.Sqrt(Math.Pow(ziel.X - start.X, 2) + Math.Pow(ziel.Z - start.Z, 2)) - 1);
		}
	}

	[Fact]
	public void Ohne_Knoten_in_der_Naehe_keine_Route()
	{
		var berlin = Netz.Ort(Ortsart.Stadt, "Berlin")!;
		Assert.Null(Netz.Suche(berlin.X, berlin.Z, 1e7f, 1e7f));
	}
}
