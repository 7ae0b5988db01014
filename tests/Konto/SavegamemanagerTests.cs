using MibeNix.Services;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Konto;

/// <summary>
/// Der Savegame-Manager, wie MibeNix.Windows ihn baut (Spielstandleger und Spielspeicherung), auf einem Dokumentenordner
/// mit zwei ATS-Profilen: Anna lokal und aktiv, Ben in der Steam Cloud (steam_profiles). ATS, weil der Spiel-Stand-in
/// anderer Tests als eurotrucks2 läuft und das Banner dann „läuft“ zeigte.
/// </summary>
[Collection(Dienstsammlung.Name)] // setzt HOME wie SpielstandTests: nie zugleich mit ihnen
public class SavegamemanagerTests
{
	[Fact]
	public void Schreibt_Geld_und_Erfahrung_in_den_gewaehlten_Stand()
	{
		Mit(profile =>
		{
			var seite = new SavegamemanagerViewModel(new Spielstandleger(), new Spielspeicherung()) { Ats = true };

			Assert.Equal(["Anna", "Ben"], seite.Profile.Select(karte => karte.Name));
			Assert.Equal("Anna", seite.Profil!.Name);
			Assert.Equal(Savegamebanner.Zu, seite.Banner);
			Assert.Equal("1200", seite.Geld);

			seite.Geld = "500000";
			seite.Erfahrung = "2000";
			seite.SetzeCommand.Execute(null);

			Assert.Equal("", seite.Fehler);
			Assert.Equal((500000L, 2000L), (seite.Stand!.Stand.Geld, seite.Stand.Stand.Erfahrung));
			Assert.Contains("\n money_account: 500000", File.ReadAllText(Path.Combine(profile, "416E6E61", "save", "1", "game.sii")));
		});
	}

	/// <summary>Ein Profil in der Steam Cloud bleibt, wie es ist: das Banner sagt es, der Knopf geht nicht.</summary>
	[Fact]
	public void Aendert_kein_Profil_in_der_Steam_Cloud()
	{
		Mit(_ =>
		{
			var seite = new SavegamemanagerViewModel(new Spielstandleger(), new Spielspeicherung()) { Ats = true };
			seite.Profil = seite.Profile.Single(karte => karte.Name == "Ben");

			Assert.Equal(Savegamebanner.Wolke, seite.Banner);
			Assert.NotNull(seite.Stand);
			Assert.False(seite.SetzeCommand.CanExecute(null));
		});
	}

	/// <summary>Legt die Profile unter einem eigenen HOME an (MyDocuments ist auf Linux $HOME/Documents) und gibt den lokalen Profilordner.</summary>
	private static void Mit(Action<string> test)
	{
		var home = Environment.GetEnvironmentVariable("HOME");
		var neu = Directory.CreateTempSubdirectory("mibenix-home-").FullName;
		var spiel = Path.Combine(neu, "Documents", "American Truck Simulator");
		Profil(Path.Combine(spiel, "profiles", "416E6E61"));
		Profil(Path.Combine(spiel, "steam_profiles", "42656E"));
		// Anna hat zuletzt gespielt.
		File.SetLastWriteTimeUtc(Path.Combine(spiel, "steam_profiles", "42656E", "profile.sii"), DateTime.UtcNow.AddDays(-1));
		Environment.SetEnvironmentVariable("HOME", neu);
		try { test(Path.Combine(spiel, "profiles")); }
		finally { Environment.SetEnvironmentVariable("HOME", home); }
	}

	private static void Profil(string ordner)
	{
		var stand = Directory.CreateDirectory(Path.Combine(ordner, "save", "1")).FullName;
		File.WriteAllText(Path.Combine(ordner, "profile.sii"), "SiiNunit\n{\nuser_profile : _nameless.1 {\n cached_experience: 500\n}\n}\n");
		File.WriteAllText(Path.Combine(stand, "game.sii"), "SiiNunit\n{\neconomy : _nameless.2 {\n experience_points: 500\n}\nbank : _nameless.3 {\n money_account: 1200\n}\n}\n");
		File.WriteAllText(Path.Combine(stand, "info.sii"), "SiiNunit\n{\nsave_container : _nameless.4 {\n name: \"Vor der Fahrt\"\n info_money_account: 1200\n info_players_experience: 500\n}\n}\n");
	}
}
