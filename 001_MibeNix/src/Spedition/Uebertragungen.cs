/*
 * A contract for transferring holdings between companies, covering the offer, target search,
 * listing, sending, accepting, declining and withdrawing of requests. Enums name the transferable
 * kinds and the wizard steps.
 */
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

/// <summary>
/// Die Übertragung: was eine Spedition an Bestand auf eine andere übertragen darf.
/// </summary>
public interface IUebertragungsquelle
{
    Task<Uebertragungsangebot> AngebotAsync();

    Task<Uebertragungsziel[]> ZieleAsync(string suche);

    Task<Uebertragungsanfrage[]> AnfragenAsync();

    Task<Uebertragungsanfrage> AnfrageSendenAsync(Uebertragungswunsch wunsch);

    Task<Uebertragungsanfrage> ZusagenAsync(int id, Uebertragungszusage zusage);

    /// <summary>
    /// Unlike sending or accepting, declining and withdrawing return no updated request.
    /// </summary>
    Task AblehnenAsync(int id);

    Task ZurueckziehenAsync(int id);
}

public enum Uebertragungsart
{
    Geld,
    Niederlassungen,
    Lkw,
    Anhaenger,
    Mitglieder,
    Rollen,
    Fahrten,
    Verlauf,
    Versicherungen,
    Werbung,
    Partnerschaften,
    Webhooks,
    ApiZugang,
    Ziele,
    Dlcs
}

/// <summary>
/// Starts at 1, so Pruefen is 3, and default(Uebertragungsschritt) is 0, which has no name.
/// </summary>
public enum Uebertragungsschritt { Ziel = 1, Auswahl, Pruefen }
