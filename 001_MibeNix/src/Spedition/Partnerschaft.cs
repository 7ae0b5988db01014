/*
 * View models for a partnership screen: cards for partner requests with a message thread,
 * selectable options, selectable drivers, cards for shared tours, and nodes for a company network
 * drawing. A request card does no network work itself. It sends loading and writing through its
 * parent view model and replaces its whole thread with the array that comes back. The tour card
 * and the network node only read from the data they are given at construction, apart from their
 * selection fields.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.SignalR.Client;
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

/// <summary>
/// Eine Anfrage auf dem Schirm.
/// </summary>
public sealed partial class PartneranfragekarteViewModel : ObservableObject
{
    /// <summary>
    /// The parent view model makes the calls that fetch and post messages. The card only forwards
    /// the request id and shows the result.
    /// </summary>
    private readonly PartnerschaftViewModel _eltern;
    public Partneranfrage Anfrage { get; }
    public bool Eingehend { get; }

    /// <summary>
    /// Stays true while a send is running. That makes KannSchreiben false, so a second send cannot
    /// start until the first one ends.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannSchreiben))]
    private bool _schreibt;

    /// <summary>
    /// Ein Gespraech gehoert zu einer Anfrage. Aufklappen holt den Verlauf.
    /// </summary>
    [ObservableProperty]
    private bool _gespraechOffen;

    /// <summary>
    /// Uebernimm clears and refills this list each time. Messages are never appended one by one
    /// from here.
    /// </summary>
    public ObservableCollection<Partnernachricht> Verlauf { get; } = new ObservableCollection<Partnernachricht>();
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannSchreiben))]
    private string _entwurf = "";
    /// <summary>
    /// An empty string means there is no error. ZeigeGespraechsfehler is based only on its length.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeGespraechsfehler))]
    private string _gespraechsfehler = "";

    public string Name => Anfrage.Name;
    public string Tag => Anfrage.Tag;
    public int Mitglieder => Anfrage.Mitglieder;
    public string Nachricht => Anfrage.Nachricht;
    public string LogoUrl => Anfrage.LogoUrl;

    public int TextMaximum => 2000;
    public string Leertext => Eingehend
        ? Uebersetzung.Text("Noch nichts geschrieben. Fragt nach, bevor ihr entscheidet.")
        : Uebersetzung.Text("Noch nichts geschrieben. Ihr könnt der Spedition schreiben, solange sie noch nicht entschieden hat.");
    /// <summary>
    /// A change to the collection does not notify this property, so Uebernimm raises it by hand
    /// after refilling.
    /// </summary>
    public bool KeinVerlauf => Verlauf.Count == 0;
    public bool ZeigeGespraechsfehler => Gespraechsfehler.Length > 0;
    public string Gespraechsknopf => GespraechOffen
        ? Uebersetzung.Text("Gespräch zu")
        : Uebersetzung.Text("Anschreiben");
    /// <summary>
    /// Only the first element of the check result is used. The value is re-announced whenever
    /// Schreibt or Entwurf changes.
    /// </summary>
    public bool KannSchreiben => !Schreibt && Partnergespraech.PruefeText(Entwurf).Item1;

    public PartneranfragekarteViewModel(
        PartnerschaftViewModel eltern,
        Partneranfrage anfrage,
        bool eingehend)
    {
        _eltern = eltern;
        Anfrage = anfrage;
        Eingehend = eingehend;
    }

    [RelayCommand]
    private void KlappGespraech() => GespraechOffen = !GespraechOffen;

    /// <summary>
    /// Gespraechsknopf depends on GespraechOffen but has no generated notification, so it is raised
    /// here. Every opening reloads the thread without waiting. LadeVerlaufAsync catches all
    /// exceptions, so the discarded task never leaves an unobserved failure.
    /// </summary>
    partial void OnGespraechOffenChanged(bool value)
    {
        OnPropertyChanged(nameof(Gespraechsknopf));
        if (value)
        {
            _ = LadeVerlaufAsync();
        }
    }

    /// <summary>Holt alles, was bisher zwischen euch geschrieben wurde.</summary>
    public async Task LadeVerlaufAsync()
    {
        // If loading fails, the old Verlauf stays as it was and only the error text is set.
        try
        {
            Uebernimm(await _eltern.VerlaufAsync(Anfrage.Id));
        }
        catch (Exception ausnahme)
        {
            Gespraechsfehler = PartnerschaftViewModel.Klartext(ausnahme);
        }
    }

    [RelayCommand]
    private async Task SchreibeAsync()
    {
        // The command can be run directly, so the same condition as the button is checked again.
        // An invalid draft, or a send already in progress, returns without any call.
        if (!KannSchreiben)
        {
            return;
        }

        // The sending flag is set and the old error is cleared before the await. The view is
        // locked for the whole request.
        Schreibt = true;
        Gespraechsfehler = "";
        try
        {
            // The parent returns the full thread after writing, and it replaces Verlauf. The draft
            // is cleared only on success, so a failed text stays for another try.
            Uebernimm(await _eltern.SchreibeAsync(Anfrage.Id, Entwurf));
            Entwurf = "";
        }
        catch (Exception ausnahme)
        {
            Gespraechsfehler = PartnerschaftViewModel.Klartext(ausnahme);
        }
        finally
        {
            // Runs after success or failure, so sending is always possible again afterwards.
            Schreibt = false;
        }
    }

    /// <summary>
    /// Each Add raises its own collection event. KeinVerlauf is announced once at the end.
    /// </summary>
    private void Uebernimm(Partnernachricht[] frisch)
    {
        Verlauf.Clear();
        foreach (var nachricht in frisch)
        {
            Verlauf.Add(nachricht);
        }
        OnPropertyChanged(nameof(KeinVerlauf));
    }
}

/// <summary>
/// Eine Auswahlmoeglichkeit: ihr Wert, ihr Text,<br />
/// ob sie gewählt ist.
/// </summary>
public sealed partial class Teiloption : ObservableObject
{
    public int Wert { get; }
    public string Text { get; }

    [ObservableProperty]
    private bool _istGewaehlt;

    public Teiloption(int wert, string text, bool istGewaehlt = false)
    {
        Wert = wert;
        Text = text;
        // Sets the backing field directly, so no change notification is raised during
        // construction.
        _istGewaehlt = istGewaehlt;
    }
}

/// <summary>
/// Ein Fahrer, den man erlauben kann – oder nicht.
/// </summary>
public sealed partial class Teilfahrer : ObservableObject
{
    public int Id { get; }
    public string Name { get; }

    [ObservableProperty]
    private bool _istGewaehlt;

    public Teilfahrer(GeteilterFahrer fahrer)
    {
        Id = fahrer.Id;
        Name = fahrer.Name;
    }
}

/// <summary>Eine geteilte Tour auf dem Schirm.
/// </summary>
public sealed partial class GeteiltekarteViewModel : ObservableObject
{
    /// <summary>
    /// Passed in from outside and combined with the tour's own flag for the withdraw button.
    /// </summary>
    private readonly bool _darfTeilen;

    public GeteilteTour Tour { get; }

    public bool ZeigeZurueckziehen => Tour.KannZurueckziehen && _darfTeilen;
    public string Titel => Tour.Titel;
    public string Standtext => Tour.Standtext;
    /// <summary>
    /// Shows the other side: the sender for an incoming tour, the recipient for an outgoing one.
    /// </summary>
    public string Partnername => Tour.Eingehend ? Tour.VonName : Tour.AnName;
    public string Richtungstext => Tour.Eingehend
        ? Uebersetzung.Text("von {0}", Tour.VonName)
        : Uebersetzung.Text("an {0}", Tour.AnName);
    public string Arttext => PartnerschaftViewModel.Arttext(Tour.Art);
    public string Anteiltext => Tour.Eingehend
        ? Uebersetzung.Text("Euer Anteil: {0} %", Tour.AnteilPartnerProzent)
        : Uebersetzung.Text("Anteil für den Partner: {0} %", Tour.AnteilPartnerProzent);
    public string Schadentext => Uebersetzung.Text(
        "Schäden zahlt: {0}",
        PartnerschaftViewModel.Schadentext(Tour.SchadenZahlt));
    public string Fahrertext => string.IsNullOrEmpty(Tour.FahrerName)
        ? Uebersetzung.Text("Noch kein Fahrer")
        : Uebersetzung.Text("Fährt: {0}", Tour.FahrerName);
    /// <summary>
    /// An empty list is shown as every driver being allowed, not as none.
    /// </summary>
    public string Erlaubttext => Tour.ErlaubteFahrer.Count == 0
        ? Uebersetzung.Text("Alle Fahrer erlaubt")
        : Uebersetzung.Text("Erlaubt: {0}", string.Join(", ", Tour.ErlaubteFahrer.Select(fahrer => fahrer.Name)));

    /// <summary>
    /// Knöpfe je nachdem, auf welcher Seite die Tour wohnt.
    /// </summary>
    public bool KannAnnehmen => Tour.KannAnnehmen;
    public bool KannZurueckziehen => Tour.KannZurueckziehen;

    public GeteiltekarteViewModel(GeteilteTour tour, bool darfTeilen)
    {
        _darfTeilen = darfTeilen;
        Tour = tour;
    }

    /// <summary>Die Fahrer, die die Tour fahren dürfen.</summary>
    public IReadOnlyList<GeteilterFahrer> Fahrer => Tour.ErlaubteFahrer;
    /// <summary>
    /// The choice appears only if the tour can be accepted and more than one driver is allowed.
    /// With a single driver there is nothing to choose.
    /// </summary>
    public bool ZeigeFahrerwahl => Tour.KannAnnehmen && Tour.ErlaubteFahrer.Count > 1;
    [ObservableProperty]
    private GeteilterFahrer? _gewaehlterFahrer;
}

/// <summary>
/// Ein Knoten im Firmennetz.
/// </summary>
public sealed partial class Verbundknoten : ObservableObject
{
    /// <summary>
    /// Groesse des Knotens.
    /// </summary>
    public const double Breite = 200;
    /// <summary>
    /// Breite and Hoehe set the box around the centre point that Links and Oben calculate.
    /// </summary>
    public const double Hoehe = 54;
    public string Schluessel { get; }
    public string Name { get; }
    public string Tag { get; }
    public string Zeile { get; }
    public string Art { get; }
    /// <summary>Das Logo des Unternehmens.</summary>
    public string LogoUrl { get; }

    /// <summary>Mittelpunkt, nicht links oben.</summary>
    public double X { get; }
    public double Y { get; }

    /// <summary>Für den Canvas: die linke obere Ecke.</summary>
    public double Links => X - Breite / 2;
    /// <summary>
    /// Example: X = 300 and Y = 100 give Links = 300 − 100 = 200 and Oben = 100 − 27 = 73.
    /// </summary>
    public double Oben => Y - Hoehe / 2;

    [ObservableProperty]
    private bool _istGewaehlt;

    public Verbundknoten(string schluessel, string name, string tag, string zeile, string art, double x, double y, string logoUrl)
    {
        Schluessel = schluessel;
        // Names longer than 22 characters keep their first 21 characters plus a dot, so the result
        // is exactly 22 long. A name of exactly 22 characters is kept unchanged.
        Name = name.Length > 22 ? name[..21] + "." : name;
        Tag = tag;
        Zeile = zeile;
        Art = art;
        LogoUrl = logoUrl;
        X = x;
        Y = y;
    }
}
