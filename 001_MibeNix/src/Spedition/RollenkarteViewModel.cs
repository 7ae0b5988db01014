using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

/// <summary>Eine Rolle als aufklappbare Karte: Name, Farbe, Lohn, die Zahl der Mitglieder und
/// die Pfeile zum Auf- und Abrücken; aufgeklappt die Rechte, dann wer in der Rolle steht,
/// und der Knopf zum Löschen.</summary>
public sealed partial class RollenkarteViewModel : ObservableObject
{
    private readonly PersonalViewModel _eltern;
    /// <summary>
    /// Snapshot of each tick's starting state, keyed by the tick instance itself.
    /// </summary>
    private readonly Dictionary<RechtHaken, bool> _anfang = new();

    public RollenkarteViewModel(PersonalViewModel eltern, RolleRow rolle, bool darfVerwalten)
    {
        _eltern = eltern;
        Mitglieder.CollectionChanged += delegate
        {
            OnPropertyChanged(nameof(KeineMitglieder));
            OnPropertyChanged(nameof(Mitgliederzahl));
        };
        Rolle = rolle;
        DarfVerwalten = darfVerwalten;
        // Backing fields are set directly, so building the card raises no change notifications.
        _name = rolle.Name;
        _farbe = rolle.Farbe;
        _bruttolohn = rolle.Bruttolohn;
        // The ticks start from the held rights, so the owner role shows every right ticked.
        // Aenderbar is read once here, so a tick's editability is fixed for the card's lifetime.
        Rechtegruppen = Rechtekatalog.Gruppen.Select(gruppe => new RechtGruppe(gruppe,
            gruppe.Eintraege.Select(eintrag => new RechtHaken(eintrag, Rechtekatalog.Erlaubt(GehalteneRechte, eintrag.Wert))
            {
                Aenderbar = RechteAenderbar,
            }).ToList())).ToList();
        foreach (var gruppe in Rechtegruppen)
        {
            // Rechtezahl, Rechtetext and Rechtezaehler are computed, so a change in any group must
            // announce them by hand.
            gruppe.Umgestellt += delegate { MeldeRechtezahl(); };
            // Anfangsstand jedes Hakens.
            foreach (var hake in gruppe.Haken) _anfang[hake] = hake.Gesetzt;
        }
    }

    /// <summary>Meldet die Rechtezahl neu, sobald eine Gruppe umgestellt wird.</summary>
    private void MeldeRechtezahl()
    {
        OnPropertyChanged(nameof(Rechtezahl));
        OnPropertyChanged(nameof(Rechtetext));
        OnPropertyChanged(nameof(Rechtezaehler));
    }

    public RolleRow Rolle { get; }

    /// <summary>Darf der Nutzer diese Rolle verwalten?</summary>
    public bool DarfVerwalten { get; }

    /// <summary>Die Gruppen mit ihren Haken.</summary>
    public IReadOnlyList<RechtGruppe> Rechtegruppen { get; }

    public ObservableCollection<MitgliedkarteViewModel> Mitglieder { get; } = new();
    public bool KeineMitglieder => Mitglieder.Count == 0;

    /// <summary>Die Rechte der Rolle - die Inhaberrolle hält alle. Die Haken zeigen sie.</summary>
    private long GehalteneRechte => Rolle.IstInhaberrolle ? Rechtekatalog.Alle : Rolle.Rechte;

    /// <summary>Die Rechte nach den Haken; Bits ohne Haken bleiben, wie die Rolle sie hält.</summary>
    public long GesammelteRechte() => Rechtegruppen.SelectMany(gruppe => gruppe.Haken).Aggregate(GehalteneRechte,
        (rechte, hake) => hake.Gesetzt ? rechte | (long)hake.Eintrag.Wert : rechte & ~(long)hake.Eintrag.Wert);

    public bool Aenderbar => DarfVerwalten;

    /// <summary>Sind die Rechte der Rolle änderbar? Die Inhaberrolle bleibt ganz zu.</summary>
    public bool RechteAenderbar => DarfVerwalten && !Rolle.IstInhaberrolle;
    public int Id => Rolle.Id;
    public bool IstInhaberrolle => Rolle.IstInhaberrolle;

    /// <summary>
    /// Shown only to managers, since others cannot edit anything anyway.
    /// </summary>
    public bool ZeigeInhaberhinweis => IstInhaberrolle && Aenderbar;
    public bool Loeschbar => DarfVerwalten && Rolle.Loeschbar;

    /// <summary>Die Standardrolle, sofern sie nicht die Inhaberrolle ist.</summary>
    public bool IstStartrolle => Rolle.IstStandard && !Rolle.IstInhaberrolle;

    /// <summary>Ob der Nutzer diese Rolle zur Startrolle machen darf.</summary>
    public bool KannStartrolleWerden => DarfVerwalten && !Rolle.IstStandard && !Rolle.IstInhaberrolle;

    /// <summary>
    /// The start role gets a second sentence explaining how to move that status elsewhere.
    /// </summary>
    public string Loeschhinweis => IstStartrolle
        ? Uebersetzung.Text("Löschen geht erst, wenn niemand mehr in der Rolle ist. Die Geschäftsführung und die Startrolle bleiben immer.") + ' ' + Uebersetzung.Text("Um eine andere Rolle zur Startrolle zu machen, öffne sie und wähle \"Als Startrolle festlegen\".")
        : Uebersetzung.Text("Löschen geht erst, wenn niemand mehr in der Rolle ist. Die Geschäftsführung und die Startrolle bleiben immer.");
    /// <summary>
    /// Only exactly 1 takes the singular; 0 uses the plural form.
    /// </summary>
    public string Mitgliedertext => Rolle.Mitglieder == 1
        ? Uebersetzung.Text("1 Mitglied")
        : Uebersetzung.Text("{0} Mitglieder", Rolle.Mitglieder);

