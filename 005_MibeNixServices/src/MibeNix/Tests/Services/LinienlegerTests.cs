/*
 * Checks that Kuerzel packs known city names into the expected numbers, that Klartext turns them
 * back into the same names, and that letter case leaves the packed value unchanged.
 */
using Xunit;
using MibeNix.Services;

namespace MibeNix.Tests.Services;

public class LinienlegerTests
{
	private const string Bergen = "bergen";
	private const string Gdansk = "gdansk";
	private const string Rostock = "rostock";
	private const string Kalmar = "kalmar";
	private const string Karlskrona = "karlskrona";

	[Theory]
	[InlineData(Bergen, 1933894910UL)]
	[InlineData(Gdansk, 1725740833UL)]
	[InlineData(Rostock, 64313538662UL)]
	[InlineData(Kalmar, 2242815463UL)]
	[InlineData(Karlskrona, 1924670546654311UL)]
	public void Packt_den_Kuerzel_genau_wie_das_Spiel(string kuerzel, ulong erwartet)
	{
		Assert.Equal(erwartet, Linienleger.Kuerzel(kuerzel));
		Assert.Equal(kuerzel, Linienleger.Klartext(erwartet));
	}

	[Fact]
	public void Klein_und_gross_sind_derselbe_Halt()
	{
		// Kuerzel lowercases before packing, so the capitalised name must give the same number.
		Assert.Equal(Linienleger.Kuerzel(Rostock), Linienleger.Kuerzel("Rostock"));
	}
}
