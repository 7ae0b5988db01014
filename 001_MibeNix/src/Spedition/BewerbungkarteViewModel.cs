/*
 * Backs one incoming-application card. It turns the applicant's name, message, receipt time and
 * driving-style rating into display texts, with fallback texts when there is no message or rating.
 * It also holds the accept/reject confirmation flags, where asking one question clears the other.
 * A conversation panel loads its history through the parent view model when opened and replaces
 * that history after each sent message. Accepting, rejecting, loading and sending are all
 * delegated to the parent, and ApiException messages end up in Gespraechsfehler instead of
 * propagating.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Spedition;

/// <summary>Eine Bewerbung als eigene Karte — mit ihrem Fortschritt, Fahrstil und den beiden Antworten.</summary>
public sealed partial class BewerbungkarteViewModel : ObservableObject
{
    /// <summary>
    /// The parent performs every server call for this card, including history, sending, accepting
    /// and rejecting.
    /// </summary>
    private readonly BewerbungenViewModel _eltern;

    public BewerbungkarteViewModel(BewerbungenViewModel eltern, IncomingApplication bewerbung)
    {
        _eltern = eltern;
        Bewerbung = bewerbung;
    }

    public IncomingApplication Bewerbung { get; }

    public string Name => Bewerbung.ApplicantName;

    public string AvatarUrl => Bewerbung.ApplicantAvatarUrl;

    public string Nachricht => string.IsNullOrWhiteSpace(Bewerbung.Message) ? Uebersetzung.Text("Keine Nachricht hinterlassen.") : Bewerbung.Message;

    public bool HatNachricht => !string.IsNullOrWhiteSpace(Bewerbung.Message);

    public string Eingegangen =>
        Uebersetzung.Text("eingegangen am {0:dd.MM.yyyy} um {1:HH:mm}", Bewerbung.CreatedAt, Bewerbung.CreatedAt);

    public string Fahrstiltext => Uebersetzung.Text("Fahrstil: {0}", Bewerbung.Bewertung?.Kurztext ?? Uebersetzung.Text("Noch keine bewertete Fahrt"));

    /// <summary>
    /// Details appear only for a rating with at least one trip; the empty string makes
    /// HatFahrstildetails false.
    /// </summary>
    public string Fahrstildetails => Bewerbung.Bewertung is { Fahrten: > 0 } b ? b.Detailtext : "";

    public bool HatFahrstildetails => Fahrstildetails.Length > 0;

    public bool Offen => Bewerbung.State == ApplicationState.Pending;

    /// <summary>
    /// An empty name yields "?" so the avatar placeholder always has a character.
    /// </summary>
    public string Initiale => Name.Length > 0 ? Name[..1].ToUpperInvariant() : "?";

    /// <summary>Die Fahrstilbewertung des Bewerbers.</summary>
    public Fahrerbewertung? Bewertung => Bewerbung.Bewertung;

    public bool Aussagekraeftig => Bewertung?.Aussagekraeftig == true;

    public string Punktetext => Bewertung?.Punktetext ?? Uebersetzung.Text("neu");

    public string Stufentext => Bewertung?.Stufentext ?? Uebersetzung.Text("noch keine Fahrt");

    /// <summary>
    /// Without a rating this is -1.
    /// </summary>
    public int Farbstufe => Bewertung?.Farbstufe ?? -1;

    public string Kurztext => Bewertung?.Kurztext ?? Uebersetzung.Text("Noch keine bewertete Fahrt");

    public string Fahrtzeile => Bewertung is { } b
        ? Uebersetzung.Text("{0} · {1}", b.Fahrtentext, b.Gesamtkmtext)
        : Uebersetzung.Text("0 Fahrten");

    public string Fahrstilhinweis => Bewertung is { } b
        ? Uebersetzung.Text("{0}, {1} insgesamt. Gewertet werden die letzten {2} Fahrten.", b.Fahrtentext, b.Gesamtkmtext, Fahrstilregeln.Fahrtenfenster)
        : Uebersetzung.Text("Gewertet werden die letzten {0} Fahrten.", Fahrstilregeln.Fahrtenfenster);

    /// <summary>Aufschlüsselung aus den Teilwerten — nichts wird eigens für die Anzeige nachgerechnet.</summary>
    public IReadOnlyList<Bewertungszeile> Zeilen => Bewertung?.Zeilen ?? [];

    /// <summary>SVG-Bogen des Punktestands.</summary>
    public string Ringbogen =>
        Bewertung is { Aussagekraeftig: true } b ? Bogen(b.Punkte / 100.0) : "";

    /// <summary>
    /// Builds an SVG arc path on a radius-42 circle centred at (50,50), starting at the top and
    /// running clockwise. For example, 0.25 gives w = π/2, so the path is "M 50,8 A 42,42 0 0 1
    /// 92,50". The share is capped at 0.9999 because an SVG arc whose end point equals its start
    /// draws nothing. The large-arc flag switches on above one half.
    /// </summary>
    private static string Bogen(double anteil)
    {
        if (anteil <= 0) return "";
        var w = Math.Min(anteil, 0.9999) * 2 * Math.PI;
        var x = 50 + 42 * Math.Sin(w);
        var y = 50 - 42 * Math.Cos(w);
        return FormattableString.Invariant(
            $"M 50,8 A 42,42 0 {(anteil > 0.5 ? 1 : 0)} 1 {x:0.##},{y:0.##}");
    }

    public string Nimmfrage => Uebersetzung.Text("{0} aufnehmen? Wer aufgenommen wird, startet in der Standardrolle eurer Spedition.", Name);

    public string Lehnfrage => Uebersetzung.Text("Bewerbung von {0} wirklich ablehnen?", Name);

    /// <summary>
    /// The commands below keep at most one of these two confirmation flags true.
    /// </summary>
    [ObservableProperty] private bool _fragtNimm;
    [ObservableProperty] private bool _fragtLehne;

    [RelayCommand]
    private void FrageNimm() { FragtNimm = true; FragtLehne = false; }

    [RelayCommand]
    private void FrageLehne() { FragtLehne = true; FragtNimm = false; }

    [RelayCommand]
    private void LassFrage() { FragtNimm = false; FragtLehne = false; }

    // --- Gespräch ---

    public System.Collections.ObjectModel.ObservableCollection<Bewerbungsnachricht> Verlauf { get; } = new();

    /// <summary>
    /// Changes to the draft or the sending flag re-raise KannSchreiben so the send command's
    /// availability refreshes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannSchreiben))] private string _entwurf = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannSchreiben))] private bool _schreibt;
    [ObservableProperty] private bool _gespraechOffen;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeGespraechsfehler))] private string _gespraechsfehler = "";

    public bool KeinVerlauf => Verlauf.Count == 0;
    public bool ZeigeGespraechsfehler => Gespraechsfehler.Length > 0;
    public string Gespraechsknopf => GespraechOffen ? Uebersetzung.Text("Gespräch zu") : Uebersetzung.Text("Anschreiben");
    /// <summary>
    /// Sending needs a pending application, no send already running, and a draft that passes the
    /// conversation text check.
    /// </summary>
    public bool KannSchreiben => Offen && !Schreibt && Bewerbungsgespraech.PruefeText(Entwurf).Gueltig;

    [RelayCommand]
    private void KlappGespraech() => GespraechOffen = !GespraechOffen;

    partial void OnGespraechOffenChanged(bool value)
    {
        OnPropertyChanged(nameof(Gespraechsknopf));
        // Opening starts the load without awaiting it; closing keeps the current history.
        if (value) _ = LadeVerlaufAsync();
    }

    public async Task LadeVerlaufAsync()
    {
        try { Uebernimm(await _eltern.VerlaufAsync(Bewerbung.Id)); }
        catch (Services.ApiException e) { Gespraechsfehler = e.Message; }
    }

    [RelayCommand]
    private async Task SchreibeAsync()
    {
        // The guard repeats KannSchreiben for direct invocations; setting Schreibt blocks a second
        // send until finally resets it.
        if (!KannSchreiben) return;
        Schreibt = true;
        Gespraechsfehler = "";
        try
        {
            Uebernimm(await _eltern.SchreibeAsync(Bewerbung.Id, Entwurf));
            // The draft is cleared only after a successful send, so a failed message stays
            // editable.
            Entwurf = "";
        }
        catch (Services.ApiException e) { Gespraechsfehler = e.Message; }
        finally { Schreibt = false; }
    }

    /// <summary>
    /// Replaces the whole history with the list the parent returned. KeinVerlauf is computed, so it
    /// is notified by hand.
    /// </summary>
    private void Uebernimm(Bewerbungsnachricht[] frisch)
    {
        Verlauf.Clear();
        foreach (var n in frisch) Verlauf.Add(n);
        OnPropertyChanged(nameof(KeinVerlauf));
    }

    /// <summary>
    /// Passes the card itself so the parent can act on this application and its card.
    /// </summary>
    [RelayCommand]
    private Task NimmAsync() => _eltern.NimmAnAsync(this);

    [RelayCommand]
    private Task LehneAsync() => _eltern.LehneAbAsync(this);
}
