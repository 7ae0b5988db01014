/*
 * Enums for trip and company dialogs and company tabs, plus callbacks that a company page exposes
 * for applications, partnerships, shared data and XP.
 */
namespace MibeNix.ViewModels;

/// <summary>
/// Keiner is the first member, so a default value means no dialog is open.
/// </summary>
public enum Fahrtdialog { Keiner, Richtigstellen, Abbrechen, Papierkorb }

public enum Firmendialog
{
    Keiner,
    Sperren,
    Teambuchung,
    Zurueckbuchen,
    Firma,
    Ausbauten,
    Kennzeichen,
    Werkstatt,
    Loesen,
    Zuweisen,
    Panne,
    Inhaber,
    Rolle,
    Entfernen,
    Aufloesen,
    Xp
}

public enum Firmenreiter { Ueberblick, Kasse, Niederlassungen, Fuhrpark, Mitglieder, Einstellungen, Verlauf, Xp }

public interface ISpeditionsseite
{
    void BewerbungNachschub(int bewerbung);
    void PartnerNachschub(int partnerschaft);
    void GeteiltNachschub();
    void XpNachschub();
}
