/*
 * Implements the transfer source by passing each call straight to the injected ApiClient, covering
 * the offer, target search, request listing, sending, accepting, declining and withdrawing. Every
 * method returns the client's task as is, without awaiting or changing its result.
 */
using MibeNix.Contracts.Companies;
using MibeNix.Services;
using System.Threading.Tasks;

namespace MibeNix.Spedition;

/// <summary>IUebertragungsquelle der App, über den bestehenden ApiClient.</summary>
public sealed class Apiuebertragung : IUebertragungsquelle
{
    private ApiClient api;
    public Apiuebertragung(ApiClient api) { this.api = api; }

    public Task<Uebertragungsangebot> AngebotAsync() => api.UebertragungsangebotAsync();
    /// <summary>
    /// The search text goes to the client exactly as given.
    /// </summary>
    public Task<Uebertragungsziel[]> ZieleAsync(string suche) => api.UebertragungszieleAsync(suche);
    public Task<Uebertragungsanfrage[]> AnfragenAsync() => api.UebertragungenAsync();
    public Task<Uebertragungsanfrage> AnfrageSendenAsync(Uebertragungswunsch wunsch) => api.UebertragungAnfragenAsync(wunsch);
    public Task<Uebertragungsanfrage> ZusagenAsync(int id, Uebertragungszusage zusage) => api.UebertragungZusagenAsync(id, zusage);
    public Task AblehnenAsync(int id) => api.UebertragungAblehnenAsync(id);
    public Task ZurueckziehenAsync(int id) => api.UebertragungZurueckziehenAsync(id);
}
