using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts;
using MibeNix.Spedition;
using System.Threading.Tasks;
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
/// <summary>
/// Placeholder page for branch locations: it loads nothing, never reports an open sheet, and has
/// nothing to release on leaving.
/// </summary>
public sealed class Standortplatzhalter : ObservableObject, IStandortseite, ISeitenabschied
{
	public string Titel => Uebersetzung.Text("Niederlassungen");

	public string Text => Uebersetzung.Text("Kommt in Kürze");

	public Task InitializeAsync()
	{
		return Task.CompletedTask;
	}

	public bool BlattOffen => false;

	public void Verlasse()
	{
	}
}
