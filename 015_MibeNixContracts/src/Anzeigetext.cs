/*
 * Routes German display text through the replaceable Uebersetze function and formats any
 * placeholders with the current culture.
 */
namespace MibeNix.Contracts;

public static class Anzeigetext
{
	public static string Vormerken(string deutsch) => deutsch;

	public static string Text(string deutsch)
		=> Uebersetze(deutsch);

	public static string Text(string deutsch, params object[] werte)
	{
		try {
			return string.Format(
				System.Globalization.CultureInfo.CurrentCulture,
				Uebersetze(deutsch),
				werte);
		} catch (FormatException) {
			// If the translated text has broken placeholders, the German source is formatted
			// instead.
			return string.Format(
				System.Globalization.CultureInfo.CurrentCulture,
				deutsch,
				werte);
		}
	}

	/// <summary>
	/// By default the text is returned unchanged.
	/// </summary>
	public static Func<string, string> Uebersetze { get; set; } = deutsch => deutsch;
}
