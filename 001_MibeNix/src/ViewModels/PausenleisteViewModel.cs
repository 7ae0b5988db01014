/*
 * Keeps the pause strip in step with the job controller and the game telemetry. A change event
 * from either source is posted to the captured UI context. Erneuere then reads the paused job, and
 * PruefeSpiel recomputes whether the game's cargo exactly matches it. The derived properties turn
 * that state into visibility and text. The commands resume or cancel through the controller, with
 * Arbeitet blocking further presses while a call runs. Cancelling takes two steps: Abbrechen only
 * raises the confirmation, and AbbruchBestaetigen does the work.
 */
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Fahrt;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>Der schmale Streifen am Fensterrand, wenn ein Auftrag pausiert ist.</summary>
public sealed partial class PausenleisteViewModel : ObservableObject
{
    private readonly IAuftragssteuerung _steuerung;
    private readonly TelemetrieDienst _telemetrie;
    /// <summary>
    /// Captured when the object is constructed, so it must be built on the UI thread for later
    /// posts to land there; without a context, handlers run directly on the raising thread.
    /// </summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Sichtbar), nameof(ZeigeLasche),
        nameof(Fracht), nameof(Strecke), nameof(Hinweis))]
    private LaufenderAuftrag? _auftrag;

    /// <summary>Darf der Fahrer ohne Nachfrage fortsetzen?</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Hinweis)),
     NotifyCanExecuteChangedFor(nameof(FortsetzenCommand))]
    private bool _kannFortsetzen;

    /// <summary>Fragt der Fahrer gerade, ob er den Auftrag aufgeben will?</summary>
    [ObservableProperty]
    private bool _fragtAbbruch;

    /// <summary>
    /// True while a resume or cancel call is awaited; disabling those three commands keeps a second
    /// press from starting a parallel call.
    /// </summary>
    [ObservableProperty,
     NotifyCanExecuteChangedFor(nameof(FortsetzenCommand), nameof(AbbrechenCommand), nameof(AbbruchBestaetigenCommand))]
    private bool _arbeitet;

    /// <summary>Ist der Streifen eingeklappt?</summary>
    /// <remarks>
    /// Einklappen verbirgt den ganzen Streifen. Der pausierte Auftrag selbst bleibt: sobald der
    /// Streifen wieder einfaehrt, steht der Knopf wieder da. Bei einem neuen Auftrag oeffnet er
    /// sich wieder von selbst, dafuer sorgt <c>OnAuftragChanged</c>.
    /// </remarks>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Sichtbar), nameof(ZeigeLasche))]
    private bool _eingeklappt;

    public PausenleisteViewModel(IAuftragssteuerung steuerung, TelemetrieDienst telemetrie)
    {
        _steuerung = steuerung;
        _telemetrie = telemetrie;
        // Both handlers go through AufOberflaeche because the events may fire on other threads,
        // while bound properties must change on the UI thread.
        _steuerung.Gewechselt += () => AufOberflaeche(Erneuere);
        _telemetrie.Geaendert += (_) => AufOberflaeche(PruefeSpiel);
        // Initial read, so a job that is already paused at start shows at once.
        Erneuere();
    }

    private void AufOberflaeche(System.Action tue)
    {
        if (_oberflaeche == null) { tue(); return; }
        _oberflaeche.Post(_ => tue(), null);
    }

    public bool Sichtbar { get => Auftrag != null && !Eingeklappt; }

    /// <summary>Ist ein Auftrag da, aber eingeklappt? Dann zeigt nur die kleine Lasche.</summary>
    public bool ZeigeLasche { get => Auftrag != null && Eingeklappt; }

    partial void OnAuftragChanged(LaufenderAuftrag? oldValue, LaufenderAuftrag? newValue)
    {
        // Comparing by Id keeps the strip collapsed when a new object arrives for the same job;
        // only a different job, or a job appearing or vanishing, reopens it.
        if (oldValue?.Id != newValue?.Id) Eingeklappt = false;
    }

    [RelayCommand] private void Einklappen()
    {
        // Drops a pending cancel question so it does not reappear after expanding.
        FragtAbbruch = false;
        Eingeklappt = true;
    }

    [RelayCommand] private void Ausklappen() => Eingeklappt = false;
    public string Fracht => Auftrag?.Fracht ?? "";

    public string Strecke
    {
        get
        {
            var a = Auftrag;
            if (a == null) return "";
            // With an empty origin city, only the destination is shown.
            if (a.VonStadt.Length > 0)
                return Uebersetzung.Text("{0} nach {1}", Stadtanzeige.Name(a.VonStadt),
                    Stadtanzeige.Name(a.NachStadt));
            return Uebersetzung.Text("nach {0}", Stadtanzeige.Name(a.NachStadt));
        }
    }

    public string Hinweis
    {
        get
        {
            var a = Auftrag;
            if (a == null) return "";
            return KannFortsetzen
                ? Uebersetzung.Text("Die Fracht im Spiel passt. Mit dem Abspielen-Knopf geht der Auftrag weiter.")
                : Fortsetzregeln.Hinweis(a);
        }
    }

    private void Erneuere()
    {
        // Only a paused job fills the strip. Clearing FragtAbbruch keeps a stale question from
        // carrying over to the next pause.
        Auftrag = _steuerung.Pausiert ? _steuerung.Gefuehrt : null;
        if (Auftrag == null) FragtAbbruch = false;
        // The match depends on both the job and the telemetry, so it is re-checked after every job
        // change.
        PruefeSpiel();
    }

    private void PruefeSpiel()
    {
        var a = Auftrag;
        KannFortsetzen = a != null && Fortsetzregeln.PasstGenau(a, _telemetrie.Stand);
    }

    // ------------------------------------------------------------------ Knoepfe ---

    private bool DarfFortsetzen => KannFortsetzen && !Arbeitet;

    [RelayCommand(CanExecute = nameof(DarfFortsetzen))]
    private async Task FortsetzenAsync()
    {
        Arbeitet = true;
        // The finally block re-enables the buttons even if SetzeFortAsync throws; the exception
        // still propagates.
        try { await _steuerung.SetzeFortAsync(); }
        finally { Arbeitet = false; }
    }

    private bool DarfAbbrechen => !Arbeitet;

    /// <summary>Erster Druck: nur das Haekchen einblenden, noch nichts geschehen.</summary>
    [RelayCommand(CanExecute = nameof(DarfAbbrechen))]
    private void Abbrechen() => FragtAbbruch = true;

    /// <summary>
    /// Has no CanExecute, so the question can be withdrawn even while a call runs.
    /// </summary>
    [RelayCommand]
    private void AbbruchZuruecknehmen() => FragtAbbruch = false;

    [RelayCommand(CanExecute = nameof(DarfAbbrechen))]
    private async Task AbbruchBestaetigenAsync()
    {
        Arbeitet = true;
        try
        {
            await _steuerung.BrichAbAsync();
            // Reached only when BrichAbAsync succeeds; if it throws, the confirmation stays
            // visible for another try.
            FragtAbbruch = false;
        }
        finally { Arbeitet = false; }
    }
}
