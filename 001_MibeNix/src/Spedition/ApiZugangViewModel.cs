/*
 * Manages the company's public API key for the view. On construction it subscribes to session
 * changes and starts loading the key status, but only an owner session actually triggers the
 * request. Creating and revoking go through a two-step confirmation held in FrageErsetzen and
 * FrageWiderruf: the first command call only raises the question, and the second performs the
 * request. Every request clears Fehler, sets Laedt while it runs and turns exceptions into display
 * text through Klartext. The plaintext key lives only in NeuerSchluessel until it is hidden,
 * revoked or Verlasse runs, which also removes the session handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Zugang;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>
/// Der Öffentliche API-Zugang: zeigt den Stand, meldet einen neuen Zugang an, ersetzt oder nimmt
/// ihn wieder weg, und bietet das Kopieren an – der Schlüssel steht nur in diesem einen Augenblick.
/// Der Zugang gilt für die ganze Spedition, darum verwaltet ihn nur die Geschäftsführung.
/// </summary>
public sealed partial class ApiZugangViewModel : ObservableObject, ISeitenabschied
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly IZwischenablage _ablage;

    [ObservableProperty] private bool _laedt;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeMeldung))] private string _meldung = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeFehler))] private string _fehler = "";

    // Was der Stamm über den Zugang weiß.
    [ObservableProperty,
        NotifyPropertyChangedFor(nameof(Vorhanden)),
        NotifyPropertyChangedFor(nameof(KeinZugang)),
        NotifyPropertyChangedFor(nameof(Paketzeile)),
        NotifyPropertyChangedFor(nameof(Endungszeile)),
        NotifyPropertyChangedFor(nameof(Erstellzeile)),
        NotifyPropertyChangedFor(nameof(Nutzungszeile)),
        NotifyPropertyChangedFor(nameof(Erzeugentitel))]
    private Zugangsstand _stand = new(false, 0, "", null, null);

    // Die Auswahl der Tabelle: Webseite ist die unschädliche Voreinstellung.
    [ObservableProperty,
        NotifyPropertyChangedFor(nameof(IstWebseite)),
        NotifyPropertyChangedFor(nameof(IstVollzugriff))]
    private int _gewaehltesPaket = (int)Apipaket.Webseite;

    /// <summary>Der eben erzeugte Schlüssel im Klartext – danach nie wieder.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeNeuenSchluessel))]
    private string _neuerSchluessel = "";

    public ApiZugangViewModel(ApiClient api, SessionState sitzung, IZwischenablage ablage)
    {
        _api = api;
        _sitzung = sitzung;
        _ablage = ablage;
        // This subscription is paired with the removal in Verlasse. Until that runs, the session's
        // event holds a reference to this instance and keeps raising DarfVerwalten on it.
        _sitzung.Changed += MeldeRechte;
        // The constructor starts the load without waiting for it. LadeAsync catches exceptions
        // from the request into Fehler, so a failed load shows up as text.
        _ = LadeAsync();
    }

    /// <summary>Beim Verlassen den erzeugten Schlüssel aus dem Speicher nehmen.</summary>
    public void Verlasse()
    {
        NeuerSchluessel = "";
        _sitzung.Changed -= MeldeRechte;
    }

    /// <summary>Nur die Geschäftsführung legt den Zugang an oder nimmt ihn weg.</summary>
    public bool DarfVerwalten => _sitzung.User?.IsOwner ?? false;

    /// <summary>Das Recht ändert sich mit dem Login, die Seite wird nachgefasst.</summary>
    private void MeldeRechte() => OnPropertyChanged(nameof(DarfVerwalten));

    /// <summary>Die Wurzel, unter der /api/v1 liegt – zeigbar, ohne dass man im Quelltext suchen muss.</summary>
    public string Basisadresse => AppConfig.ApiBaseUrl.TrimEnd('/') + "/api/v1";

    public string Kopfzeile => Uebersetzung.Text("Der Schlüssel wird bei jeder Anfrage im Kopf X-Api-Key mitgeschickt.");
    /// <summary>
    /// Each example line is built from Basisadresse. Because a trailing slash on the configured
    /// base is trimmed first, a base ending in "/" still yields a single slash before api/v1.
    /// </summary>
    public string Tourenzeile => Uebersetzung.Text("Touren: {0}/touren?seit=0&limit=50", Basisadresse);
    public string Statistikzeile => Uebersetzung.Text("Statistik: {0}/statistik?tage=30", Basisadresse);
    public string Fuhrparkzeile => Uebersetzung.Text("Fuhrpark (nur Vollzugriff): {0}/fuhrpark", Basisadresse);

    public bool ZeigeMeldung => Meldung.Length > 0;
    public bool ZeigeFehler => Fehler.Length > 0;
    public bool Vorhanden => Stand.Vorhanden;
    public bool KeinZugang => !Stand.Vorhanden;

    public string Paketzeile => Uebersetzung.Text("Paket {0}: {1}", Apipaketregeln.Name(Stand.Paket), Apipaketregeln.Inhalt(Stand.Paket));
    public string Endungszeile => Uebersetzung.Text("Der Schlüssel endet auf {0}.", Stand.Endung);
    /// <summary>
    /// ErstelltAm is nullable, so a status without a creation time shows an empty line. The stored
    /// time is converted to local time before formatting.
    /// </summary>
    public string Erstellzeile => Stand.ErstelltAm is { } am
        ? Uebersetzung.Text("Erzeugt am {0:dd.MM.yyyy HH:mm}.", am.ToLocalTime())
        : "";
    /// <summary>
    /// A missing last-use time is shown as never used rather than as an empty line.
    /// </summary>
    public string Nutzungszeile => Stand.ZuletztBenutztAm is { } am
        ? Uebersetzung.Text("Zuletzt benutzt am {0:dd.MM.yyyy HH:mm}.", am.ToLocalTime())
        : Uebersetzung.Text("Noch nie benutzt.");

    /// <summary>
    /// IstWebseite and IstVollzugriff act as a radio pair over GewaehltesPaket. Setting one to true
    /// selects its package, while setting false is ignored, so unchecking the other button cannot
    /// clear the choice. Change notifications for both come from GewaehltesPaket.
    /// </summary>
    public bool IstWebseite
    {
        get => GewaehltesPaket == (int)Apipaket.Webseite;
        set { if (value) GewaehltesPaket = (int)Apipaket.Webseite; }
    }

    public bool IstVollzugriff
    {
        get => GewaehltesPaket == (int)Apipaket.Vollzugriff;
        set { if (value) GewaehltesPaket = (int)Apipaket.Vollzugriff; }
    }

    public bool ZeigeNeuenSchluessel => NeuerSchluessel.Length > 0;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KeineFrageErsetzen))]
    private bool _frageErsetzen;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KeineFrageWiderruf))]
    private bool _frageWiderruf;

    public bool KeineFrageErsetzen => !FrageErsetzen;
    public bool KeineFrageWiderruf => !FrageWiderruf;
    public string Erzeugentitel => Stand.Vorhanden
        ? Uebersetzung.Text("Neuen Schlüssel erzeugen")
        : Uebersetzung.Text("Schlüssel erzeugen");

    [RelayCommand]
    private async Task LadeAsync()
    {
        // Non-owners get no request at all, so Stand keeps its empty initial value and the page
        // shows no key.
        if (!DarfVerwalten)
            return;
        Laedt = true;
        Fehler = "";
        try
        {
            Stand = await _api.ZugangsstandAsync();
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
    private async Task ErzeugeAsync()
    {
        // Vorhanden heißt: der alte Schlüssel hört auf. Das fragt der Spediteur zuerst ab.
        if (Stand.Vorhanden && !FrageErsetzen) { FrageErsetzen = true; return; }
        // Reaching this line means either no key exists or the replacement was confirmed on a
        // second call. The question is reset before the request, so after a failure the user must
        // confirm again.
        FrageErsetzen = false;
        Laedt = true;
        Fehler = "";
        Meldung = "";
        try
        {
            // The chosen package is sent as its int value. The result carries both the new status
            // and the plaintext key; storing both lets the view show the new ending and the
            // copyable key together.
            var ergebnis = await _api.ZugangErzeugenAsync(new Zugangswunsch(GewaehltesPaket));
            Stand = ergebnis.Stand;
            NeuerSchluessel = ergebnis.Schluessel;
            Meldung = Uebersetzung.Text(
                "Der Schlüssel steht nur jetzt da. Kopiere ihn und gib ihn sicher weiter.");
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
    private void BrichErsetzenAb() => FrageErsetzen = false;

    [RelayCommand]
    private async Task WiderrufeAsync()
    {
        // Unlike creation, revoking always asks first, whether or not a key is shown as present.
        if (!FrageWiderruf) { FrageWiderruf = true; return; }
        FrageWiderruf = false;
        Laedt = true;
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.ZugangWiderrufenAsync();
            // The status is reset locally to the same empty value used initially instead of being
            // reloaded. Any key still on screen is dropped because it no longer works.
            Stand = new Zugangsstand(false, 0, "", null, null);
            NeuerSchluessel = "";
            Meldung = Uebersetzung.Text("Der Schlüssel ist widerrufen. Er funktioniert nicht mehr.");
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
    private void BrichWiderrufAb() => FrageWiderruf = false;

    [RelayCommand]
    private void KopiereSchluessel()
    {
        // With no key on screen there is nothing to copy, and no message is set.
        if (NeuerSchluessel.Length == 0)
            return;
        _ablage.Kopiere(NeuerSchluessel);
        Meldung = Uebersetzung.Text("Der Schlüssel liegt in der Zwischenablage.");
    }

    [RelayCommand]
    private void VerbirgSchluessel()
    {
        NeuerSchluessel = "";
        Meldung = "";
    }

    /// <summary>
    /// Known ApiException codes map to fixed texts. Any other ApiException code shows the
    /// exception's own message, and every other exception shows a generic retry hint.
    /// </summary>
    private static string Klartext(Exception ex)
    {
        if (ex is ApiException a)
            return a.Code switch
            {
                "no_company" => Uebersetzung.Text("Du gehörst zu keiner Spedition."),
                "forbidden" => Uebersetzung.Text("Den API-Zugang verwaltet nur die Geschäftsführung."),
                "paket_ungueltig" => Uebersetzung.Text("Dieses Paket gibt es nicht."),
                _ => a.Message
            };
        return Uebersetzung.Text("Das hat nicht geklappt. Versuch es gleich noch einmal.");
    }
}
