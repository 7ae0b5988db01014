/*
 * A gate page for a user who founds a company or applies to an existing one, either as a first
 * company or, when Nur is set, as a second company of one kind. InitializeAsync loads the user's
 * own applications and then the company list from ApiClient. Companies is filtered locally into
 * Auswahl by Nur and SearchText. Every API action runs through RunAsync, which blocks overlapping
 * calls with IsBusy and reports failures in ErrorText. The result of founding or confirming a join
 * goes to SessionState. The constructor subscribes to Fahrtdienst.BewerbungEntschieden, and
 * Verlasse must be called to unsubscribe.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Anmeldung;

/// Die Tür ins Firmenwesen: eine eigene Firma gründen oder sich bei einer
/// bestehenden bewerben.
public sealed partial class CompanyGateViewModel : ObservableObject, ISeitenabschied
{
    /// <summary>
    /// Counted on the trimmed text and checked by CanApply, so a text of ten spaces does not count.
    /// </summary>
    public const int MinApplicationLength = 10;
    private readonly ApiClient _api;
    private readonly SessionState _sessionState;
    private readonly Fahrtdienst _fahrtdienst;

    public ObservableCollection<CompanySummary> Companies { get; } = [];
    /// <summary>
    /// The filtered subset of Companies that the page shows; only Filtere changes it.
    /// </summary>
    public ObservableCollection<CompanySummary> Auswahl { get; } = [];
    /// Die eigenen Bewerbungen. Solange eine da ist, sind Gründung und weitere
    /// Bewerbung gesperrt.
    public ObservableCollection<MyApplication> MyApplications { get; } = [];
    [ObservableProperty] private bool _isJoinOpen = true;
    /// <summary>
    /// CanFound checks the trimmed lengths of Name and Tag, so changing either one re-evaluates
    /// FoundCommand.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(FoundCommand))]
    private string _name = "";
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(FoundCommand))]
    private string _tag = "";
    [ObservableProperty] private string _description = "";
    [ObservableProperty] private bool _isFoundOpen;
    [ObservableProperty] private bool _isListOpen;
    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private CompanySummary? _selected;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    private CompanySummary? _chosen;
    /// Ist sie gesetzt, zeigt die Seite nur diese Firmenart – für die zweite Firma.
    private Firmenart? _nur;

    /// <summary>
    /// When this is true a bus company is founded, but only if Nur is null; a change also refreshes
    /// the labels through OnGruendeBusChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GruendeSpedition))]
    private bool _gruendeBus;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    private string _applicationText = "";
    [ObservableProperty] private bool _nothingFound;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _errorText = "";
    [ObservableProperty] private string _statusText = "";
    // Entscheidungen kommen von außen herein und werden auf die Oberfläche umgeleitet.
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;
    /// <summary>
    /// OnSelectedChanged sets this flag so that the next SearchText change is ignored once, instead
    /// of clearing Chosen and refiltering.
    /// </summary>
    private bool _textCameFromSelection;

    /// Beschränkt die Seite auf eine Firmenart; Texte und Auswahl folgen ihr.
    public Firmenart? Nur { get => _nur; set { _nur = value; OnPropertyChanged(nameof(Nur)); OnPropertyChanged("IstZweitfirma"); OnPropertyChanged(nameof(Titel)); OnPropertyChanged(nameof(Untertitel)); OnPropertyChanged(nameof(Beitretentitel)); OnPropertyChanged(nameof(Beitretentext)); OnPropertyChanged(nameof(Suchlabel)); MeldeGruendungstexte(); Filtere(); } }

    /// Das Gegenstück zu GruendeBus – der Schalter zeigt immer auf die andere Seite.
    public bool GruendeSpedition { get => !GruendeBus; set { if (value) GruendeBus = false; } }
    /// <summary>
    /// Nur takes precedence over the toggle; with Nur null and GruendeBus false, the result is
    /// Spedition.
    /// </summary>
    private Firmenart Gruendungsart => Nur ?? (GruendeBus ? Firmenart.Bus : Firmenart.Spedition);
    private bool GruendetBus => Gruendungsart == Firmenart.Bus;

    /// Ohne Firmenart gilt die Seite der Spedition. Am Busunternehmen ist alles
    /// umgekehrt.
    public string Titel => Nur == Firmenart.Bus ? "Dein Busunternehmen" : "Deine Spedition";
    public string Untertitel => Nur switch
    {
        Firmenart.Spedition => "Neben deinem Busunternehmen kannst du eine Spedition haben. Lkw-Fahrten zählen nur dort. Gründe eine oder bewirb dich bei einer bestehenden.",
        Firmenart.Bus => "Neben deiner Spedition kannst du ein Busunternehmen haben. Busfahrten zählen nur dort. Gründe eins oder bewirb dich bei einem bestehenden.",
        _ => "Du gehörst noch zu keiner Spedition und keinem Busunternehmen. Gründe ein eigenes Unternehmen oder bewirb dich bei einem bestehenden.",
    };

    public string Beitretentitel => Nur switch
    {
        Firmenart.Spedition => "Spedition beitreten",
        Firmenart.Bus => "Busunternehmen beitreten",
        _ => "Spedition oder Busunternehmen beitreten",
    };
    public string Beitretentext => Nur == Firmenart.Bus
        ? "Such dir ein Busunternehmen und schreib eine kurze Bewerbung."
        : "Such dir eine Spedition und schreib eine kurze Bewerbung.";
    public string Suchlabel => Nur switch
    {
        Firmenart.Spedition => "Spedition suchen",
        Firmenart.Bus => "Busunternehmen suchen",
        _ => "Spedition oder Busunternehmen suchen",
    };

    // Auf dem Knopf steht der Name der Firmenart, die gegründet wird.
    public string Gruendentitel => Nur is null ? "Spedition oder Busunternehmen gründen" : $"{Firmenarten.Name(Gruendungsart)} gründen";
    public string Namenslabel => GruendetBus ? "Name des Busunternehmens" : "Name der Spedition";
    public string Taglabel => GruendetBus ? "Tag des Busunternehmens" : "Speditionstag";
    public string Gruendenknopf => $"{Firmenarten.Name(Gruendungsart)} gründen";
    private void MeldeGruendungstexte()
    {
        OnPropertyChanged(nameof(Gruendentitel));
        OnPropertyChanged(nameof(Namenslabel));
        OnPropertyChanged(nameof(Taglabel));
        OnPropertyChanged(nameof(Gruendenknopf));
    }
    public int MaxNameLength => 40;
    public int MaxTagLength => 19;
    public int MaxDescriptionLength => 500;
    public int MaxApplicationLength => 3000;
    public event Action? Zurueck;

    [RelayCommand]
    private void GeheZurueck() => Zurueck?.Invoke();

/// <summary>
/// Subscribing here ties this instance to the Fahrtdienst until Verlasse runs.
/// </summary>
public CompanyGateViewModel(ApiClient api, SessionState sessionState, Fahrtdienst fahrtdienst)
    {
        _api = api;
        _sessionState = sessionState;
        _fahrtdienst = fahrtdienst;
        _fahrtdienst.BewerbungEntschieden += AufEntscheidung;
        // Jede Änderung der Bewerbungen schaltet Gründung und Bewerbung neu frei.
        MyApplications.CollectionChanged += (_, _) => { OnPropertyChanged(nameof(HasOpenApplication)); NotifyCommands(); };
    }

    /// <summary>
    /// Both loads share one RunAsync call, so if loading the applications fails, the companies are
    /// not loaded either.
    /// </summary>
    public Task InitializeAsync() => RunAsync(async () =>
    {
        Replace(MyApplications, await _api.MyApplicationsAsync());
        await LoadCompaniesAsync();
    });

    /// <summary>
    /// Without this call the Fahrtdienst keeps this instance alive, and it keeps reloading
    /// applications for a page that is gone.
    /// </summary>
    public void Verlasse() => _fahrtdienst.BewerbungEntschieden -= AufEntscheidung;

    // Eine Firma hat über eine Bewerbung entschieden: die Bewerbungen neu laden,
    // auf der Oberfläche, sofern es eine gibt.
    private void AufEntscheidung()
    {
        // With no captured context, the reload runs on whatever thread raised the event.
        if (_oberflaeche is null) LadeBewerbungen();
        else _oberflaeche.Post(_ => LadeBewerbungen(), null);
    }

    /// <summary>
    /// This is fire-and-forget, and if another RunAsync call is in progress the IsBusy guard drops
    /// this reload.
    /// </summary>
    private void LadeBewerbungen() => _ = RunAsync(async () =>
        Replace(MyApplications, await _api.MyApplicationsAsync()));

    /// Überträgt die passenden Firmen in die Auswahl – nur, wenn sich etwas ändert.
    private void Filtere()
    {
        var liste = Companies.Where(Passt).ToList();
        // Comparing first avoids a Clear followed by Adds when nothing changed; the comparison
        // uses the equality of CompanySummary.
        if (liste.SequenceEqual(Auswahl)) return;
        Auswahl.Clear();
        foreach (var company in liste) Auswahl.Add(company);
    }

    private async Task LoadCompaniesAsync()
    {
        // An empty query fetches every company; narrowing by text then happens only in Passt.
        Replace(Companies, await _api.SearchCompaniesAsync(""));
        Filtere();
    }

    private bool Passt(CompanySummary company)
    {
        // The kind filter applies before the text. A search of " ab " is trimmed to "ab" and
        // matches the name or the tag under current-culture case-insensitive rules; a null tag
        // never matches.
        if (Nur is { } nur && company.Art != nur) return false;
        var suchtext = SearchText.Trim();
        if (suchtext.Length == 0) return true;
        return company.Name.Contains(suchtext, StringComparison.CurrentCultureIgnoreCase)
            || (company.Tag?.Contains(suchtext, StringComparison.CurrentCultureIgnoreCase) ?? false);
    }

    partial void OnSearchTextChanged(string value)
    {
        if (_textCameFromSelection)
        {
            _textCameFromSelection = false;
            return;
        }
        // Any typed change clears the chosen company, which disables ApplyCommand until a new one
        // is picked.
        Chosen = null;
        Filtere();
        // The flag is set only when companies exist but none match, so an empty company list does
        // not show "nothing found".
        NothingFound = Companies.Count > 0 && Auswahl.Count == 0;
    }

    partial void OnSelectedChanged(CompanySummary? value)
    {
        // A cleared selection leaves Chosen as it is.
        if (value is null) return;
        Chosen = value;
        _textCameFromSelection = true;
        IsListOpen = false;
    }

    partial void OnGruendeBusChanged(bool value) => MeldeGruendungstexte();

    /// <summary>
    /// The trimmed fields are sent together with Gruendungsart, and the returned session replaces
    /// the current one in SessionState.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanFound))]
    private Task FoundAsync() => RunAsync(async () => _sessionState.Set(await _api.FoundCompanyAsync(
        new CreateCompanyRequest(Name.Trim(), Tag.Trim(), Description.Trim(), Gruendungsart))));

    [RelayCommand(CanExecute = nameof(CanApply))]
    private Task ApplyAsync() => RunAsync(async () =>
    {
        // The name is read before the await, so the status message names the company that was
        // applied to.
        var name = Chosen!.Name;
        // The server returns the full list of applications; refilling MyApplications with it
        // raises CollectionChanged, which blocks founding and further applications.
        Replace(MyApplications, await _api.ApplyAsync(new ApplyRequest(Chosen!.Id, ApplicationText.Trim())));
        ApplicationText = "";
        StatusText = $"Deine Bewerbung bei {name} ist raus. Du siehst hier, sobald sie beantwortet wurde.";
    });

    /// <summary>
    /// Replacing the list with the server's answer re-enables founding and applying once it is
    /// empty.
    /// </summary>
    [RelayCommand]
    private Task WithdrawAsync(MyApplication application) => RunAsync(async () =>
        Replace(MyApplications, await _api.WithdrawApplicationAsync(application.Id)));

    [RelayCommand]
    private Task ConfirmAsync(MyApplication application) => RunAsync(async () =>
        _sessionState.Set(await _api.ConfirmJoinAsync(application.Id)));

    /// <summary>
    /// A Name of "  Ab " trims to 2 characters and keeps the command disabled; the Tag needs at
    /// least 2 trimmed characters.
    /// </summary>
    private bool CanFound() => !IsBusy && !HasOpenApplication
        && Name.Trim().Length >= 3 && Tag.Trim().Length >= 2;

    /// Jede Bewerbung in der Liste zählt als offen.
    public bool HasOpenApplication => MyApplications.Count > 0;
    private bool CanApply() => !IsBusy && !HasOpenApplication && Chosen is not null
        && ApplicationText.Trim().Length >= MinApplicationLength;

    /// <summary>
    /// A call made while another is running returns at once without queuing and without running its
    /// work.
    /// </summary>
    private async Task RunAsync(Func<Task> work)
    {
        if (IsBusy) return;
        IsBusy = true;
        ErrorText = "";
        StatusText = "";
        // IsBusy has no NotifyCanExecuteChangedFor attribute, so the commands are refreshed by
        // hand here and in finally.
        NotifyCommands();
        try
        {
            await work();
        }
        catch (ApiException error)
        {
            // API errors show their message as it is, while other exceptions get a generic prefix.
            ErrorText = error.Message;
        }
        catch (Exception error)
        {
            ErrorText = "Unerwarteter Fehler: " + error.Message;
        }
        finally
        {
            IsBusy = false;
            NotifyCommands();
        }
    }

    private void NotifyCommands()
    {
        FoundCommand.NotifyCanExecuteChanged();
        ApplyCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Clearing and then adding raises one change per item, and every one of them re-runs the
    /// handler on MyApplications.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }
}