    /// <summary>Die Zahl der gesetzten Haken über alle Gruppen.</summary>
    public int Rechtezahl => Rechtegruppen.Sum(gruppe => gruppe.Gesetzte);

    /// <summary>Alle Rechte des Katalogs.</summary>
    public int Rechtegesamt => Rechtekatalog.AlleEintraege.Count();
    public string Rechtetext => Uebersetzung.Text("{0} von {1} Rechten", Rechtezahl, Rechtegesamt);
    /// <summary>Die knappe Zahlenzeile im Rollenkopf.</summary>
    public string Rechtezaehler => Uebersetzung.Text("{0} / {1}", Rechtezahl, Rechtegesamt);
    /// <summary>
    /// Counts loaded member cards. Mitgliedertext uses the row's count instead, so the two can
    /// differ.
    /// </summary>
    public string Mitgliederzahl => Mitglieder.Count.ToString();

    /// <summary>Die eine Zeile unter dem Namen: Mitglieder, Monatslohn und Rechte der Rolle.
    /// Ohne Lohnrecht ohne Lohn.</summary>
    public string Kurzzeile => _eltern.DarfLoehne
        ? Uebersetzung.Text("{0} · {1:N0} € im Monat · {2} Rechte", Mitgliedertext, Rolle.Bruttolohn, Rolle.Rechtezahl)
        : Uebersetzung.Text("{0} · {1} Rechte", Mitgliedertext, Rolle.Rechtezahl);

    /// <summary>Auf- und Abrücken nicht für die Inhaberrolle.</summary>
    public bool ZeigePfeile => DarfVerwalten && !IstInhaberrolle;
    public bool NichtAenderbar => !Aenderbar;

    /// <summary>Der Monatslohn - nur mit Lohnrecht sichtbar.</summary>
    public bool ZeigeGehalt => _eltern.DarfLoehne;
    public bool GehaltAenderbar => Aenderbar && _eltern.DarfLoehne;
    /// <summary>
    /// With wage rights this shows the edited wage as passed through PruefeLohn. Without them it
    /// shows the stored wage from the row.
    /// </summary>
    public decimal Gehalt => _eltern.DarfLoehne ? Rollenregeln.PruefeLohn(Bruttolohn, true) : Rolle.Bruttolohn;
    /// <summary>
    /// Always follows the edited Bruttolohn through PruefeLohn. It refreshes via the
    /// NotifyPropertyChangedFor on _bruttolohn.
    /// </summary>
    public string Nettolohn => Uebersetzung.Text("{0:N2} € netto", Lohnrechner.Netto(Rollenregeln.PruefeLohn(Bruttolohn, true)));
    public string Gehaltshinweis => Uebersetzung.Text("Mindestens {0:N0} € brutto (2.400 € netto), höchstens {1:N0} €.", Lohnrechner.MindestlohnNetto, Rollenregeln.LohnMaximum);

    [ObservableProperty] private bool _kannHoch;
    [ObservableProperty] private bool _kannRunter;
    [ObservableProperty] private bool _offen;
    [ObservableProperty] private bool _rechteOffen;
    [ObservableProperty] private bool _mitgliederOffen;
    [ObservableProperty] private string _name;
    [ObservableProperty] private string _farbe;
    /// <summary>
    /// Nettolohn depends on this field and must be re-announced with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Nettolohn))] private decimal _bruttolohn;
    /// <summary>
    /// The delete button's text depends on this flag.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Loeschknopftext))] private bool _loeschfrage;
    [ObservableProperty] private IReadOnlyList<MitgliedkarteViewModel> _gesichter = Array.Empty<MitgliedkarteViewModel>();

    /// <summary>Klick auf den Rollennamen: aufklappen bzw. zuklappen.</summary>
    [RelayCommand] private void Klapp() => Offen = !Offen;

    /// <summary>Klick auf "Rechte": seine eigene Liste auf- und zuklappen.</summary>
    [RelayCommand] private void KlappRechte() => RechteOffen = !RechteOffen;

    /// <summary>Klick auf "Mitglieder": die Karten der Rolle auf- und zuklappen.</summary>
    [RelayCommand] private void KlappMitglieder() => MitgliederOffen = !MitgliederOffen;

    [RelayCommand] private Task Speichere() => _eltern.SpeichereRolleAsync(this);

    [RelayCommand] private Task SetzeStartrolle() => _eltern.SetzeStartrolleAsync(this);

    /// <summary>Der Löschknopf hat eine Bestätigung im eigenen Knopf: der erste Klick schreibt eine
    /// Fünfsekundenfrage darauf, der zweite löscht.</summary>
    public string Loeschknopftext => Loeschfrage ? Uebersetzung.Text("Wirklich löschen?") : Uebersetzung.Text("Rolle löschen");

    [RelayCommand]
    private Task Loesche()
    {
        // Only a click while the question is showing deletes. The first click merely arms the
        // question.
        if (Loeschfrage) return _eltern.LoescheRolleAsync(this);
        Loeschfrage = true;
        // Fire-and-forget so the command completes at once and the button shows the question. Each
        // first click starts its own five-second timer, which then clears the question.
        _ = VergissLoeschfrageAsync();
        return Task.CompletedTask;
    }

    private async Task VergissLoeschfrageAsync()
    {
        // The reset runs whether or not the role was deleted in the meantime.
        await Task.Delay(TimeSpan.FromSeconds(5));
        Loeschfrage = false;
    }
}
