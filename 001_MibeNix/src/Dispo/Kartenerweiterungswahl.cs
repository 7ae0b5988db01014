#region Benutzte Bibliotheken

using CommunityToolkit.Mvvm.ComponentModel;

#endregion

namespace MibeNix.Dispo;

/// <summary>Ein DLC-Eintrag, der in der Kartenwahl ein- oder ausgeknipst werden kann.</summary>
public sealed partial class Kartenerweiterungswahl : ObservableObject
{
	#region Öffentliche Eigenschaften

	/// <summary>Der DLC-Schlüssel.</summary>
	public string Schluessel { get; }

	/// <summary>Der Name des DLC aus den Metadaten.</summary>
	public string Name { get; }

	/// <summary>Wahr, wenn der DLC eingebunden wird.</summary>
	[ObservableProperty]
	private bool _an;

	#endregion

	#region Konstruktor

	/// <summary>Verbindet die Erweiterung mit der Wahl.</summary>
	public Kartenerweiterungswahl(string schluessel, string name, bool an, Action<string, bool> schalte)
	{
		_schalte = schalte;
		Schluessel = schluessel;
		Name = name;
		// Writes the field directly so no change notification fires during construction and the
		// callback is not called for the starting value.
		_an = an;
	}

	#endregion

	#region Öffentliche Methoden

	/// <summary>Setzt den Schalter, ohne die Wahl anzustossen.</summary>
	public void Setze(bool an)
	{
		// While _stumm is set, OnAnChanged skips the callback. The flag must be cleared
		// afterwards, or every later toggle would stay silent.
		_stumm = true;
		An = an;
		_stumm = false;
	}

	#endregion

	#region Benachrichtigungen

	/// <summary>Meldet einen veränderten Schalter an die Wahl.</summary>
	partial void OnAnChanged(bool value)
	{
		// Only a change made by the user reaches the selection; changes made through Setze only
		// update the display.
		if (!_stumm)
		{
			_schalte.Invoke(Schluessel, value);
		}
	}

	#endregion

	#region Private Member

	/// <summary>Die Methode, die den Schalter in die Wahl eintraegt.</summary>
	private readonly Action<string, bool> _schalte;

	/// <summary>Wahr, solange der Schalter über <see cref="Setze"/> gestellt wird und die
	/// Wahl nicht anstossen soll.</summary>
	private bool _stumm;

	#endregion
}
