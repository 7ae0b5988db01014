/*
 * View model for a phone screen where the user lists their own support tickets, opens one, creates
 * a new one or adds a reply, with every request going through ApiClient. OffenesTicket and
 * NeuOffen choose what the screen shows: the list when neither is set, the detail view when a
 * ticket is open, and the new-ticket form when only NeuOffen is set. Laedt stops a second send
 * from starting while one is running. Any ApiException message goes into Fehler, which in turn
 * drives HatFehler.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die eigenen Anfragen an den Support – anlegen, Antworten sehen.</summary>
public sealed partial class HandySupportViewModel : ObservableObject
{
    private readonly ApiClient _api;

    public HandySupportViewModel(ApiClient api)
    {
        _api = api;
        // Starting the strings at "" keeps Fehler.Length in HatFehler from ever reading null.
        Tickets = [];
        _betreff = "";
        _text = "";
        _antwort = "";
        _fehler = "";
    }

    public ObservableCollection<Ticket> Tickets { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeListe), nameof(ZeigeTicket))]
    private Ticket? _offenesTicket;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeListe))]
    private bool _neuOffen;

    [ObservableProperty]
    private string _betreff;

    [ObservableProperty]
    private string _text;

    [ObservableProperty]
    private string _antwort;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatFehler))]
    private string _fehler;

    [ObservableProperty]
    private bool _laedt;

    public bool HatFehler => Fehler.Length > 0;
    public bool ZeigeListe => OffenesTicket is null && !NeuOffen;
    public bool ZeigeTicket => OffenesTicket is not null;
    /// <summary>
    /// Changes to the collection do not notify this property, so LadeAsync raises the change itself
    /// after refilling.
    /// </summary>
    public bool KeineTickets => Tickets.Count == 0;

    public async Task LadeAsync()
    {
        Fehler = "";
        try
        {
            var gelesen = await _api.TicketsAsync();
            Tickets.Clear();
            // Sorts the list so the most recently changed ticket comes first.
            foreach (var ticket in gelesen.OrderByDescending(t => t.Geaendert))
            {
                Tickets.Add(ticket);
            }
            OnPropertyChanged(nameof(KeineTickets));
        }
        catch (ApiException exception)
        {
            Fehler = exception.Message;
        }
    }

    [RelayCommand]
    private async Task OeffneAsync(Ticket? ticket)
    {
        if (ticket is null) return;
        Fehler = "";
        Antwort = "";
        try
        {
            OffenesTicket = await _api.TicketAsync(ticket.Id);
        }
        catch (ApiException exception)
        {
            Fehler = exception.Message;
        }
    }

    [RelayCommand]
    private async Task ZurueckAsync()
    {
        OffenesTicket = null;
        NeuOffen = false;
        await LadeAsync();
    }

    [RelayCommand]
    private void Neu()
    {
        Fehler = "";
        Betreff = "";
        Text = "";
        NeuOffen = true;
    }

    [RelayCommand]
    private async Task SendeNeuAsync()
    {
        if (Laedt) return;
        // Text with fewer than 5 non-space characters is rejected before any request is made.
        if (Text.Trim().Length < 5)
        {
            Fehler = Uebersetzung.Text("Beschreib bitte kurz, worum es geht.");
            return;
        }
        var betreff = Betreff.Trim();
        // A subject shorter than 3 characters is replaced by the trimmed text. For example, an
        // 80-character text gives its first 60 characters, while a 20-character text is used
        // whole.
        if (betreff.Length < 3)
        {
            betreff = Text.Trim().Length > 60 ? Text.Trim()[..60] : Text.Trim();
        }
        Laedt = true;
        Fehler = "";
        try
        {
            await _api.TicketAnlegenAsync(new Ticketwunsch(betreff, Text.Trim()));
            // The form only closes after a successful create, so on failure the user's input stays
            // in place.
            NeuOffen = false;
            await LadeAsync();
        }
        catch (ApiException exception)
        {
            Fehler = exception.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task AntworteAsync()
    {
        // An empty or whitespace-only reply is ignored without showing an error.
        if (Laedt || OffenesTicket is not { } ticket || Antwort.Trim().Length == 0)
        {
            return;
        }
        Laedt = true;
        Fehler = "";
        try
        {
            await _api.TicketNachschiebenAsync(ticket.Id, new Ticketnachschub(Antwort.Trim()));
            Antwort = "";
            var aktualisiert = await _api.TicketAsync(ticket.Id);
            // The user may have gone back or opened another ticket during the awaits, so the
            // result is only applied if the same ticket is still open.
            if (OffenesTicket?.Id == ticket.Id) OffenesTicket = aktualisiert;
        }
        catch (ApiException exception)
        {
            Fehler = exception.Message;
        }
        finally
        {
            Laedt = false;
        }
    }
}
