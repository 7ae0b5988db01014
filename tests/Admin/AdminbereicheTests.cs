using MibeNix.Contracts.Companies;
using Xunit;

namespace MibeNix.Tests.Admin;

public class AdminbereicheTests
{
	/// <summary>Wer welchen Bereich des Adminpanels öffnen darf, an den Grenzen der Stufen; die alten Namen meinen ihre Stufe.</summary>
	[Theory]
	[InlineData(Systemrolle.Keine, Adminbereich.Dashboard, false)]
	[InlineData(Systemrolle.Supporter, Adminbereich.Tickets, true)]
	[InlineData(Systemrolle.Supporter, Adminbereich.Speditionen, false)]
	[InlineData(Systemrolle.Moderator, Adminbereich.Umfragen, true)]
	[InlineData(Systemrolle.Moderator, Adminbereich.Funktionen, false)]
	[InlineData(Systemrolle.Admin, Adminbereich.Systemrollen, true)]
	[InlineData(Systemrolle.Superadmin, Adminbereich.Updates, false)]
	[InlineData(Systemrolle.Supervisor, Adminbereich.Datenbank, true)]
	[InlineData(Systemrolle.Supervisor, Adminbereich.BetaTester, true)]
	public void Stufe_oeffnet_Bereich(Systemrolle rolle, Adminbereich bereich, bool darf)
	{
		Assert.Equal(darf, Adminbereiche.Darf(rolle, bereich));
		// Ausgegraut steht der Bereich genau dann, wenn er nicht offen ist, mit dem Grund.
		Assert.Equal(darf, Adminbereiche.Sperrgrund(rolle, bereich) == "");
	}
}
