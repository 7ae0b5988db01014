using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

/// <summary>Die Karte eines Mitglieds in der Personalübersicht.</summary>
public sealed partial class MitgliedkarteViewModel : ObservableObject
{
    private readonly PersonalViewModel _eltern;

    public MitgliedkarteViewModel(PersonalViewModel eltern, MitgliedRow mitglied, IReadOnlyList<RolleRow> ziele, RolleRow? rolle = null, IReadOnlyList<RolleRow>? alleRollen = null, bool imRang = true)
    {
        _eltern = eltern;
        Mitglied = mitglied;
        ImRang = imRang;
        // Outside one's rank no target role is offered at all, so Verschiebbar stays false even
        // when the parent would allow moving.
        Ziele = imRang ? ziele.Where(eltern.DarfVergeben).ToList() : [];
        Rolle = rolle;
        Scheine = [.. (mitglied.Fuehrerscheine ?? []).Select(schein => new Scheinstand(schein))];
        // The member's current role always stays among the buttons so it can be shown as selected;
        // other roles appear only within rank, and the owner role only when the viewer is owner.
        Rollenknoepfe = [.. (alleRollen ?? [])
            .Where(eintrag => !eintrag.IstInhaberrolle || eltern.IchBinInhaber)
            .Where(eintrag => eintrag.Id == mitglied.RolleId || (imRang && eltern.DarfVergeben(eintrag)))
            .Select(eintrag => new Rollenknopf(eintrag, eintrag.Id == mitglied.RolleId))];
        // Renewal payments are built only for licences marked as renewable and only when the
        // viewer may manage wages; otherwise the list is empty.
        Faellige = _eltern.DarfLoehne
            ? [.. (mitglied.Fuehrerscheine ?? []).Where(schein => schein.Verlaengerbar).Select(schein => new Fuehrerscheinzahlung(this, schein))]
            : [];
    }

    /// <summary>Das Mitglied, das diese Karte zeigt.</summary>
    public MitgliedRow Mitglied { get; }

    /// <summary>Ob der Betrachtende dieses Mitglied überhaupt verschieben darf.</summary>
    public bool ImRang { get; }

    /// <summary>Ob vor dem Entlassen gerade nachgefragt wird.</summary>
    [ObservableProperty] private bool _fragtNach;

    [ObservableProperty] private string _grund = "";

    public IReadOnlyList<RolleRow> Ziele { get; }

    /// <summary>Die Rolle des Mitglieds, nach der das Gehalt berechnet wird.</summary>
    public RolleRow? Rolle { get; }

    public IReadOnlyList<Scheinstand> Scheine { get; }
    public bool HatScheine => Scheine.Count > 0;
    public bool KeineScheine => Scheine.Count == 0;

    /// <summary>Die Rollen zum Austauschen.</summary>
    public IReadOnlyList<Rollenknopf> Rollenknoepfe { get; }

    /// <summary>
    /// The member's own role name and colour take precedence over the passed role, with grey as the
    /// last fallback.
    /// </summary>
    public string Rollenname => Mitglied.Rolle ?? Rolle?.Name ?? "";
    public string Rollenfarbe => Mitglied.Rollenfarbe ?? Rolle?.Farbe ?? "#C8C8C8";

    /// <summary>Das Monatsgehalt der Rolle. Leer, wo es nicht zu sehen ist.</summary>
    public string Gehaltstext => Rolle is { } rolle && _eltern.DarfLoehne ? Uebersetzung.Text("{0:N0} € im Monat", rolle.Bruttolohn) : "";

    /// <summary>Wo das Gehalt herkommt, damit niemand einen Betrag vermisst.</summary>
    public string Gehaltshinweis => Rolle is { } rolle && _eltern.DarfLoehne ? Uebersetzung.Text("Kommt aus der Rolle {0}: {1:N2} € brutto im Monat. Ändern geht bei der Rolle.", rolle.Name, rolle.Bruttolohn) : "";

    /// <summary>Beim Inhaber steht der Zusatz Inhaber hinter dem Eintrittsdatum.</summary>
    public string Untertitel => Mitglied.IstInhaber ? Uebersetzung.Text("{0} · Inhaber", DabeiSeit) : DabeiSeit;

