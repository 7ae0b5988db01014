/*
 * Buys and dissolves branches, then keeps the page's derived lists in step with the result. Each
 * action calls the service of the company kind's access and merges the returned rows into Meine
 * through Uebernimm. It then books the price or refund with Zahle and rebuilds the country list,
 * the filtered city list and the targets. Laedt marks a running call. MeldeListe in each finally
 * block raises change notifications for the list-dependent properties whether the call succeeded
 * or failed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Spedition;

namespace MibeNix.Niederlassungen;

public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
    [RelayCommand]
    private async Task KaufeAsync()
    {
        // The pattern captures the selected city, so the rest of the method keeps using it after
        // GewaehlteStadt is cleared further down.
        if (!KannKaufen || GewaehlteStadt is not { } stadt) return;
        // The gift flag and the access are read before the await, so later changes to these
        // properties cannot alter which service is called or whether this purchase is charged.
        bool geschenkt = ErsteIstGeschenkt;
        Firmenzugang zugang = Kaufzugang;
        Laedt = true; Fehler = "";
        try
        {
            // The rows are materialized once so that Uebernimm can enumerate them repeatedly.
            var zeilen = (await zugang.Dienst.KaufeAsync(stadt.Id, GewaehlteFirma?.Kennung)).ToList();
            Uebernimm(zugang.Art, zeilen);
            _meldungen.Erfolg(GewaehlteFirma is { } firma
                ? Uebersetzung.Text("Niederlassung bei {0} in {1} gekauft.", firma.Name, Stadtanzeige.Name(stadt.Stadt))
                : Uebersetzung.Text("Niederlassung in {0} gekauft.", Stadtanzeige.Name(stadt.Stadt)));
            // Payment is booked only after the service call has returned, so a throwing call
            // charges nothing.
            if (!geschenkt) Zahle(zugang.Art, stadt.Preis);
            // Die neue Vertretung gilt als die des eben gewählten Unternehmens.
            Gewaehlte = Meine.FirstOrDefault(karte => string.Equals(karte.Stadt, stadt.Stadt, StringComparison.OrdinalIgnoreCase)
                                                      && (GewaehlteFirma is null || string.Equals(karte.Firma, GewaehlteFirma.Name, StringComparison.OrdinalIgnoreCase))) ?? Gewaehlte;
            // The selection is cleared before the lists are rebuilt; Siebe then refills the city
            // list from Kaufbare.
            GewaehlteStadt = null;
            SammleLaender();
            Siebe();
            SammleZiele();
            SchliesseBlatt();
        }
        catch (Exception fehler)
        {
            // The message goes both to the bound Fehler property and to the notification service.
            Fehler = fehler.Message; _meldungen.Fehler(fehler.Message);
        }
        finally { Laedt = false; MeldeListe(); }
    }

    [RelayCommand]
    private void FrageAufloesen(Niederlassungskarte? karte)
    {
        // Only marks the card so that it asks for confirmation; the actual dissolution happens in
        // LoeseAufAsync.
        if (karte is null || !karte.DarfAufloesen) return;
        karte.FragtAufloesen = true;
    }

    [RelayCommand]
    private async Task LoeseAufAsync(Niederlassungskarte? karte)
    {
        // The Laedt check blocks a second dissolution while a call is still running; the finally
        // block resets FragtAufloesen even when the call fails.
        if (karte is null || !Rechte(karte.Art).DarfEntfernen || Laedt) return;
        Laedt = true; Fehler = "";
        try
        {
            Firmenart art = karte.Art;
            // The refund is booked only when a purchasable city with the card's Spiel and city
            // name is found for this kind; otherwise nothing is credited, and the negative amount
            // makes Zahle add money.
            Uebernimm(art, await Dienst(karte.Art).LoeseAufAsync(karte.Id));
            // Zurück kommen 60 % vom Kaufpreis der Stadt, wie die Frage es ansagt; die Kasse zeigt sie wie einen Verkaufserlös.
            if (_kaufstaedte.GetValueOrDefault(art)?.FirstOrDefault(s => s.Spiel == karte.Zeile.Spiel && string.Equals(s.Stadt, karte.Stadt, StringComparison.OrdinalIgnoreCase)) is { } stadt)
                Zahle(art, -Niederlassungsregeln.Rueckgabe(stadt.Preis));
            _meldungen.Erfolg(Uebersetzung.Text("Niederlassung in {0} aufgelöst.", Stadtanzeige.Name(karte.Stadt)));
            SammleLaender();
            Siebe();
            SammleZiele();
        }
        catch (Exception fehler) { Fehler = fehler.Message; _meldungen.Fehler(fehler.Message); }
        finally { karte.FragtAufloesen = false; Laedt = false; MeldeListe(); }
    }

    /// <summary>Übernimmt den frischen Standortbestand der Firmenart.</summary>
    private void Uebernimm(Firmenart art, IEnumerable<Niederlassungszeile> zeilen)
    {
        // The kind is normalized to its access's kind, so kinds that share an access are merged as
        // one group.
        art = Zugang(art).Art;
        var frisch = zeilen.ToList();
        // Cards of this group whose Id is missing from the fresh rows are removed; the snapshot
        // avoids changing Meine while it is being enumerated.
        foreach (Niederlassungskarte vorhanden in Meine.Where(karte => Zugang(karte.Art).Art == art && frisch.All(zeile => zeile.Id != karte.Id))
                                                       .ToList())
            Meine.Remove(vorhanden);
        // In mixed mode, groups are ordered by kind, so this group starts after all cards of lower
        // kinds. For example, with 3 such cards, fresh row 0 belongs at position 3.
        int gefahrene = Gemischt ? Meine.Count(karte => Zugang(karte.Art).Art < art) : 0;
        for (int index = 0; index < frisch.Count; index++)
        {
            Niederlassungszeile zeile = frisch[index];
            Niederlassungskarte? vorhanden = Meine.FirstOrDefault(karte => Zugang(karte.Art).Art == art && karte.Id == zeile.Id);
            int ziel = gefahrene + index;
            if (vorhanden is null)
            {
                // Math.Min keeps the insert position within range when the list is still shorter
                // than the target.
                Meine.Insert(Math.Min(ziel, Meine.Count), Baue(zeile, art));
                continue;
            }
            vorhanden.Uebernimm(zeile);
            // The company lookup runs without being awaited.
            if (vorhanden.FirmaFehlt) _ = HoleFirmenwahlAsync(vorhanden);
            int von = Meine.IndexOf(vorhanden);
            // Existing cards are moved so that their order matches the order of the returned rows.
            if (von != ziel) Meine.Move(von, ziel);
        }
        BehalteAuswahl();
        FrischeOffenes();
    }

    private void SammleLaender()
    {
        // The previous country is remembered so that it can be restored if it still has buyable
        // cities.
        string? gewuenscht = GewaehltesLand;
        // Cities without a country are skipped, and grouping ignores case, so differently cased
        // spellings count as one country.
        var laender = Kaufbare().Where(stadt => stadt.Land.Length > 0)
                                .GroupBy(stadt => stadt.Land, StringComparer.CurrentCultureIgnoreCase)
                                .OrderBy(gruppe => gruppe.Key, StringComparer.CurrentCulture)
                                .ToList();
        Laender.Clear();
        Landkarten.Clear();
        foreach (IGrouping<string, Kaufstadt> gruppe in laender)
        {
            Laender.Add(gruppe.Key);
            Landkarten.Add(new Landwahl(gruppe.Key, Laenderkennung.Kuerzel(gruppe.Key, Spiel == Spielart.Ats),
                                        gruppe.Count()));
        }
        // Falls back to the first country, or to null when no city is buyable.
        GewaehltesLand = gewuenscht is not null
                         && Laender.Contains(gewuenscht, StringComparer.CurrentCultureIgnoreCase)
                         ? gewuenscht
                         : Laender.FirstOrDefault();
        GewaehlteLandwahl = Landkarten.FirstOrDefault(karte => karte.Land == GewaehltesLand);
    }

    /// <summary>Die freien, finanziell erreichbaren Städte.</summary>
    private IEnumerable<Kaufstadt> Kaufbare() =>
        _alleStaedte.Where(stadt => !SchonDa(stadt))
                    .Where(stadt => !NurBezahlbare || ErsteIstGeschenkt
                                                   || Niederlassungsregeln.Bezahlbar(Guthaben, stadt));

    private void Siebe()
    {
        // A blank search matches every city.
        string suche = Suche.Trim();
        List<Kaufstadt> staedte = Kaufbare()
            .Where(stadt => GewaehltesLand is null
                            || string.Equals(stadt.Land, GewaehltesLand, StringComparison.CurrentCultureIgnoreCase))
            .Where(stadt => suche.Length == 0 || Stadtanzeige.Trifft(stadt.Stadt, suche))
            .OrderBy(stadt => Stadtanzeige.Name(stadt.Stadt), StringComparer.CurrentCulture)
            .ToList();

        // The previous city is re-selected by Id when it is still in the new list; otherwise
        // GewaehlteStadt is not set here.
        Kaufstadt? vorher = GewaehlteStadt;
        Staedte.Clear();
        foreach (Kaufstadt stadt in staedte) Staedte.Add(stadt);
        if (vorher is not null && staedte.Any(stadt => stadt.Id == vorher.Id))
            GewaehlteStadt = staedte.First(stadt => stadt.Id == vorher.Id);
        // These computed properties depend on the city list and the selection, so they are
        // refreshed after every rebuild.
        OnPropertyChanged(nameof(KannKaufen));
        OnPropertyChanged(nameof(KaufHinweis));
        OnPropertyChanged(nameof(Preishinweis));
        OnPropertyChanged(nameof(Staedtezahl));
    }

    /// <summary>Die Überschrift über der Stadtliste.</summary>
    public string Staedtezahl => Staedte.Count switch
    {
        1 => Uebersetzung.Text("1 Stadt frei"),
        _ => Uebersetzung.Text("{0} Städte frei", Staedte.Count)
    };

    /// <summary>
    /// Also re-evaluates whether NimmGefahrenenAufCommand can execute.
    /// </summary>
    private void MeldeListe()
    {
        OnPropertyChanged(nameof(KeineNiederlassungen));
        OnPropertyChanged(nameof(Zaehlertext));
        OnPropertyChanged(nameof(KannKaufen));
        OnPropertyChanged(nameof(Kaufbeschriftung));
        OnPropertyChanged(nameof(ErsteIstGeschenkt));
        OnPropertyChanged(nameof(KaufPreistext));
        OnPropertyChanged(nameof(KaufKontodanach));
        OnPropertyChanged(nameof(KannFahrzeugKaufen));
        OnPropertyChanged(nameof(FuhrparkHinweis));
        OnPropertyChanged(nameof(KannMieten));
        OnPropertyChanged(nameof(Mietbeschriftung));
        OnPropertyChanged(nameof(Miethinweis));
        OnPropertyChanged(nameof(OffenerOrt));
        NimmGefahrenenAufCommand.NotifyCanExecuteChanged();
    }

    public bool HatGewaehlte => Gewaehlte is not null;

    private void BehalteAuswahl()
    {
        // A selection that is still in the list is kept; otherwise the first card is chosen, or
        // null when the list is empty.
        if (Gewaehlte is null || !Meine.Contains(Gewaehlte)) Gewaehlte = Meine.FirstOrDefault();
    }
}
