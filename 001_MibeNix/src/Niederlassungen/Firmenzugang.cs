using System;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Der Dienst und die Rechte einer Firma, je nachdem auf welchem Weg man hineinkam.
/// </summary>
public sealed class Firmenzugang {
	private readonly Func<Firmenart> _art;

	public Firmenzugang(Firmenart art, INiederlassungsdienst dienst, INiederlassungsrechte rechte, ApiClient? api = null)
		: this(() => art, dienst, rechte, api) { }

	/// <remarks>
	/// Die Art wird bei jedem Zugriff gelesen, nicht beim Anlegen festgehalten.
	/// </remarks>
	internal Firmenzugang(Func<Firmenart> art, INiederlassungsdienst dienst, INiederlassungsrechte rechte, ApiClient? api) {
		_art = art;
		// The delegate, not a fixed value, is handed on, so the wrapped service sees the same Art
		// as this access.
		Dienst = new Herkunftsdienst(dienst, art);
		Rechte = rechte;
		Api = api;
	}

	/// <summary>
	/// The delegate is evaluated on each read, so Art and Bus can change over the lifetime of the
	/// object.
	/// </summary>
	public Firmenart Art => _art();

	public bool Bus => Art == Firmenart.Bus;

	public INiederlassungsdienst Dienst { get; }

	public INiederlassungsrechte Rechte { get; }

	public ApiClient? Api { get; }
}