    /// <summary>Die Initialen für den Fall, dass kein Bild geladen werden kann.</summary>
    public string Initialen
    {
        get
        {
            var woerter = Name.Split(new[] { ' ', '_', '-', '.' }, System.StringSplitOptions.RemoveEmptyEntries);
            // With two or more words the first letters of the first two are used, for example
            // "max_mueller" gives "MM"; a single word gives its first two characters, and an empty
            // name stays empty.
            var zeichen = woerter.Length > 1 ? $"{woerter[0][0]}{woerter[1][0]}" : Name.Length > 1 ? Name[..2] : Name;
            return zeichen.ToUpperInvariant();
        }
    }

    public bool ZeigeInhaberbleibt => Mitglied.IstInhaber && _eltern.DarfVerschieben;
    public string Entlassfrage => Uebersetzung.Text("{0} verlässt danach die Spedition. Das lässt sich nicht rückgängig machen.", Name);
    public string Entlassknopf => Uebersetzung.Text("{0} entlassen", Name);

    /// <summary>Setzt die Entlassung in zwei Schritte auseinander, damit nichts versehentlich geschieht.</summary>
    [RelayCommand]
    private void FrageNach() => FragtNach = true;

    [RelayCommand]
    private void LassEs()
    {
        // Backing out also clears the reason, so a later dismissal starts without the old text.
        FragtNach = false;
        Grund = "";
    }

    [RelayCommand]
    private Task Entlasse() => _eltern.EntlasseAsync(this);

    /// <summary>Zieht das Mitglied in eine andere Rolle.</summary>
    [ObservableProperty]
    private RolleRow? _ziel;

    partial void OnZielChanged(RolleRow? value)
    {
        if (value is null) return;
        var ziel = value;
        // Clearing the selection re-enters this handler with null, which the early return absorbs,
        // so the move is started only once per pick; the chosen role is kept in a local first
        // because the property is already null when the move starts.
        Ziel = null; // das stehende Auswahlfeld soll zum Kopf zurückkehren
        // The move is started without awaiting, so the setter returns at once and any outcome
        // arrives through the parent.
        _ = _eltern.VerschiebeAsync(Mitglied, ziel);
    }

    public string Name => Mitglied.Name;
    public string? AvatarUrl => Mitglied.AvatarUrl;
    public Schmuck Schmuck => Mitglied.Schmuck;
    public string DabeiSeit => Uebersetzung.Text("dabei seit {0:dd.MM.yyyy}", Mitglied.DabeiSeit);
    public bool Verschiebbar => !Mitglied.IstInhaber && ImRang && Ziele.Count > 0 && _eltern.DarfVerschieben;

    /// <summary>Die Führerscheine, die jemand mit Rechnungen verlängern darf. Wer es nicht darf, zahlt auch keine Rechnung aus und sieht sie nicht.</summary>
    public IReadOnlyList<Fuehrerscheinzahlung> Faellige { get; }

    /// <summary>Die Tankkarte sieht nur, wer Löhne verwalten darf.</summary>
    public bool ZeigeTankkarte => Mitglied.Tankkarte.HasValue && _eltern.DarfLoehne;
    public string Tankkartenhinweis => Tankkartenregeln.Hinweis;

    public bool Tankkarte
    {
        get => Mitglied.Tankkarte == true;
        set
        {
            // Setting the current value again does nothing; a real change goes to the parent
            // unawaited, and the getter keeps reading the member's stored value until that value
            // changes.
            if (value == Tankkarte) return;
            _ = _eltern.SetzeTankkarteAsync(this, value);
        }
    }

    /// <summary>Bezahlt eine fällige Rechnung für den genannten Schein.</summary>
    public Task ZahleFuehrerscheinAsync(Fuehrerschein schein) => _eltern.ZahleFuehrerscheinAsync(this, schein);

    /// <summary>Niemand entlässt sich selbst, und der Inhaber wird nicht entlassen.</summary>
    public bool Entlassbar => !Mitglied.IstInhaber && ImRang && _eltern.DarfEntlassen && Mitglied.UserId != _eltern.IchSelbst;
}
