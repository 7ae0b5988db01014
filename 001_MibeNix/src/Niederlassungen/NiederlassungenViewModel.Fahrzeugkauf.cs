/*
 * Two async handlers drive buying here: one asks a service to add a requested vehicle to the
 * in-memory purchase list and selects it, the other buys or rents the selected vehicle into the
 * selected location and can then assign a driver. Both hold Laedt true while working, put any
 * exception message into Fehler, and call MeldeAufnahme or MeldeListe in finally, so that call
 * runs after success and failure alike.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Spedition;

namespace MibeNix.Niederlassungen;

public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
    private async Task NimmLkwAufAsync()
    {
        Fahrzeugaufnahme wunsch = Aufnahmewunsch;
        Laedt = true;
        try
        {
            // When Lkwzugang is null, the first entry of _verbund supplies the service.
            Kauffahrzeug fahrzeug = await (Lkwzugang ?? _verbund.Erster).Dienst.LkwAufnehmenAsync(wunsch, default);
            _alleLkw = [.. _alleLkw, fahrzeug];
            // The brand filter is reset before the lists are rebuilt; if the new Id is not in
            // Fahrzeuge afterwards, the selection becomes null.
            GewaehlteMarke = AlleMarken;
            SammleMarken();
            SiebeFahrzeuge();
            GewaehltesFahrzeug = Fahrzeuge.FirstOrDefault(eintrag => eintrag.Id == fahrzeug.Id);
            ModMarke = "";
            ModModell = "";
            ZeigeHandeingabe = false;
            _meldungen.Erfolg(Uebersetzung.Text("{0} steht jetzt in der Kaufliste, {1}.", fahrzeug.Kennung, fahrzeug.Preistext));
        }
        catch (Exception ex)
        {
            Fehler = ex.Message;
        }
        finally
        {
            Laedt = false;
            MeldeAufnahme();
        }
    }

    private async Task HoleFahrzeugAsync(bool mieten)
    {
        // mieten decides which permission is checked, and the method quietly does nothing without
        // it or without a selected vehicle and target.
        if (mieten ? !KannMieten : !KannFahrzeugKaufen)
            return;
        Kauffahrzeug? fahrzeug = GewaehltesFahrzeug;
        if (fahrzeug is null)
            return;
        Niederlassungszeile? ziel = GewaehltesZiel;
        if (ziel is null)
            return;

        // Only this cleaned plate is used for matching below, while the request itself carries the
        // raw Kennzeichen.
        string schild = Fuhrparkregeln.SaeubereKennzeichen(Kennzeichen);
        Fahrerwahl? fahrer = ZeigeKaufFahrer ? KaufFahrer : null;
        bool fuerMich = ZeigeKaufFuerMich;
        Firmenart art = ArtVon(fahrzeug);
        INiederlassungsdienst dienst = Dienst(art);
        Laedt = true;
        Fehler = "";
        try
        {
            List<Niederlassungszeile> frisch = (await dienst.FahrzeugKaufenAsync(
                new Fahrzeugkauf(ziel.Id, fahrzeug.Id, fahrzeug.IstAnhaenger, null, Kennzeichen, mieten, fuerMich),
                default)).ToList();
            Uebernimm(art, frisch);
            // Renting charges one week of rent from the price, buying charges the full price.
            Zahle(art, mieten ? Mietregeln.Wochenmiete(fahrzeug.Preis) : fahrzeug.Preis);

            // The new vehicle is found in the refreshed target row by its trailer flag and a
            // case-insensitive plate match, with MaxBy taking the highest Id if several match. It
            // is null when the row or a match is missing, and then no driver is assigned.
            Fahrzeugzeile? neu = frisch.FirstOrDefault(zeile => zeile.Id == ziel.Id)?.AlleFahrzeuge
                .Where(eintrag => eintrag.IstAnhaenger == fahrzeug.IstAnhaenger
                    && string.Equals(eintrag.Kennzeichen, schild, StringComparison.OrdinalIgnoreCase))
                .MaxBy(eintrag => eintrag.Id);

            if (fahrer is not null && !fahrer.Niemand && neu is not null)
            {
                Niederlassungszeile[] zugewiesen = await dienst.ZuweisenAsync(
                    new Fahrzeugzuweisung(neu.Id, neu.IstAnhaenger, fahrer.Id, null, null),
                    default);
                Uebernimm(art, zugewiesen);
            }

            _meldungen.Erfolg(mieten
                ? Uebersetzung.Text("{0} steht als Miete in {1}.", fahrzeug.Kennung, Stadtanzeige.Name(ziel.Stadt))
                : Uebersetzung.Text("{0} mit {1} steht jetzt in {2}.", fahrzeug.Kennung, schild, Stadtanzeige.Name(ziel.Stadt)));
            Kennzeichen = "";
            KaufFahrer = Fahrer.FirstOrDefault();
            GewaehltesFahrzeug = null;
            SammleZiele();
            // The previous selection is kept if the target is no longer among Meine.
            Gewaehlte = Meine.FirstOrDefault(karte => karte.Id == ziel.Id) ?? Gewaehlte;
            SchliesseBlatt();
        }
        catch (Exception ex)
        {
            Fehler = ex.Message;
            _meldungen.Fehler(ex.Message);
        }
        finally
        {
            Laedt = false;
            MeldeListe();
        }
    }
}
