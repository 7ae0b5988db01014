/*
 * Builds a survey form in which each question becomes a row holding either a star rating or a
 * free-text answer. The form view model gathers every row's value into one answer and checks it
 * locally with the survey rules. Only then does it post the answer through the API client. While
 * the call runs, Sendet is true, which turns KannSenden off and blocks a second submit. Problems
 * show up in Fehler, and Gesendet fires on success and also when the server reports the survey as
 * already answered.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>Eine Frage der Umfrage als Zeile im Fenster.</summary>
public sealed partial class Umfragefragezeile : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Sternetext))]
    private int _sterne;

    public Umfragefragezeile(Umfragefrage frage)
    {
        Frage = frage;
    }

    public Umfragefrage Frage { get; }
    public string Text => Frage.Text;
    public bool IstSterne => Frage.IstSterne;
    public bool IstFreitext => !Frage.IstSterne;

    /// <summary>
    /// Zero means no star has been chosen yet, and every row starts at zero.
    /// </summary>
    public string Sternetext => Sterne == 0
        ? "noch keine Auswahl"
        : $"{Sterne} von 5";

    [ObservableProperty]
    private string _antwort = "";

    [RelayCommand]
    private void WaehleSterne(string wert)
    {
        // The view passes the command parameter as a string, so "4" sets Sterne to 4, while text
        // that is not a number leaves the rating as it is; the range is not checked here.
        if (int.TryParse(wert, out var stern))
        {
            Sterne = stern;
        }
    }

    /// <summary>
    /// Only the field that matches the question kind is filled and the other stays null; free text
    /// is trimmed, so an answer of only spaces becomes empty.
    /// </summary>
    public Umfragewert Wert => new(
        Frage.Id,
        IstSterne ? Sterne : null,
        IstFreitext ? Antwort.Trim() : null);
}

/// <summary>Der Fragebogen: die Sterne antippen, den Satz schreiben, abschicken.</summary>
public sealed partial class UmfragefensterViewModel : ObservableObject
{
    private readonly ApiClient _api;
    private readonly Umfrage _umfrage;

    public UmfragefensterViewModel(ApiClient api, Umfrage umfrage)
    {
        _api = api;
        _umfrage = umfrage;
        // Rows are built once and in the survey's question order, so the answer array sent later
        // follows that same order.
        Fragen = umfrage.Fragen.Select(frage => new Umfragefragezeile(frage)).ToList();
    }

    public event Action? Gesendet;

    public string Titel => _umfrage.Titel;
    public string Einleitung => _umfrage.Einleitung;
    public bool ZeigeEinleitung => _umfrage.Einleitung.Length > 0;
    public System.Collections.Generic.IReadOnlyList<Umfragefragezeile> Fragen { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeFehler))]
    private string _fehler = "";

    public bool ZeigeFehler => Fehler.Length > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannSenden))]
    private bool _sendet;

    public bool KannSenden => !Sendet;

    [RelayCommand]
    private async Task SendenAsync()
    {
        // Clearing the old error first keeps stale text from staying on screen after a retry that
        // works.
        Fehler = "";
        var antwort = new Umfrageantwortwunsch(Fragen.Select(frage => frage.Wert).ToArray());
        // Validation runs before any network call, and a non-null result stops the send with a
        // readable message.
        var fehler = Umfrageregeln.PruefeAntwort(_umfrage, antwort);
        if (fehler is not null)
        {
            Fehler = Umfrageregeln.Fehlertext(fehler);
            return;
        }
        Sendet = true;
        try
        {
            await _api.UmfrageBeantwortenAsync(_umfrage.Id, antwort);
            Gesendet?.Invoke();
        }
        catch (ApiException exc) when (exc.Code == "schon_beantwortet")
        {
            Gesendet?.Invoke();
        }
        catch (ApiException)
        {
            Fehler = "Das Senden hat gerade nicht geklappt. Versuch es gleich noch einmal.";
        }
        finally
        {
            // Resetting this in finally enables sending again after every outcome, even when an
            // exception other than ApiException leaves the method.
            Sendet = false;
        }
    }
}
