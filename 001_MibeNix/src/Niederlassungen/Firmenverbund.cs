using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Die Zugaenge zu einer Firma auf einem oder mehreren Wegen, nach ihrer Art geordnet.
/// </summary>
public sealed class Firmenverbund {
	private readonly Firmenzugang[] _zugaenge;

	public Firmenverbund(params Firmenzugang[] zugaenge) {
		// The sort uses Art at construction time. If an Art later changes through its delegate,
		// the order is not redone and Erster may no longer be the lowest Art.
		_zugaenge = zugaenge.OrderBy(zugang => zugang.Art).ToArray();
	}

	/// <summary>Ein einzelner Zugang als Verbund, dessen Art den Rechten folgt.</summary>
	public static Firmenverbund Einzeln(INiederlassungsdienst dienst, INiederlassungsrechte rechte, ApiClient? api = null)
		=> new (new Firmenzugang(() => rechte.ImBusunternehmen ? Firmenart.Bus : Firmenart.Buero, dienst, rechte, api));

	public IReadOnlyList<Firmenzugang> Zugaenge => _zugaenge;

	public bool Gemischt => _zugaenge.Length > 1;

	/// <summary>
	/// This throws if the group was built with no accesses at all.
	/// </summary>
	public Firmenzugang Erster => _zugaenge[0];

	public Firmenzugang? Von(Firmenart art) {
		return _zugaenge.FirstOrDefault(zugang => zugang.Art == art);
	}

	/// <summary>
	/// Der Zugang der gefragten Art, sonst der erste.
	/// </summary>
	public Firmenzugang Fuer(Firmenart art) {
		// This falls back to the first access when no access of the requested kind exists, so
		// callers cannot tell whether they got a match.
		return Von(art) ?? Erster;
	}

	/// <summary>Ob einer der Zugaenge eine Bedingung erfuellt.</summary>
	public bool Irgendeine(Func<INiederlassungsrechte, bool> frage) {
		return _zugaenge.Any(zugang => frage(zugang.Rechte));
	}

	public event Action? Geaendert {
		add {
			foreach (Firmenzugang zugang in _zugaenge) {
				// A handler is attached to every access's rights, so it runs once per access that
				// reports a change.
				zugang.Rechte.Geaendert += value;
			}
		}
		remove {
			foreach (Firmenzugang zugang in _zugaenge) {
				zugang.Rechte.Geaendert -= value;
			}
		}
	}
}
