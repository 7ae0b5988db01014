using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>Das Fenster der Livekarte: Fahrer und abgestellte Anhaenger des gewaehlten Spiels.</summary>
public sealed partial class LivekartenfensterViewModel : ObservableObject
{
    readonly Fahrtdienst _fahrtdienst;
    readonly Anhaengerkarte _anhaengerkarte;

    /// <summary>Die Fahrer so wie der Fahrtdienst sie zuletzt gemeldet hat.</summary>
    public ObservableCollection<FahrerStand> Livekartenfahrer { get; } = new();

    public LivekartenfensterViewModel(Fahrtdienst fahrtdienst, Anhaengerkarte anhaengerkarte)
    {
        _fahrtdienst = fahrtdienst;
        _anhaengerkarte = anhaengerkarte;
        _fahrtdienst.FahrerGeaendert += AufFahrer;
        _fahrtdienst.AnhaengerGeaendert += AufAnhaenger;
        // Solange das Fenster offen ist, hoert die Verbindung im Kartenraum die Lagen der Fahrer mit.
        _ = _fahrtdienst.KarteOffenAsync();
        // The list must be filled first, because the rules pick the game from these drivers.
        Uebernimm(_fahrtdienst.Bekannt);
        // Welches Spiel die Karte zeigt, entscheiden die Regeln.
        _livekartenspiel = Livekartenregeln.Spiel(Livekartenfahrer, SpielArt.Ets2);
        // Setting the field directly skips OnLivekartenspielChanged, so the first load is started
        // here by hand.
        _anhaengerkarte.LadeAsync(_livekartenspiel, true);
    }

    /// <summary>Die abgestellten Anhaenger fuer die Karte.</summary>
    public System.Collections.ObjectModel.ObservableCollection<Kartenanhaenger> Livekartenanhaenger => _anhaengerkarte.Abgestellt;

    /// <summary>Fenster zu: bei den anderen abmelden, die halten das Fenster sonst am Leben.</summary>
    public void Verlasse()
    {
        _fahrtdienst.FahrerGeaendert -= AufFahrer;
        _fahrtdienst.AnhaengerGeaendert -= AufAnhaenger;
        _ = _fahrtdienst.KarteZuAsync();
    }

    /// <summary>Neue Anhaengerlage: auf der Oberflaeche neu laden, wenn es eine gibt.</summary>
    void AufAnhaenger()
    {
        if (_oberflaeche is null) { _anhaengerkarte.LadeAsync(Livekartenspiel, true); return; }
        // The load is posted to the UI context because the event may come from another thread.
        // Without a captured context it runs directly.
        _oberflaeche.Post(_ => _ = _anhaengerkarte.LadeAsync(Livekartenspiel, true), null);
    }

    /// <summary>Das Ereignis kommt womoeglich nicht von der Oberflaeche — darum dort uebernehmen.</summary>
    void AufFahrer(IReadOnlyList<Fahrerzeile> fahrer)
    {
        if (_oberflaeche is null) { Uebernimm(fahrer); return; }
        _oberflaeche.Post(_ => Uebernimm(fahrer), null);
    }

    void Uebernimm(IReadOnlyList<Fahrerzeile> fahrer)
    {
        // The whole list is replaced on each report, so drivers missing from the report disappear.
        Livekartenfahrer.Clear();
        foreach (var z in fahrer)
        {
            Livekartenfahrer.Add(z.AlsStand());
        }
        // Anzahltext and SichtbareFahrer are computed from the collection and are not refreshed on
        // their own, so they are raised here.
        OnPropertyChanged(nameof(Anzahltext));
        OnPropertyChanged(nameof(SichtbareFahrer));
        // Unlike the other loads, this one passes false.
        _anhaengerkarte.LadeAsync(Livekartenspiel, false);
    }

    public bool LivekarteOffen => true;
    public bool LivekarteMerkt => true;

    /// <summary>Schalter fuer die Karte von Ets2.</summary>
    public bool IstEts2 { get => Livekartenspiel == SpielArt.Ets2; set { if (value) { Livekartenspiel = SpielArt.Ets2; } } }

    public bool IstAts { get => Livekartenspiel == SpielArt.Ats; set { if (value) { Livekartenspiel = SpielArt.Ats; } } }

    /// <summary>Die Fahrer, die auf der Karte des gewaehlten Spiels stehen.</summary>
    public IReadOnlyList<FahrerStand> SichtbareFahrer => Livekartenfahrer.Where(f => Livekartenregeln.Zeigbar(f, Livekartenspiel)).ToList();

    /// <summary>Wie viele Fahrer gerade auf der Karte stehen, als Text.</summary>
    public string Anzahltext
    {
        get
        {
            var anzahl = SichtbareFahrer.Count;
            return anzahl == 1 ? Uebersetzung.Text("1 Fahrer auf der Karte") : Uebersetzung.Text("{0} Fahrer auf der Karte", anzahl);
        }
    }

    /// <summary>Welches Spiel die Karte zeigt; ein Wechsel laedt die Anhaenger neu.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IstEts2), nameof(IstAts), nameof(Anzahltext), nameof(SichtbareFahrer))]
    private SpielArt _livekartenspiel;

    /// <summary>
    /// Every game change reloads the parked trailers for the new game.
    /// </summary>
    partial void OnLivekartenspielChanged(SpielArt value) => _anhaengerkarte.LadeAsync(value, true);

    /// <summary>Der Kontext der Oberflaeche, in dem das Fenster angelegt wurde.</summary>
    readonly System.Threading.SynchronizationContext? _oberflaeche = System.Threading.SynchronizationContext.Current;
}
