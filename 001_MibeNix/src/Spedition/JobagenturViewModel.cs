/*
 * Drives the job-agency page: it loads applicants, hired AI drivers, the cash balance and a lock
 * flag from the API and mirrors them into bindable collections and derived texts. Loading, hiring
 * and dismissing share one pattern: set Laedt, clear Fehler, call the API, apply the returned
 * sheet through Uebernimm, turn failures into a readable message and clear Laedt. The constructor
 * subscribes to session and dispatch events and starts a first load; Verlasse must run when the
 * page is left to detach those handlers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>Die Jobagentur der Spedition: hier stellt man KI-Fahrer ein und kündigt sie wieder.</summary>
public sealed partial class JobagenturViewModel : ObservableObject, ISeitenabschied
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly Meldungsdienst _meldungen;
    private readonly Fahrtdienst? _fahrtdienst;

    /// <summary>
    /// Bewerber and Bewerberkarten are rebuilt together from the same sheet, so the counts taken
    /// from Bewerber always match the cards shown.
    /// </summary>
    public ObservableCollection<Kibewerber> Bewerber { get; } = new();
    public ObservableCollection<Bewerberkarte> Bewerberkarten { get; } = new();
    public ObservableCollection<Kifahrerzeile> Fahrer { get; } = new();

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Leertext))]
    private bool _kiGesperrt;
    [ObservableProperty] private bool _laedt;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeFehler))]
    private string _fehler = "";
    /// <summary>
    /// Both money texts format Guthaben, so a new balance refreshes both.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Guthabentext), nameof(Kassentext))]
    private decimal _guthaben;

    public JobagenturViewModel(ApiClient api, SessionState sitzung, Meldungsdienst meldungen,
        Fahrtdienst? fahrtdienst = null)
    {
        _api = api;
        _sitzung = sitzung;
        _meldungen = meldungen;
        _fahrtdienst = fahrtdienst;
        // Event sources hold these handlers and keep this object reachable, and they keep
        // triggering reloads until Verlasse removes them.
        _sitzung.Changed += MeldeRechte;
        if (_fahrtdienst is not null)
            _fahrtdienst.DispoGeaendert += AufDispo;
        // The task is discarded; API failures are caught inside LadeAsync and end up in Fehler.
        _ = LadeAsync();
    }

    public void Verlasse()
    {
        if (_fahrtdienst is not null)
            _fahrtdienst.DispoGeaendert -= AufDispo;
        _sitzung.Changed -= MeldeRechte;
    }

    /// <summary>Der Faden der Ansicht, damit ein Ruf vom Dienst nicht denselben Code auf einem anderen Faden anstößt.</summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;

    public bool DarfVerwalten => _sitzung.Darf(Recht.FuhrparkVerwalten);

    public bool DarfLoehne => _sitzung.Darf(Recht.FinanzenVerwalten);

    /// <summary>
    /// Both rights are read from the session on each access, so a session change only has to
    /// announce them again.
    /// </summary>
    private void MeldeRechte()
    {
        OnPropertyChanged(nameof(DarfVerwalten));
        OnPropertyChanged(nameof(DarfLoehne));
    }

    /// <summary>Der Dienst hat den Dienstplan neu geholt; dann lädt auch die Jobagentur neu, auf dem Faden der Ansicht.</summary>
    private void AufDispo()
    {
        // Without a captured view context, the load runs directly on whatever thread raised the
        // event.
        if (_oberflaeche is null) { _ = LadeAsync(); return; }
        _oberflaeche.Post(_ => _ = LadeAsync(), null);
    }

    /// <summary>
    /// These counts are recomputed on every read and give no change notice of their own; Uebernimm
    /// raises them after each rebuild.
    /// </summary>
    public int Unterwegszahl => Fahrer.Count(zeile => zeile.Unterwegs);
    public int Pausenzahl => Fahrer.Count(zeile => zeile.Pausiert);
    public int Wartezahl => Fahrer.Count(zeile => zeile.Wartet);
    public int OhneLkwzahl => Fahrer.Count(zeile => zeile.OhneLkw);
    public bool HatOhneLkw => OhneLkwzahl > 0;

    public string Kassentext => Uebersetzung.Text("{0:N0} €", Guthaben);
    /// <summary>
    /// Exactly one applicant gives the singular text; 0 or 3 give the plural, such as "3
    /// Bewerbungen heute".
    /// </summary>
    public string Bewerbertitel => Bewerber.Count == 1 ? Uebersetzung.Text("1 Bewerbung heute") : Uebersetzung.Text("{0} Bewerbungen heute", Bewerber.Count);
    public bool KeineBewerber => Bewerber.Count == 0;
    public string Leertext => KiGesperrt
        ? Jobagenturregeln.Sperrhinweis
        : Uebersetzung.Text("Heute hat sich niemand mehr beworben. Morgen stehen hier neue Bewerber.");
    public bool KeineFahrer => Fahrer.Count == 0;
    public bool ZeigeFehler => Fehler.Length > 0;

    public string Guthabentext => Uebersetzung.Text("{0:N0} € in der Kasse", Guthaben);
    public string Gebuehrtext => Uebersetzung.Text("Jede Vermittlung kostet {0:N0} € aus der Kasse. ", Jobagenturregeln.Vermittlungsgebuehr) + Uebersetzung.Text("Danach bekommt der Fahrer sein festes Gehalt, wie jedes Mitglied.");
    public string Fahrhinweis => Uebersetzung.Text("Ein KI-Fahrer braucht einen zugewiesenen LKW und Anhänger im Fuhrpark. Dann fährt er die Touren, die ihm der Disponent gibt, mit {0:N0} km je Stunde. Los fährt er nur, solange mindestens ein echter Fahrer eurer Spedition im Spiel ist. Nach jeder Tour macht er Pause, ein Sechstel der Fahrzeit, mindestens {1:N0} Minuten.",
        Jobagenturregeln.KmJeStunde, Jobagenturregeln.Mindestpause.TotalMinutes);

    [RelayCommand]
    private async Task LadeAsync()
    {
        // Without the right nothing is loaded, and the lists, Fehler and Laedt stay as they were.
        if (!DarfVerwalten)
            return;
        Laedt = true;
        Fehler = "";
        try
        {
            var blatt = await _api.JobagenturAsync();
            Uebernimm(blatt);
        }
        catch (Exception ex)
        {
            Fehler = Klartext(ex);
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task StelleEinAsync(Kibewerber? bewerber)
    {
        // Hiring refuses to start while another request has Laedt set, which keeps two changes
        // from overlapping.
        if (bewerber is null || !DarfVerwalten || Laedt)
            return;
        Laedt = true;
        Fehler = "";
        try
        {
            // The hire call answers with the full sheet, so no second load is needed.
            var blatt = await _api.KiFahrerEinstellenAsync(new Einstellungswunsch(bewerber.Id));
            Uebernimm(blatt);
            _meldungen.Erfolg(Uebersetzung.Text("{0} fährt jetzt für euch. Weise ihm im Fuhrpark einen LKW und einen Anhänger zu.", bewerber.Name));
        }
        catch (Exception ex)
        {
            Fehler = Klartext(ex);
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private async Task KuendigeAsync(Kifahrerzeile? zeile)
    {
        var fahrer = zeile?.Fahrer;
        if (fahrer is null || !DarfVerwalten || Laedt)
            return;
        Laedt = true;
        Fehler = "";
        try
        {
            // The dismissal result is not used, so a fresh sheet is fetched afterwards. If that
            // reload throws, the error is shown and no success message appears, even though the
            // dismissal itself went through.
            await _api.KiFahrerKuendigenAsync(fahrer.UserId);
            var blatt = await _api.JobagenturAsync();
            Uebernimm(blatt);
            _meldungen.Erfolg(Uebersetzung.Text("{0} ist gekündigt.", fahrer.Name));
        }
        catch (Exception ex)
        {
            Fehler = Klartext(ex);
        }
        finally
        {
            Laedt = false;
        }
    }

    private void Uebernimm(Jobagenturblatt blatt)
    {
        // The Offen state of the rows survives the rebuild: the user ids of open rows are
        // collected first and matched again below. A driver no longer in the sheet simply drops
        // out.
        var angeboteneIds = Fahrer.Where(zeile => zeile.Offen).Select(zeile => zeile.Fahrer.UserId).ToHashSet();
        Bewerber.Clear();
        Bewerberkarten.Clear();
        foreach (var kibewerber in blatt.Bewerber)
        {
            Bewerber.Add(kibewerber);
            Bewerberkarten.Add(new Bewerberkarte(kibewerber));
        }
        Fahrer.Clear();
        foreach (var kifahrer in blatt.Fahrer)
            Fahrer.Add(new Kifahrerzeile(this, kifahrer) { Offen = angeboteneIds.Contains(kifahrer.UserId) });
        // These setters raise their own notices, including Leertext, Guthabentext and Kassentext.
        Guthaben = blatt.Guthaben;
        KiGesperrt = blatt.KiGesperrt;
        // These values are derived from the collections and get no automatic notice. A new derived
        // property has to be added here, or the view keeps showing its old value.
        OnPropertyChanged(nameof(KeineBewerber));
        OnPropertyChanged(nameof(KeineFahrer));
        OnPropertyChanged(nameof(Unterwegszahl));
        OnPropertyChanged(nameof(Pausenzahl));
        OnPropertyChanged(nameof(Wartezahl));
        OnPropertyChanged(nameof(OhneLkwzahl));
        OnPropertyChanged(nameof(HatOhneLkw));
        OnPropertyChanged(nameof(Bewerbertitel));
    }

    /// <summary>
    /// The first matching arm wins. The server message is shown for too little balance, for still
    /// scheduled and for any other API code. Two codes get fixed texts, and non-API failures get a
    /// generic retry text.
    /// </summary>
    private static string Klartext(Exception ex) => ex switch
    {
        ApiException { Code: "zu_wenig_guthaben" } api => api.Message,
        ApiException { Code: "noch_eingeplant" } api => api.Message,
        ApiException { Code: "schon_eingestellt" } => Uebersetzung.Text("Dieser Bewerber ist schon vergeben."),
        ApiException { Code: "no_company" } => Uebersetzung.Text("Du gehörst zu keiner Spedition."),
        ApiException api => api.Message,
        _ => Uebersetzung.Text("Das hat nicht geklappt. Versuch es gleich noch einmal.")
    };
}
