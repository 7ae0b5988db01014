/*
 * Wraps one Auffaellig case for display. The constructor fixes the owner flag, the combined reason
 * list and the note draft, and every other property is recomputed from Fall on each read.
 * Threshold reasons from Auffaelligkeitsregeln come first and bot reasons follow, so Rotzahl,
 * Schwere and the state colours all depend on that one list. Notizentwurf is the only editable
 * state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.ViewModels;

/// <summary>Eine Fahrt im Fahrtenregler. Zeigt die Zahlen, nicht bloß die Meinung.</summary>
public sealed partial class Auffaelligkarte : ObservableObject
{
    [ObservableProperty]
    private bool _gewaehlt;

    /// <summary>
    /// Changes here also raise NotizGeaendert, because that property reads this draft.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NotizGeaendert))]
    private string _notizentwurf;

    /// <summary>
    /// A Spiel value of 1 shows dollars; any other value shows euros.
    /// </summary>
    private string Waehrung => Fall.Spiel == 1 ? "$" : "€";

    /// <summary>So weit der Tempobalken gefüllt wird; gedeckelt, damit der Balken rechts nicht überläuft.</summary>
    public double TempoAnteil => Math.Clamp(Fall.Tempo / 320.0, 0, 1);


    /// <summary>
    /// Taken from the shared rule class, so the bar, the text and the red threshold all use the
    /// same per-km figure.
    /// </summary>
    private decimal ErloesJeKm => Auffaelligkeitsregeln.ErloesJeKm(Fall.Erloes, Fall.StreckeKm);

    /// <summary>So weit der Ertragbalken gefüllt wird; gedeckelt, damit der Balken rechts nicht überläuft.</summary>
    public double ErloesAnteil => Math.Clamp((double)ErloesJeKm / 30_000.0, 0, 1);

    /// <summary>
    /// Without a planned distance (0 or less) the factor is a neutral 1.0. For example, 600 of 200
    /// km gives 3.0, and StreckeAnteil becomes 0.75.
    /// </summary>
    private double Streckenfaktor => Fall.GeplantKm > 0 ? Fall.StreckeKm / Fall.GeplantKm : 1.0;

    /// <summary>So weit der Streckenbalken gefüllt wird; gedeckelt, damit der Balken rechts nicht überläuft.</summary>
    public double StreckeAnteil => Math.Clamp(Streckenfaktor / 4.0, 0, 1);


    /// <summary>
    /// Leading and trailing whitespace is ignored, so padding alone does not count as an unsaved
    /// edit.
    /// </summary>
    public bool NotizGeaendert => Notizentwurf.Trim() != Fall.Notiz.Trim();

    public bool IstMeiner { get; }
    public bool NichtMeiner => !IstMeiner;
    public bool HatBearbeiter => Fall.BearbeiterId > 0;

    public Auffaelligkarte(Auffaellig fall, int ich = 0)
    {
        Fall = fall;
        // An unassigned case has BearbeiterId 0 and ich defaults to 0; the positive check keeps
        // such a case from counting as the caller's own.
        IstMeiner = fall.BearbeiterId > 0 && fall.BearbeiterId == ich;

        var gruende = new List<Auffaelliggrund>();
        // Rot und Gelb kommen aus den Schwellen.
        gruende.AddRange(Auffaelligkeitsregeln.Gruende(fall.StreckeKm, fall.GeplantKm, fall.Minuten, fall.Tempo));
        // Bot reasons are appended after the threshold reasons, so Papierkorbgrund prefers a
        // threshold reason whenever one exists.
        gruende.AddRange(fall.BotGruende.Select(g => new Auffaelliggrund(false, "Bot-Verdacht", g)));
        Gruende = gruende.AsReadOnly();

        // The backing field is set directly, so no change notification fires during construction.
        _notizentwurf = fall.Notiz;
    }

    public string Bearbeitertext => HatBearbeiter ? $"Übernommen von {Fall.Bearbeiter}" : "Niemand hat den Fall";

    /// <summary>
    /// One red reason outweighs any bot score below 1000. For example, 1 red with 40 points gives
    /// 1040, which ranks above 0 red with 90 points.
    /// </summary>
    public int Schwere => Rotzahl * 1000 + Fall.BotPunkte;

    public Auffaellig Fall { get; }
    public int Id => Fall.Id;
    public int UserId => Fall.UserId;
    public string Fahrer => Fall.Fahrer;

    public IReadOnlyList<Auffaelliggrund> Gruende { get; }
    public int Rotzahl => Gruende.Count(grund => grund.Rot);
    public bool IstRot => Rotzahl > 0;

    public bool IstOffen => Fall.Stand == Auffaelligstand.Offen;
    public bool IstErledigt => !IstOffen;
    public bool IstPapierkorb => Fall.Stand == Auffaelligstand.Papierkorb;

    public string Etikett => $"FAHRT {Fall.Id} · {Fall.GestartetOrt:dd.MM. HH:mm}";
    public string Strecke => Fall.Von.Length + Fall.Nach.Length > 0
        ? $"{Fall.Von} nach {Fall.Nach}"
        : "Strecke unbekannt";
    public string Fahrerzeile => $"{Fall.Fahrer} · {(Fall.Spedition is { Length: > 0 } s ? s : "ohne Spedition")}";

    public bool HatBot => Fall.BotGruende.Count > 0;
    /// <summary>
    /// A score of 60 or more is strong; anything lower counts as yellow.
    /// </summary>
    public bool BotStark => Fall.BotPunkte >= 60;
    public bool BotGelb => !BotStark;
    public string Bottext => $"Bot-Verdacht · {Fall.BotPunkte} Punkte";

    public bool ZeigeGesperrt => Fall.Gesperrt;
    /// <summary>
    /// Blocked takes precedence, so at most one of the two badges shows.
    /// </summary>
    public bool ZeigeVerwarnt => !Fall.Gesperrt && Fall.Verwarnt;

    /// <summary>
    /// Open cases reach the default branch and are split by whether any red reason exists.
    /// </summary>
    public string Standtext => Fall.Stand switch
    {
        Auffaelligstand.Ok => "in Ordnung",
        Auffaelligstand.Papierkorb => "Papierkorb",
        _ => IstRot ? "sehr wahrscheinlich nicht echt" : "ansehen",
    };

    public bool StandGruen => Fall.Stand == Auffaelligstand.Ok;
    public bool StandRot => IstPapierkorb || (IstOffen && IstRot);
    public bool StandGelb => IstOffen && !IstRot;

    /// <summary>
    /// For example, at 160 km/h the speed is yellow and the bar is half full (160/320).
    /// </summary>
    public bool TempoRot => Fall.Tempo > 300;
    public bool TempoGelb => !TempoRot && Fall.Tempo > 140;
    public bool TempoGruen => !TempoRot && !TempoGelb;

    public string Tempotext => $"{Fall.Tempo} km/h";

    public bool ErloesRot => ErloesJeKm > 500m;
    public bool ErloesGruen => !ErloesRot;

    public string Erloestext => $"{ErloesJeKm:N0} {Waehrung}";

    public bool StreckeGelb => Auffaelligkeitsregeln.StreckePasstNicht(Fall.StreckeKm, Fall.GeplantKm);
    public bool StreckeGruen => !StreckeGelb;

    public string Streckentext => $"{Fall.StreckeKm:N0} von {Fall.GeplantKm:N0} km";

    /// <summary>Was sonst anfällt, sonst entscheidet eine Zahl allein.</summary>
    public string Normalsatz => Fall.Fahrten30 > 0
        ? $"Sonst fährt {Fall.Fahrer} im Schnitt {Fall.NormalTempo} km/h Spitze"
            + $" und bekommt {Fall.NormalErloesJeKm:N0} {Waehrung} je km."
        : $"{Fall.Fahrer} hat in den letzten 30 Tagen sonst nichts abgeliefert.";

    public bool HatFrueher => Fall.Frueher.Count > 0;
    public string Fruehertext => "Früher: " + string.Join("; ", Fall.Frueher);

    public bool HatVerlauf => Fall.Verlauf.Count > 0;
    public string Verlaufzeile => string.Join(" · ", Fall.Verlauf);

    public string Papierkorbgrund => Gruende.Count > 0 ? Gruende[0].Titel : "";
}
