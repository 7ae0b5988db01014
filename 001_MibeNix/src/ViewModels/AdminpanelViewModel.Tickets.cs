/*
 * Runs the admin ticket board. It counts open, long-waiting, own and solved tickets, builds the
 * filter chips, and builds one sorted block per column from _alleTickets. It also lets the admin
 * open a ticket, move it between columns and reply. OffenesTicket holds the ticket in the detail
 * view. After each await that refreshes it, the code checks that the same ticket is still open
 * before replacing it, so a switch made meanwhile is kept. Successful changes go through the API
 * and are followed by LadeTicketsAsync and HoleEingangAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    private void FuelleTickets()
    {
        // Without a session user this is 0, so "Nur meine" and TicketsBeiDir match only tickets
        // whose BearbeiterId is 0.
        var ich = _sitzung.User?.Id ?? 0;
        var offene = _alleTickets.Where(ticket => !ticket.IstGeloest).ToList();
        // These counters cover all tickets and ignore the active filter.
        TicketsOffen = offene.Count;
        TicketsLange = offene.Count(ticket => ticket.WartetRot);
        TicketsBeiDir = offene.Count(ticket => ticket.BearbeiterId == ich);
        TicketsGeloest = _alleTickets.Count - offene.Count;

        Ticketfilterliste.Clear();
        foreach (var (filter, name) in new[]
                 {
                     (Ticketfilter.Alle, "Alle"),
                     (Ticketfilter.Meine, "Nur meine"),
                     (Ticketfilter.Beta, "Beta"),
                 })
        {
            Ticketfilterliste.Add(new Ticketfilterchip(filter, name, filter == Ticketfilter));
        }

        Ticketspalten.Clear();
        // Every column value gets a block, even when its list is empty.
        foreach (var spalte in Enum.GetValues<Ticketspalte>())
        {
            // Wer schon lange wartet, steht oben, danach das Neueste.
            var block = _alleTickets.Where(ticket => ticket.Spalte == spalte && PasstZumTicketfilter(ticket, ich))
                .OrderByDescending(ticket => ticket.ZeigtWartezeit ? ticket.Wartezeit : TimeSpan.Zero)
                .ThenByDescending(ticket => ticket.Geaendert)
                .ToList();
            Ticketspalten.Add(new Ticketspaltenblock(spalte,
                Ticketregeln.Spaltenname(spalte), Ticketregeln.Spaltenerklaerung(spalte), block));
        }
    }

    /// <summary>
    /// Applies only to the column blocks. The default branch covers Alle.
    /// </summary>
    private bool PasstZumTicketfilter(Ticket ticket, int ich) => Ticketfilter switch
    {
        Ticketfilter.Meine => ticket.BearbeiterId == ich,
        Ticketfilter.Beta => ticket.IstBeta,
        _ => true,
    };

    private async Task ZiehTicketNachAsync(int id)
    {
        try
        {
            var ticket = await _api.AdminTicketAsync(id);
            // Replaces the view only if the same ticket is still open after the request.
            if (OffenesTicket?.Id == id)
            {
                OffenesTicket = ticket;
            }
        }
        catch (ApiException)
        {
            // A failed refresh closes the view for that ticket without setting Fehler.
            if (OffenesTicket?.Id == id)
            {
                OffenesTicket = null;
            }
        }
    }

    [RelayCommand]
    private async Task OeffneTicketAsync(Ticket? welches)
    {
        if (welches is null)
        {
            return;
        }
        Fehler = "";
        try
        {
            var ticket = await _api.AdminTicketAsync(welches.Id);
            OffenesTicket = ticket;
            // The reply draft is cleared only once the new ticket has loaded. On failure, the
            // previous ticket and draft stay.
            Antworttext = "";
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    [RelayCommand]
    private void SchliesseTicketansicht() => OffenesTicket = null;

    [RelayCommand]
    private Task UebernimmTicketAsync(Ticket? ticket) => SetzeTicketspalteAsync(ticket, Ticketspalte.Bearbeitung);

    /// <summary>
    /// Without a parameter it acts on the ticket in the detail view.
    /// </summary>
    [RelayCommand]
    private Task OeffneTicketWiederAsync(Ticket? ticket) => SetzeTicketspalteAsync(ticket ?? OffenesTicket, Ticketspalte.Bearbeitung);

    [RelayCommand]
    private Task SchiebeTicketLinksAsync(Ticket? ticket) =>
        ticket is not null && Ticketregeln.Links(ticket.Spalte) is { } spalte
            ? SetzeTicketspalteAsync(ticket, spalte)
            : Task.CompletedTask;

    [RelayCommand]
    private Task SchiebeTicketRechtsAsync(Ticket? ticket) =>
        ticket is not null && Ticketregeln.Rechts(ticket.Spalte) is { } spalte
            ? SetzeTicketspalteAsync(ticket, spalte)
            : Task.CompletedTask;

    private async Task SetzeTicketspalteAsync(Ticket? ticket, Ticketspalte spalte)
    {
        if (ticket is null)
        {
            return;
        }
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AdminTicketspalteAsync(ticket.Id, new Ticketspaltenwunsch(spalte));
            // The detail view is refreshed only when this ticket is the open one, and the check is
            // repeated after the fetch.
            if (OffenesTicket?.Id == ticket.Id)
            {
                var aktualisiert = await _api.AdminTicketAsync(ticket.Id);
                if (OffenesTicket?.Id == ticket.Id)
                {
                    OffenesTicket = aktualisiert;
                }
            }
            await LadeTicketsAsync();
            await HoleEingangAsync();
            // Set after the reloads, so it appears only when they did not throw.
            Meldung = $"{ticket.Nummer} liegt jetzt in \"{Ticketregeln.Spaltenname(spalte)}\".";
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    [RelayCommand]
    private Task AntworteAsync() => SchickeAntwortAsync(schliessen: false);

    [RelayCommand]
    private Task AntworteUndSchliesseAsync() => SchickeAntwortAsync(schliessen: true);

    private async Task SchickeAntwortAsync(bool schliessen)
    {
        // Captured once so the later awaits and messages refer to the ticket being answered, even
        // if the view changes meanwhile.
        var ticket = OffenesTicket;
        if (ticket is null)
        {
            return;
        }
        Fehler = "";
        Meldung = "";
        // TextTaugt decides, and nothing is sent when it fails.
        if (!Ticketregeln.TextTaugt(Antworttext))
        {
            Fehler = "Schreibe eine Antwort. Mindestens fünf Zeichen.";
            return;
        }
        try
        {
            await _api.AdminTicketAntwortAsync(
                ticket.Id,
                new Ticketantwort(Antworttext.Trim(), schliessen));
            Antworttext = "";
            var aktualisiert = await _api.AdminTicketAsync(ticket.Id);
            if (OffenesTicket?.Id == ticket.Id)
            {
                OffenesTicket = aktualisiert;
            }
            Meldung = schliessen
                ? $"{ticket.Nummer} beantwortet und geschlossen."
                : $"{ticket.Nummer} beantwortet, wartet jetzt auf {ticket.Ersteller}.";
            await LadeTicketsAsync();
            await HoleEingangAsync();
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }
}
