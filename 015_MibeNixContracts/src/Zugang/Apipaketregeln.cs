/*
 * Maps API package integers to the Apipaket enum for validity, permissions and translated labels;
 * only the full-access package may use the fleet.
 */
namespace MibeNix.Contracts.Zugang;

public static class Apipaketregeln
{
	public const int Webseite = (int)Apipaket.Webseite;
	public const int Vollzugriff = (int)Apipaket.Vollzugriff;

	public static bool Gueltig(int paket)
		=> Enum.IsDefined(typeof(Apipaket), paket);

	public static bool DarfFuhrpark(int paket)
		=> paket == (int)Apipaket.Vollzugriff;

	/// <summary>
	/// Casting an undefined integer does not throw, so unknown packages reach the default arm.
	/// </summary>
	public static string Name(int paket)
		=> ((Apipaket)paket) switch {
			Apipaket.Webseite => Anzeigetext.Text("Webseite"),
			Apipaket.Vollzugriff => Anzeigetext.Text("Vollzugriff"),
			_ => Anzeigetext.Text("Unbekannt"),
		};

	/// <summary>
	/// Unknown packages get an empty description.
	/// </summary>
	public static string Inhalt(int paket)
		=> ((Apipaket)paket) switch {
			Apipaket.Webseite
				=> Anzeigetext.Text("Touren, Statistik und Erlöse"),
			Apipaket.Vollzugriff
				=> Anzeigetext.Text("Touren, Statistik, Erlöse und Fuhrpark"),
			_ => "",
		};
}
