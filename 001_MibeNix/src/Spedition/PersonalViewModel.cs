/*
 * Loads the company's roles and members from the API, builds role cards and member cards from
 * them, and keeps a filtered member list, selections and open card sections across every rebuild.
 * On success, each action that changes roles or members calls the API, gets fresh role and member
 * lists and hands both to Baue, either directly or through InitializeAsync. Permission properties
 * read the session, and when its Changed event fires AufRechte raises them again and then reloads
 * or clears. Verlasse unhooks that handler when the page is left.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Spedition;

public sealed partial class PersonalViewModel : ObservableObject, ISeitenabschied
{
    private readonly ApiClient _api;
    /// <summary>
    /// Supplies the current user's id and rights; its Changed event is subscribed in the
    /// constructor and unsubscribed in Verlasse.
    /// </summary>
    private readonly SessionState _sitzung;
    private readonly Meldungsdienst _meldungen;

    /// <summary>
    /// Role cards in the order the API returns the roles; Baue replaces them with new card objects
    /// on every reload.
    /// </summary>
    public ObservableCollection<RollenkarteViewModel> Karten { get; } = [];

    /// <summary>
    /// Every member card, collected from Karten in role order; Gefilterte holds only the cards that
    /// pass the role filter and the search text.
    /// </summary>
    public ObservableCollection<MitgliedkarteViewModel> Alle { get; } = [];
    public ObservableCollection<MitgliedkarteViewModel> Gefilterte { get; } = [];
    /// <summary>
    /// The first entry has id 0 and covers all members; after it comes one entry per role with that
    /// role's member count.
    /// </summary>
    public ObservableCollection<Rollenfilter> Filter { get; } = [];

    [ObservableProperty] private Rollenfilter? _gewaehlterFilter;
    [ObservableProperty] private string _suche = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatMitglied), nameof(KeinMitglied))]
    private MitgliedkarteViewModel? _gewaehltesMitglied;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatRolle))]
    private RollenkarteViewModel? _gewaehlteRolle;

    /// <summary>
    /// Tab key, either "mitglieder" or "rollen"; IstMitglieder and IstRollen are views onto it for
    /// binding.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstMitglieder), nameof(IstRollen))]
    private string _reiter = "mitglieder";
    [ObservableProperty] private bool _hatAnfragen;
    public ObservableCollection<Rollenwechselanfrage> Anfragen { get; } = [];
    [ObservableProperty] private bool _laedt;
    [ObservableProperty] private string _meldung = "";
    [ObservableProperty] private string _fehler = "";

    [ObservableProperty] private bool _mitteilungOffen;
    [ObservableProperty] private string _mitteilungTitel = "";
    [ObservableProperty] private string _mitteilungText = "";
    [ObservableProperty] private string _mitteilungFehler = "";
    [ObservableProperty] private bool _mitteilungSendet;

    /// <summary>
    /// The current user's role row, set in Baue; it is null when the user is not among the loaded
    /// members. DarfBearbeiten passes it to the role rules.
    /// </summary>
    private RolleRow? _eigeneRolle;

    public PersonalViewModel(ApiClient api, SessionState sitzung, Meldungsdienst meldungen)
    {
        _api = api; _sitzung = sitzung; _meldungen = meldungen;
        // The session holds a reference to this handler until Verlasse removes it.
        _sitzung.Changed += AufRechte;
    }

    public bool HatMitglied => GewaehltesMitglied is not null;
    public bool KeinMitglied => GewaehltesMitglied is null;
    public bool HatRolle => GewaehlteRolle is not null;

    /// <summary>
    /// Setting false is ignored, so a radio-style binding that unchecks one tab cannot leave the
    /// value without a tab; only setting true switches.
    /// </summary>
    public bool IstMitglieder { get => Reiter == "mitglieder"; set { if (value) Reiter = "mitglieder"; } }
    public bool IstRollen { get => Reiter == "rollen"; set { if (value) Reiter = "rollen"; } }

    /// <summary>
    /// These counts only refresh when Baue raises PropertyChanged for them.
    /// </summary>
    public string Mitgliederreiter => Uebersetzung.Text("Mitglieder  {0}", Alle.Count);
    public string Rollenreiter => Uebersetzung.Text("Rollen und Rechte  {0}", Karten.Count);

    public string Kopfzeile
    {
        get
        {
            // Counts members, not licences, with at least one licence flagged Bald or Abgelaufen.
            // For example, one member with two such licences gives faellig 1, so the singular text
            // is used.
            var faellig = Alle.Count(karte => karte.Scheine.Any(schein => schein.Bald || schein.Abgelaufen));
            var zeile = Uebersetzung.Text("{0} Mitglieder · {1} Rollen", Alle.Count, Karten.Count);
            return faellig switch
            {
                0 => zeile,
                1 => Uebersetzung.Text("{0} · 1 Führerschein bald fällig", zeile),
                _ => Uebersetzung.Text("{0} · {1} Führerscheine bald fällig", zeile, faellig),
            };
        }
    }

    /// <summary>
    /// True only when members exist but the filter and search hide all of them, so an empty company
    /// does not show the no-hits state.
    /// </summary>
    public bool KeineTreffer => Gefilterte.Count == 0 && Alle.Count > 0;

    partial void OnGewaehlterFilterChanged(Rollenfilter? value) => Siebe();
    partial void OnSucheChanged(string value) => Siebe();

    /// <summary>
    /// Clears FragtNach and Grund on the card that lost the selection, so they don't carry over
    /// when that member is picked again.
    /// </summary>
    partial void OnGewaehltesMitgliedChanged(MitgliedkarteViewModel? oldValue, MitgliedkarteViewModel? newValue)
    {
        if (oldValue is null) return;
        oldValue.FragtNach = false;
        oldValue.Grund = "";
    }

    private void Siebe()
    {
        // Id 0 means no role filter; this covers both the "Alle" entry and a null selection.
        var filter = GewaehlterFilter?.Id ?? 0;
        var suche = Suche.Trim();
        Gefilterte.Clear();
        // Applies the role filter first, then a culture-aware, case-insensitive substring match on
        // Name. A search of only spaces trims to empty and matches every card, and " an " matches
        // a name such as "Jana".
        foreach (var karte in Alle.Where(karte => filter == 0 || karte.Mitglied.RolleId == filter)
                                  .Where(karte => suche.Length == 0
                                      || karte.Name.Contains(suche, StringComparison.CurrentCultureIgnoreCase)))
            Gefilterte.Add(karte);
        // KeineTreffer depends on Gefilterte, which the generated property change does not cover.
        OnPropertyChanged(nameof(KeineTreffer));
    }

    [RelayCommand]
    private Task WechsleRolleAsync(Rollenknopf? knopf)
    {
        // Does nothing for the member's current role, without any API call.
        if (knopf is null || knopf.Aktuell || GewaehltesMitglied is null) return Task.CompletedTask;
        return VerschiebeAsync(GewaehltesMitglied.Mitglied, knopf.Rolle);
    }

    [RelayCommand] private Task SchiebeHochAsync(RollenkarteViewModel? karte) => SchiebeNachbarAsync(karte, -1);
    [RelayCommand] private Task SchiebeRunterAsync(RollenkarteViewModel? karte) => SchiebeNachbarAsync(karte, 1);

    private Task SchiebeNachbarAsync(RollenkarteViewModel? karte, int richtung)
    {
        if (karte is null) return Task.CompletedTask;
        // The owner role is left out, so it never moves and is never a neighbour. With Karten
        // [owner, A, B, C], moving B up gives von 1 and nach 0, which becomes SortiereAsync(B, A).
        // Moving A up gives nach -1, so nothing happens. SortiereAsync checks both ids again
        // against its own list.
        var ziehbar = Karten.Where(k => !k.Rolle.IstInhaberrolle).ToList();
        var von = ziehbar.IndexOf(karte);
        var nach = von + richtung;
        return von < 0 || nach < 0 || nach >= ziehbar.Count ? Task.CompletedTask : SortiereAsync(karte.Id, ziehbar[nach].Id);
    }

    private async Task LadeAnfragenAsync()
    {
        try
        {
            // On an ApiException the list is emptied rather than left stale; HatAnfragen follows
            // the count in both cases.
            var liste = await _api.RollenwechselAsync();
            Anfragen.Clear();
            foreach (var anfrage in liste) Anfragen.Add(anfrage);
        }
        catch (ApiException)
        {
            Anfragen.Clear();
        }
        HatAnfragen = Anfragen.Count > 0;
    }

    [RelayCommand]
    private Task NimmAnfrageAnAsync(Rollenwechselanfrage? anfrage) => EntscheideAsync(anfrage, true);

    [RelayCommand]
    private Task LehneAnfrageAbAsync(Rollenwechselanfrage? anfrage) => EntscheideAsync(anfrage, false);

    private async Task EntscheideAsync(Rollenwechselanfrage? anfrage, bool annehmen)
    {
        if (anfrage is null) return;
        Fehler = "";
        try
        {
            // Success reloads everything through InitializeAsync, which also reloads the requests;
            // failure reloads only the requests.
            await _api.RollenwechselEntscheidenAsync(anfrage.Id, annehmen);
            Meldung = annehmen
                ? Uebersetzung.Text("{0} hat jetzt die Rolle {1}.", anfrage.Name, anfrage.NeueRolle)
                : Uebersetzung.Text("Der Rollenwechsel für {0} ist abgelehnt.", anfrage.Name);
            await InitializeAsync();
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); await LadeAnfragenAsync(); }
    }

    public bool DarfVerwalten => _sitzung.Darf(Recht.RollenVerwalten);
    public bool DarfVerschieben => _sitzung.Darf(Recht.RollenZuordnen);
    public bool DarfEntlassen => _sitzung.Darf(Recht.MitgliederEntlassen);
    public bool DarfLoehne => _sitzung.Darf(Recht.LoehneVerwalten);
    public bool DarfMitteilung => _sitzung.Darf(Recht.MitteilungSenden);

    [RelayCommand]
    private void OeffneMitteilung()
    {
        // The command repeats the permission check because it can be invoked regardless of the
        // button's state.
        if (!DarfMitteilung) return;
        MitteilungFehler = "";
        MitteilungOffen = true;
    }

    [RelayCommand]
    private void BrichMitteilungAb()
    {
        MitteilungOffen = false;
        MitteilungTitel = "";
        MitteilungText = "";
        MitteilungFehler = "";
    }

    [RelayCommand]
    private async Task SendeMitteilungAsync()
    {
        // MitteilungSendet blocks a second send while the first call is still awaiting.
        if (!DarfMitteilung || MitteilungSendet) return;

        // Item1 is the pass flag and Item2 the error text to translate. On success, the title and
        // text sent are Item3 and Item4, not the raw input fields.
        var pruefung = Mitteilungsregeln.Pruefe(new Speditionsmitteilung(MitteilungTitel, MitteilungText));
        if (!pruefung.Item1)
        {
            MitteilungFehler = Uebersetzung.Text(pruefung.Item2 ?? "");
            return;
        }

        MitteilungSendet = true;
        MitteilungFehler = "";
        try
        {
            await _api.SendeMitteilungAsync(new Speditionsmitteilung(pruefung.Item3, pruefung.Item4));
            // Success closes and empties the dialog. On failure it stays open with the entered
            // text and the server message, and finally re-enables sending either way.
            BrichMitteilungAb();
            Melde(Uebersetzung.Text("Mitteilung verschickt."));
        }
        catch (ApiException ex) { MitteilungFehler = ex.Message; }
        finally { MitteilungSendet = false; }
    }

    /// <summary>
    /// 0 when no user is logged in.
    /// </summary>
    public int IchSelbst => _sitzung.User?.Id ?? 0;
    /// <summary>
    /// Set only in Baue, from the member list the server returned.
    /// </summary>
    public bool IchBinInhaber { get; private set; }

    public bool DarfVergeben(RolleRow rolle) => Rollenregeln.DarfRolleVergeben(IchBinInhaber, rolle);
    public bool DarfBearbeiten(RolleRow rolle) => Rollenregeln.DarfRolleBearbeiten(_eigeneRolle, IchBinInhaber, rolle);
    /// <summary>
    /// The target counts as owner-level when the member is flagged as owner or holds the owner
    /// role; the second argument tells the rules whether the target is the current user.
    /// </summary>
    public bool DarfAendern(MitgliedRow mitglied, RolleRow? rolle)
        => Rollenregeln.DarfMitgliedAendern(IchBinInhaber, mitglied.UserId == IchSelbst,
            mitglied.IstInhaber || (rolle?.IstInhaberrolle ?? false));

    public bool DarfSehen => _sitzung.Darf(Recht.MitgliederSehen);
    /// <summary>
    /// Raises all permission properties after the session's rights change; without DarfSehen every
    /// loaded list and selection is emptied, otherwise the cards are built anew, since each card
    /// takes the rights it shows when it is built.
    /// </summary>
    private void AufRechte()
    {
        OnPropertyChanged(nameof(DarfVerwalten));
        OnPropertyChanged(nameof(DarfVerschieben));
        OnPropertyChanged(nameof(DarfEntlassen));
        OnPropertyChanged(nameof(DarfLoehne));
        OnPropertyChanged(nameof(DarfMitteilung));
        OnPropertyChanged(nameof(DarfSehen));
        // Closes an open message dialog as soon as the right to send is lost.
        if (!DarfMitteilung) MitteilungOffen = false;

        if (!DarfSehen)
        {
            Karten.Clear();
            Alle.Clear();
            Gefilterte.Clear();
            GewaehltesMitglied = null;
            GewaehlteRolle = null;
            Fehler = "";
            return;
        }
        _ = InitializeAsync();
    }

    public async Task InitializeAsync()
    {
        // Without the right to see members, nothing is fetched and Laedt stays unchanged.
        if (!DarfSehen) { Karten.Clear(); return; }

        Laedt = true;
        Fehler = "";
        try
        {
            var rollen = await _api.RollenAsync();
            // Roles and members are fetched one after the other; if either throws, Baue is
            // skipped, the old cards stay and Fehler shows the message.
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }

        // Requests load after Laedt is already false, even when the main load failed, and they
        // catch their own errors.
        await LadeAnfragenAsync();
    }

    private void Baue(RolleRow[] rollen, MitgliedRow[] mitglieder)
    {
        // Open sections, selections and filter are remembered by role id and user id before the
        // cards are replaced, because the new card objects start closed. For example, role 7 open
        // before a reload opens again if it still exists; ids of deleted roles simply match
        // nothing.
        var offen = Karten.Where(k => k.Offen).Select(k => k.Id).ToHashSet();
        var mitMitgliedern = Karten.Where(k => k.MitgliederOffen).Select(k => k.Id).ToHashSet();
        var mitRechten = Karten.Where(k => k.RechteOffen).Select(k => k.Id).ToHashSet();
        var gemerkt = GewaehltesMitglied?.Mitglied.UserId;
        var gemerktRolle = GewaehlteRolle?.Id;
        var filter = GewaehlterFilter?.Id ?? 0;

        Karten.Clear();
        // Must be set before the loop, because DarfBearbeiten and DarfAendern read IchBinInhaber
        // and _eigeneRolle while each card is built.
        IchBinInhaber = mitglieder.Any(m => m.UserId == IchSelbst && m.IstInhaber);
        var eigeneRolleId = mitglieder.FirstOrDefault(m => m.UserId == IchSelbst)?.RolleId;
        _eigeneRolle = rollen.FirstOrDefault(r => r.Id == eigeneRolleId);
        foreach (var rolle in rollen)
        {
            // All roles except this card's own role, built anew for each role and passed to every
            // member card of that role.
            var andere = rollen.Where(r => r.Id != rolle.Id).ToList();
            var karte = new RollenkarteViewModel(this, rolle, DarfVerwalten && DarfBearbeiten(rolle))
            {
                Offen = offen.Contains(rolle.Id),
                MitgliederOffen = mitMitgliedern.Contains(rolle.Id),
                RechteOffen = mitRechten.Contains(rolle.Id),
            };
            foreach (var mitglied in mitglieder.Where(mitglied => mitglied.RolleId == rolle.Id))
                karte.Mitglieder.Add(new MitgliedkarteViewModel(this, mitglied, andere, rolle, rollen,
                    DarfAendern(mitglied, rolle)));
            // Shows at most the first six members, in server order.
            karte.Gesichter = [.. karte.Mitglieder.Take(6)];
            Karten.Add(karte);
        }

        // Up and down flags are set only among cards that are neither the owner role nor locked
        // for editing. With three such cards, the first cannot go up and the last cannot go down;
        // a single card can do neither.
        var ziehbar = Karten.Where(k => !k.Rolle.IstInhaberrolle && k.DarfVerwalten).ToList();
        for (var i = 0; i < ziehbar.Count; i++)
        {
            ziehbar[i].KannHoch = i > 0;
            ziehbar[i].KannRunter = i < ziehbar.Count - 1;
        }

        Alle.Clear();
        // Members whose RolleId matches no returned role end up in no card and so are missing from
        // Alle.
        foreach (var karte in Karten) foreach (var mitglied in karte.Mitglieder) Alle.Add(mitglied);

        Filter.Clear();
        Filter.Add(new Rollenfilter(0, Uebersetzung.Text("Alle"), Alle.Count));
        foreach (var karte in Karten) Filter.Add(new Rollenfilter(karte.Id, karte.Rolle.Name, karte.Mitglieder.Count));
        // Keeps the previous filter if its role still exists, otherwise falls back to "Alle",
        // which is always at index 0. Siebe is called directly afterwards because the setter's
        // change hook does not run when the new entry equals the old one.
        GewaehlterFilter = Filter.FirstOrDefault(eintrag => eintrag.Id == filter) ?? Filter[0];
        Siebe();
        // The previous member is searched in Alle, so they stay selected even when filtered out.
        // Otherwise the first visible card is chosen, or null if there is none.
        GewaehltesMitglied = Alle.FirstOrDefault(karte => karte.Mitglied.UserId == gemerkt) ?? Gefilterte.FirstOrDefault();
        GewaehlteRolle = Karten.FirstOrDefault(karte => karte.Id == gemerktRolle) ?? Karten.FirstOrDefault();
        // These texts are computed from Alle and Karten, which raise no notifications of their
        // own.
        OnPropertyChanged(nameof(Kopfzeile));
        OnPropertyChanged(nameof(Mitgliederreiter));
        OnPropertyChanged(nameof(Rollenreiter));
    }

    public async Task SortiereAsync(int gezogen, int ziel)
    {
        // Ignores drops onto the same role and any reorder while another load is running.
        if (!DarfVerwalten || gezogen == ziel || Laedt) return;
        var reihenfolge = Karten.Where(k => !k.Rolle.IstInhaberrolle && k.DarfVerwalten)
                                .Select(k => k.Id).ToList();
        // Both ids must belong to non-owner roles this user may edit; anything else is ignored
        // silently.
        if (!reihenfolge.Contains(gezogen) || !reihenfolge.Contains(ziel)) return;

        Fehler = "";
        Laedt = true;
        try
        {
            // Rollensortierung.Schiebe produces the full new id order. The server answers with the
            // roles in that order, and Baue uses them as they are.
            var neue = Rollensortierung.Schiebe(reihenfolge, gezogen, ziel).ToArray();
            var rollen = await _api.RollenSortierenAsync(neue);
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }
    }

    public async Task VerschiebeAsync(MitgliedRow mitglied, RolleRow ziel)
    {
        // Owner members are never moved; this is checked locally before any API call.
        if (!DarfVerschieben || mitglied.IstInhaber) return;

        Fehler = "";
        Laedt = true;
        try
        {
            await _api.RolleZuweisenAsync(mitglied.UserId, ziel.Id);
            var rollen = await _api.RollenAsync();
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
            Melde(Uebersetzung.Text("{0} ist jetzt in der Rolle {1}.", mitglied.Name, ziel.Name));
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }
    }

    public async Task SetzeTankkarteAsync(MitgliedkarteViewModel karte, bool an)
    {
        if (!DarfLoehne) return;
        Fehler = "";
        try
        {
            var rollen = await _api.RollenAsync();
            // Der Aufruf liefert die Aufstellung gleich mit
            var mitglieder = await _api.TankkarteSetzenAsync(karte.Mitglied.UserId, an);
            Baue(rollen, mitglieder);
            Melde(an
                ? Uebersetzung.Text("{0} hat jetzt eine Tankkarte.", karte.Name)
                : Uebersetzung.Text("{0} hat keine Tankkarte mehr.", karte.Name));
        }
        catch (ApiException ex)
        {
            MeldeFehler(ex.Message);
            // After a failure, a plain reload brings the card back in line with the server. A
            // second failure is swallowed because the first error is already shown.
            try
            {
                var rollen = await _api.RollenAsync();
                var mitglieder = await _api.MitgliederAsync();
                Baue(rollen, mitglieder);
            }
            catch (ApiException) { }
        }
    }

    public async Task ZahleFuehrerscheinAsync(
        MitgliedkarteViewModel karte, Fuehrerschein schein)
    {
        if (!DarfLoehne) return;
        Fehler = "";
        try
        {
            // The API returns the updated licence; its GueltigBis is converted to local time and
            // formatted as dd.MM.yyyy in the message.
            var neu = await _api.FuehrerscheinSpeditionZahltAsync(
                karte.Mitglied.UserId, schein.Spiel);
            var rollen = await _api.RollenAsync();
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
            Melde(Uebersetzung.Text("Der Führerschein {0} von {1} gilt jetzt bis {2:dd.MM.yyyy}.",
                neu.Spiel, karte.Name, neu.GueltigBis.ToLocalTime()));
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
    }

    public async Task EntlasseAsync(MitgliedkarteViewModel karte)
    {
        // The reason sent to the API is the card's Grund text.
        if (!karte.Entlassbar) return;
        Fehler = "";
        Laedt = true;
        try
        {
            var name = karte.Name; // das Mitglied fliegt gleich aus der Liste
            // This call returns the remaining members, so only the roles are fetched afterwards.
            var mitglieder = await _api.MitgliedEntlassenAsync(karte.Mitglied.UserId, karte.Grund);
            var rollen = await _api.RollenAsync();
            Baue(rollen, mitglieder);
            Melde(Uebersetzung.Text("{0} ist nicht mehr in der Spedition.", name));
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }
    }

    public async Task SpeichereRolleAsync(RollenkarteViewModel karte)
    {
        if (!karte.Aenderbar) return;
        Fehler = "";
        Laedt = true;
        try
        {
            // The server answers with the full updated role list, which goes straight into Baue
            // with freshly fetched members.
            var rollen = await _api.RolleAendernAsync(karte.Id, new RolleAendernRequest(
                karte.Name, karte.Farbe, karte.GesammelteRechte(), karte.Gehalt));
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
            Melde(Uebersetzung.Text("Gespeichert."));
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }
    }

    public async Task SetzeStartrolleAsync(RollenkarteViewModel karte)
    {
        if (!karte.KannStartrolleWerden) return;
        Fehler = "";
        Laedt = true;
        try
        {
            var rollen = await _api.StartrolleSetzenAsync(karte.Id);
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
            Melde(Uebersetzung.Text("{0} ist jetzt die Startrolle.", karte.Name));
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }
    }

    public async Task LoescheRolleAsync(RollenkarteViewModel karte)
    {
        if (!karte.Loeschbar) return;
        Fehler = "";
        Laedt = true;
        try
        {
            var rollen = await _api.RolleLoeschenAsync(karte.Id);
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
            Melde(Uebersetzung.Text("Rolle gelöscht."));
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }
    }

    [RelayCommand]
    private async Task LegeAnAsync()
    {
        if (!DarfVerwalten) return;
        Fehler = "";
        Laedt = true;
        try
        {
            // A new role starts with a translated default name, grey colour, FahrerStandard rights
            // and MindestlohnNetto as pay.
            var rollen = await _api.RolleAnlegenAsync(new RolleAnlegenRequest(
                Uebersetzung.Text("Neue Rolle"), "#C8C8C8",
                Rechtekatalog.FahrerStandard, Lohnrechner.MindestlohnNetto));
            var mitglieder = await _api.MitgliederAsync();
            Baue(rollen, mitglieder);
            // Takes the last non-owner card to be the new role, opens it, selects it and switches
            // to the roles tab.
            var neu = Karten.LastOrDefault(k => !k.IstInhaberrolle);
            if (neu is not null) { neu.Offen = true; GewaehlteRolle = neu; Reiter = "rollen"; }
            Melde(Uebersetzung.Text("Rolle angelegt."));
        }
        catch (ApiException ex) { MeldeFehler(ex.Message); }
        finally { Laedt = false; }
    }

    /// <summary>
    /// The clearing task is not awaited. Meldung is only emptied if it still holds the same text
    /// after four seconds: message A at 0 s and B at 2 s keep B at 4 s, and B is cleared at 6 s.
    /// </summary>
    private void Melde(string text) { Meldung = text; _meldungen.Erfolg(text); LeereMeldungAsync(text); }
    /// <summary>
    /// Errors stay shown until the next action sets Fehler back to empty.
    /// </summary>
    private void MeldeFehler(string text) { Fehler = text; _meldungen.Fehler(text); }
    private async Task LeereMeldungAsync(string text)
    {
        await Task.Delay(TimeSpan.FromSeconds(4));
        if (Meldung == text) Meldung = "";
    }

    /// <summary>
    /// Must run when the page is left, so the session stops calling AufRechte on this instance.
    /// </summary>
    public void Verlasse() => _sitzung.Changed -= AufRechte;
}
