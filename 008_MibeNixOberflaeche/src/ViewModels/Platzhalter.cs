using System;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Oberflaeche.Bereiche;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.ViewModels;

/// <summary>Der geteilte Platzhalter-Inhalt: ein Text „Kommt in Kürze",
/// zusammen mit dem Titel seines Bereichs.</summary>
public sealed class PlatzhalterViewModel : ObservableObject
{
    public PlatzhalterViewModel(string titel) => Titel = titel;

    /// <summary>
    /// Fixed at construction, so it never raises change notifications.
    /// </summary>
    public string Titel { get; }
    /// <summary>
    /// The translation is looked up on every read rather than stored, and no change notification is
    /// raised for it.
    /// </summary>
    public string Text => Uebersetzung.Text("Kommt in Kürze");
}

/// <summary>Liefert den übersetzten Titel eines Bereichs oder Zugangs als Kopf des Platzhalter-Inhalts;
/// für unbekannte Ziele einen leeren Text.</summary>
public static class Platzhalter
{
    /// <summary>
    /// Each constant pattern also checks the enum type, so a Bereich and a Zugang member with the
    /// same underlying number cannot match each other's case. Null and any unlisted member fall to
    /// the empty string.
    /// </summary>
    public static string Titel(Enum ziel) => ziel switch
    {
        Bereich.Dashboard => Uebersetzung.Text("Dashboard"),
        Bereich.Fahrt => Uebersetzung.Text("Fahrt"),
        Bereich.Auftraege => Uebersetzung.Text("Aufträge"),
        Bereich.Finanzen => Uebersetzung.Text("Finanzen"),
        Bereich.Spedition => Uebersetzung.Text("Spedition"),
        Bereich.Profil => Uebersetzung.Text("Profil"),
        Bereich.Statistik => Uebersetzung.Text("Statistik"),
        Bereich.Dispo => Uebersetzung.Text("Dispo"),
        Bereich.Savegame => Uebersetzung.Text("Savegame-Manager"),
        Zugang.Anmeldung => Uebersetzung.Text("Anmeldung"),
        Zugang.Einrichtung => Uebersetzung.Text("Einrichtung"),
        Zugang.Speditionswahl => Uebersetzung.Text("Spedition wählen"),
        _ => "",
    };
}
