/*
 * Drives the key part of product maintenance: checking an unlock key, creating gift keys and
 * keeping the list of gift keys. A check cleans up the input, rejects anything that is not 16
 * characters once hyphens are removed, and asks the server. The resulting verdict becomes Urteil
 * and is put at the front of a short history. Creating a gift key is offered only to roles allowed
 * by Overlayaboregeln; the wish is validated locally first, and the server's new key goes to the
 * front of Geschenke and becomes Neu. Server errors are passed to the error callback and successes
 * to the message callback.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>Der Schlüsselteil der Produktpflege: den Freischalt-Schlüssel prüfen lassen
/// und die Antwort für den Nutzer kopieren, Geschenk-Schlüssel erzeugen lassen und ihre
/// Liste pflegen.</summary>
public sealed partial class Produktschluesselteil : ObservableObject
{
    /// <summary>Wie viele Prüfungen <see cref="Zuletzt"/> behält.</summary>
    public const int ZuletztHoechstens = 6;

    private readonly ApiClient _api;
    private readonly IAdminoberflaeche _oberflaeche;
    /// <summary>
    /// Read afresh each time DarfErzeugen is evaluated, so the role used is the one current at that
    /// moment.
    /// </summary>
    private readonly Func<Systemrolle> _rolle;
    private readonly Action<string> _melde;
    private readonly Action<string> _fehler;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(EingabeLeer))]
    public partial string Eingabe { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatUrteil))]
    public partial Schluesselurteil? Urteil { get; set; }

    [ObservableProperty]
    public partial bool ZuletztLeer { get; set; }

    [ObservableProperty]
    public partial bool GeschenkeLeer { get; set; }

    [ObservableProperty]
    public partial Paketwahl Paket { get; set; }

    [ObservableProperty]
    public partial Anlasswahl Anlass { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(FuerLeer))]
    public partial string Fuer { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatNeu))]
    public partial Geschenkzeile? Neu { get; set; }

    public Produktschluesselteil(ApiClient api, IAdminoberflaeche oberflaeche, Func<Systemrolle> rolle,
        Action<string> melde, Action<string> fehler)
    {
        // Each package's display name is the first tuple item returned by Overlaypakete.Info.
        Pakete = [.. Enum.GetValues<OverlayPaket>()
            .Select(paket => new Paketwahl(paket, Overlaypakete.Info(paket).Item1))];
        Anlaesse = [.. Enum.GetValues<Geschenkanlass>()
            .Select(anlass => new Anlasswahl(anlass, Overlayaboregeln.Anlassname(anlass)))];
        Zuletzt = new ObservableCollection<Schluesselpruefung>();
        Geschenke = new ObservableCollection<Geschenkzeile>();
        Eingabe = "";
        ZuletztLeer = true;
        GeschenkeLeer = true;
        Fuer = "";
        _api = api;
        _oberflaeche = oberflaeche;
        _rolle = rolle;
        _melde = melde;
        _fehler = fehler;
        // Defaults to the first package and occasion, which needs both enums to have at least one
        // value; otherwise the indexing throws.
        Paket = Pakete[0];
        Anlass = Anlaesse[0];
    }

    /// <summary>Die wählbaren Pakete, in der Reihenfolge von <see cref="OverlayPaket"/>, jedes
    /// mit seinem Namen aus <see cref="Overlaypakete"/>.</summary>
    public IReadOnlyList<Paketwahl> Pakete { get; }

    /// <summary>Die wählbaren Anlässe, in der Reihenfolge von <see cref="Geschenkanlass"/>, jeder
    /// mit dem Anzeigenamen aus <see cref="Overlayaboregeln.Anlassname"/>.</summary>
    public IReadOnlyList<Anlasswahl> Anlaesse { get; }

    /// <summary>Die letzten Prüfungen, neueste zuerst.</summary>
    public ObservableCollection<Schluesselpruefung> Zuletzt { get; }

    /// <summary>Die Geschenk-Schlüssel; neu erzeugte kommen nach vorn.</summary>
    public ObservableCollection<Geschenkzeile> Geschenke { get; }

    /// <summary>Es ist nichts eingegeben.</summary>
    public bool EingabeLeer => Eingabe.Length == 0;

    /// <summary>Es steht ein Urteil des letzten Nachschlagens</summary>
    public bool HatUrteil => Urteil is not null;

    /// <summary>Für wen das Geschenk ist, ist noch leer.</summary>
    public bool FuerLeer => Fuer.Length == 0;

    /// <summary>Der Geschenk-Schlüssel dieser Sitzung ist erzeugt</summary>
    public bool HatNeu => Neu is not null;

    /// <summary>Ob die Rolle Geschenk-Schlüssel erzeugen darf.</summary>
    public bool DarfErzeugen => Overlayaboregeln.DarfGeschenkErzeugen(_rolle());

    /// <summary>Hinweistext zu den nötigen Rechten.</summary>
    public string Rechtetext => DarfErzeugen
        ? "ab Moderator"
        : "ab Moderator, du darfst das nicht";

    /// <summary>Die Geschenk-Schlüssel vom Server neu holen.</summary>
    public async Task LadeAsync()
    {
        try
        {
            // Not cancellable. If this call throws, the list is left unchanged because Clear only
            // runs after a successful fetch.
            var alle = await _api.GeschenkschluesselAsync(CancellationToken.None);
            Geschenke.Clear();
            foreach (var zeile in alle)
                Geschenke.Add(new Geschenkzeile(zeile));
            GeschenkeLeer = Geschenke.Count == 0;
        }
        catch (ApiException fehler)
        {
            _fehler(fehler.Message);
        }
    }

    [RelayCommand]
    private async Task PruefenAsync()
    {
        _fehler("");
        // Hyphens are stripped before formatting so that the user's own grouping does not matter,
        // and the formatted text is written back to the input even if it turns out invalid.
        var form = Overlayaboregeln.Schluesselform(Eingabe.Replace("-", ""));
        Eingabe = form;
        // The length is counted without hyphens, so separators added by Schluesselform do not
        // count; a 15-character key fails here without reaching the server.
        if (form.Replace("-", "").Length != 16)
        {
            _fehler("Ein Schlüssel hat 16 Zeichen.");
            return;
        }

        try
        {
            var ergebnis = await _api.OverlaySchluesselPruefenAsync(form, CancellationToken.None);
            // One timestamp is shared by the verdict and its history entry.
            var jetzt = DateTime.UtcNow;
            // The server data is kept only when the key was found; otherwise the verdict carries
            // null.
            var urteil = new Schluesselurteil(form, ergebnis.Gefunden ? ergebnis.Daten : null, jetzt);
            Urteil = urteil;
            Zuletzt.Insert(0, new Schluesselpruefung(urteil, jetzt));
            // The newest entry is inserted at the front and the excess is trimmed from the end.
            // With a limit of 6, a seventh check drops the oldest entry.
            while (Zuletzt.Count > ZuletztHoechstens)
                Zuletzt.RemoveAt(Zuletzt.Count - 1);
            ZuletztLeer = false;
        }
        catch (ApiException fehler)
        {
            _fehler(fehler.Message);
        }
    }

    [RelayCommand]
    private async Task KopiereAntwortAsync()
    {
        // Does nothing until a check has produced a verdict.
        if (Urteil is not { } urteil)
            return;
        await _oberflaeche.KopiereAsync(urteil.Antwort);
        _melde("Antwort kopiert.");
    }

    [RelayCommand(CanExecute = nameof(DarfErzeugen))]
    private async Task ErzeugenAsync()
    {
        _fehler("");
        var wunsch = new Geschenkwunsch(Paket.Paket, Fuer, Anlass.Anlass);
        // The local check sees the untrimmed recipient, while the request below sends it trimmed.
        if (Overlayaboregeln.Geschenkbeanstandung(wunsch) is { } grund)
        {
            _fehler(grund);
            return;
        }

        try
        {
            var erzeugt = await _api.GeschenkschluesselErzeugenAsync(
                new Geschenkwunsch(Paket.Paket, Fuer.Trim(), Anlass.Anlass), CancellationToken.None);
            var zeile = new Geschenkzeile(erzeugt);
            // The new key goes to the front of the list, and Neu keeps it so it can be copied. The
            // recipient field is cleared only after success, so a failed request leaves the input
            // in place.
            Geschenke.Insert(0, zeile);
            GeschenkeLeer = false;
            Neu = zeile;
            Fuer = "";
            _melde("Geschenk-Schlüssel erzeugt.");
        }
        catch (ApiException fehler)
        {
            _fehler(fehler.Message);
        }
    }

    [RelayCommand]
    private async Task KopiereNeuAsync()
    {
        // Does nothing until a gift key has been created in this session.
        if (Neu is not { } zeile)
            return;
        await _oberflaeche.KopiereAsync(zeile.Schluessel);
        _melde("Schlüssel kopiert.");
    }
}
