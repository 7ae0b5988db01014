/*
 * Holds one user's contribution to a goal, with amount and kilometre text derived for display.
 */
namespace MibeNix.Contracts.Ziele;

public sealed record Zielbeitrag(
	int UserId,
	string Name,
	string AvatarUrl,
	long Cents,
	int Fahrten,
	decimal Km = 0m
) {
	/// <summary>
	/// 12345 cents gives 123.45.
	/// </summary>
	public decimal Betrag => Cents / 100m;
	public string Kilometertext => Anzeigetext.Text("{0:N0} km", Km);
}
