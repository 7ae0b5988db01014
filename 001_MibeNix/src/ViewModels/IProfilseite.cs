/*
 * Navigation contract for the profile page, and ticket list filters.
 */
namespace MibeNix.ViewModels;

public interface IProfilseite
{
    Task ZeigeTicketAsync(int id);
    Task ZiehNachAsync(int id);
    void ZeigePostfach();
    void ZeigeShop();
}

public enum Ticketfilter { Alle, Meine, Beta }
