using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MibeNix.Fahrt;

/// <summary>
/// Die Steuererklärung im Fahrer-Cockpit: Quartal wählen, die Ausgaben
/// angeben und abgeben, den Bescheid lesen.
/// </summary>
public sealed partial class Fahrersteuerbereich : ObservableObject
{
    private readonly ApiClient client;

    public Fahrersteuerbereich(ApiClient api)
    {
        client = api;
        Bescheide = new ObservableCollection<Fahrersteuerbescheid>();
        // Starts empty rather than null, because HatFehler reads Fehler.Length.
        _fehler = "";
    }

    /// <summary>Die bisherigen Bescheide, wie der Server sie liefert.</summary>
    public ObservableCollection<Fahrersteuerbescheid> Bescheide { get; }

    /// <summary>Der Stand vom Server: Kopfzeile, offenes Quartal, Buchungen, Bescheide.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Kopf))]
    [NotifyPropertyChangedFor(nameof(KannAbgeben))]
    [NotifyPropertyChangedFor(nameof(Hilfe))]
    private Fahrersteuerstand _stand;

    /// <summary>Die Angabe zum Führerschein.</summary>
    [ObservableProperty] private decimal _fuehrerschein;

    /// <summary>LKW: der Kauf geht auf drei Jahre.</summary>
    [ObservableProperty] private decimal _lkw;

    [ObservableProperty] private decimal _versicherung;
    [ObservableProperty] private decimal _werkstatt;
    [ObservableProperty] private decimal _sprit;

    /// <summary>
    /// Der Fehler der letzten Abgabe; sichtbar, <see cref="HatFehler"/> mit.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatFehler))]
    private string _fehler;

    /// <summary>
    /// Gesetzt, solange eine Abgabe läuft; sperrt die Schaltfläche über
    /// <see cref="KannAbgeben"/>.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannAbgeben))]
    private bool _laeuft;

    public bool HatFehler => Fehler.Length > 0;

    /// <summary>Der Kopftext des Abschnitts.</summary>
    public string Kopf => Stand?.Kopf ?? "";

    /// <summary>
    /// Darf der Fahrer jetzt eine Angabe abgeben: der Stand erlaubt es
    /// und keine Abgabe läuft gerade.
    /// </summary>
    public bool KannAbgeben => (Stand?.KannAbgeben ?? false) && !Laeuft;

    /// <summary>Ob es überhaupt Bescheide gibt: ohne braucht es den Abschnitt nicht.</summary>
    public bool HatBescheide => Bescheide.Count > 0;

    /// <summary>
    /// Der Hilfetext: nennt die gebuchten Beträge und warnt davor, mehr anzugeben.
    /// </summary>
    public string Hilfe
    {
        get
        {
            var gebucht = Stand?.Gebucht;
            // Without a loaded state there are no booked amounts, and the hint stays empty rather
            // than showing zeros.
            if (gebucht is null) return "";
            return Uebersetzung.Text(
                "In deinen Buchungen steht: Führerschein {0}, LKW (Kauf verteilt auf 3 Jahre) {1}, " +
                "Versicherung {2}, Werkstatt {3}, Sprit {4}. Gib nicht mehr an, sonst gibt es eine Strafe.",
                MibeNix.Contracts.Finanzen.Fahrersteuerregeln.Euro(gebucht.FuehrerscheinCents),
                MibeNix.Contracts.Finanzen.Fahrersteuerregeln.Euro(gebucht.LkwCents),
                MibeNix.Contracts.Finanzen.Fahrersteuerregeln.Euro(gebucht.VersicherungCents),
                MibeNix.Contracts.Finanzen.Fahrersteuerregeln.Euro(gebucht.WerkstattCents),
                MibeNix.Contracts.Finanzen.Fahrersteuerregeln.Euro(gebucht.SpritCents));
        }
    }

    public async Task LadeAsync()
    {
        // Only ApiException is caught; any other failure reaches the caller.
        try
        {
            var stand = await client.FahrersteuerAsync();
            Uebernimm(stand);
        }
        catch (ApiException)
        {
            // Bei einem Fehler des Servers bleibt der Abschnitt leer.
        }
    }

    private void Uebernimm(Fahrersteuerstand stand)
    {
        Stand = stand;
        // The list is rebuilt from the server's state each time instead of merged, so a bill never
        // appears twice.
        Bescheide.Clear();
        foreach (var b in stand.Bescheide) Bescheide.Add(b);
        // HatBescheide reads the collection count and is not raised by the Stand setter, so it is
        // announced by hand after the list is refilled.
        OnPropertyChanged(nameof(HatBescheide));
    }

    [RelayCommand]
    private async Task Abgeben()
    {
        // Returns without a request when there is no open quarter or a submission is still
        // running, so a double click cannot send the same return twice.
        if (Stand?.OffenesQuartal is not { } quartal || Laeuft) return;
        // Set before the first await; KannAbgeben turns false right away and disables the button
        // while the request runs.
        Laeuft = true;
        Fehler = "";
        try
        {
            var angabe = new Fahrersteuerangabe(quartal, Fuehrerschein, Lkw, Versicherung, Werkstatt, Sprit);
            var ergebnis = await client.FahrersteuerAbgebenAsync(angabe);
            Uebernimm(ergebnis);
            // The inputs are cleared only after the server accepted the return; on an error they
            // stay as entered so the driver can correct them.
            Fuehrerschein = Lkw = Versicherung = Werkstatt = Sprit = 0m;
        }
        catch (ApiException e)
        {
            // Die Meldung des Servers wird angezeigt.
            Fehler = e.Message;
        }
        finally
        {
            // Runs on success and on failure alike, so the button never stays locked.
            Laeuft = false;
        }
    }
}
