/*
 * Carries one request as init-only data and derives everything views show from it; a request can
 * be for a user name, a company name, a company logo or an academy result. Check state comes from
 * Antragspruefung, and display text comes from Antragsanzeige and Antragsregeln. No derived value
 * is cached, so every read recomputes, and Pruefpunkte, Ampel and the Ist flags each rerun the
 * whole check. Eingereicht and Entschieden are read as UTC whatever their Kind and converted to
 * local time. The time-based texts read the clock at the moment they are accessed.
 */
using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Antrag auf einen neuen Spedition- oder Benutzernamen.
/// A request for a new company or user name.
/// </summary>
public sealed class Namensantrag
{
    public string Antragsteller { get; init; } = "";
    public int UserId { get; init; }
    public int? CompanyId { get; init; }
    public string? Firma { get; init; }
    public Antragsart Art { get; init; }
    public string AlterName { get; init; } = "";
    public string NeuerName { get; init; } = "";
    public Antragszustand Zustand { get; init; }
    public string? Grund { get; init; }
    public DateTime Eingereicht { get; init; }
    public DateTime? Entschieden { get; init; }
    public string? EntschiedenVon { get; init; }
    public string Artlangname => Art switch
    {
        Antragsart.Speditionsname => "Speditionsname",
        Antragsart.Speditionslogo => "Speditionslogo",
        Antragsart.Academy => "Driver Academy",
        _ => "Benutzername",
    };
    public string Artetikett => Artlangname.ToUpperInvariant();
    /// <summary>
    /// Logo and academy requests are not name requests, so they skip the name checks and cannot be
    /// undone.
    /// </summary>
    public bool IstNamensantrag => Art is Antragsart.Benutzer or Antragsart.Speditionsname;
    public string Bildtitel => IstLogo ? "Neues Logo für " + AlterName : Ueberschrift;
    public string Listenzeile => Artlangname + " · " + Antragsteller;
    /// <summary>
    /// Relative to local now: a request submitted today shows "heute 14:05", one from the day
    /// before shows "gestern 14:05", and anything older shows the full date.
    /// </summary>
    public string Zeitpunkt => Antragsanzeige.Zeitpunkt(EingereichtOrt, DateTime.Now);
    /// <summary>
    /// A null or empty Firma is shown as "ohne Spedition".
    /// </summary>
    public string Detailzeile => $"{Antragsteller} · {(string.IsNullOrEmpty(Firma) ? "ohne Spedition" : Firma)} · {Zeitpunkt}";
    public IReadOnlyList<Antragspruefpunkt> Pruefpunkte => Antragspruefung.Fuer(this);
    /// <summary>
    /// Each read rebuilds the point list, and IstPasst, IstPruefen and IstProblem each do so again.
    /// </summary>
    public Pruefstufe Ampel => Antragspruefung.Ampel(Pruefpunkte);
    public bool IstPasst => Ampel == Pruefstufe.Gut;
    public bool IstPruefen => Ampel == Pruefstufe.Warnung;
    public bool IstProblem => Ampel == Pruefstufe.Schlecht;
    public string Ampeltext => Ampel switch
    {
        Pruefstufe.Schlecht => "Problem",
        Pruefstufe.Warnung => "prüfen",
        _ => "passt",
    };
    public bool IstAngenommen => Zustand == Antragszustand.Angenommen;
    public bool IstAbgelehnt => Zustand == Antragszustand.Abgelehnt;
    public bool IstErledigt => !IstOffen;
    public string Zustandsklein => Zustandsname.ToLowerInvariant();
    /// <summary>
    /// For a decided request exactly one of these two is true; while the request is open both are
    /// false.
    /// </summary>
    public bool KannRueckgaengig => !IstOffen && IstNamensantrag;
    public bool OhneRueckgaengig => !IstOffen && !IstNamensantrag;
    /// <summary>
    /// Both of these are false for any request that is not a logo.
    /// </summary>
    public bool HatAltesLogo => IstLogo && !string.IsNullOrWhiteSpace(AltesLogo);
    public bool OhneAltesLogo => IstLogo && !HatAltesLogo;
    public string Verlaufstext => IstLogo ? "Logo gewechselt" : (IstAcademy ? Ueberschrift : AlterName + " → " + NeuerName);
    /// <summary>
    /// Uses the decision time when it is set and otherwise the submission time.
    /// </summary>
    public string Verlaufszeit => Antragsanzeige.Zeitpunkt(DateTime.SpecifyKind(Entschieden ?? Eingereicht, DateTimeKind.Utc).ToLocalTime(), DateTime.Now);
    public string Grundhinweis => Antragsteller + " bekommt den Grund als Nachricht in der App.";
    public IReadOnlyList<string> FertigeGruende => Antragsregeln.FertigeGruende(Art);
    /// <summary>
    /// Differs from Entscheidungszeile only in the separator before Grund, ": " here and ", Grund:
    /// " there; both are empty while the request is open.
    /// </summary>
    public string Entscheidungssatz =>
        IstOffen ? "" : Zustandsname + (string.IsNullOrEmpty(EntschiedenVon) ? "" : " von " + EntschiedenVon) +
        (string.IsNullOrEmpty(Grund) ? "" : ": " + Grund);
    public string Artname => Art switch
    {
        Antragsart.Speditionsname => "Spedition",
        Antragsart.Speditionslogo => "Logo",
        Antragsart.Academy => "Academy",
        _ => "Benutzer",
    };

    public bool IstLogo => Art == Antragsart.Speditionslogo;
    public bool IstAcademy => Art == Antragsart.Academy;
    /// <summary>
    /// This is true for academy requests too, so they also get a LogoUrl built from NeuerName.
    /// </summary>
    public bool HatBild => IstLogo || IstAcademy;

    /// <summary>Die Adresse der beantragten Grafik unter dem Firmennamen, oder nichts bei einem Namen.</summary>
    public string? LogoUrl => HatBild ? Logoregeln.Adresse(NeuerName) : null;

    public string Zustandsname => Zustand switch
    {
        Antragszustand.Angenommen => "Angenommen",
        Antragszustand.Abgelehnt => "Abgelehnt",
        _ => "Offen",
    };

    public bool IstOffen => Zustand == Antragszustand.Offen;

    /// <summary>Was die kleine Kachel zeigt: wo der Antrag steht, nicht der Name.</summary>
    public string Schildtext => Antragsanzeige.Schildtext(this);

    /// <summary>Welche Farbe die Kachel hat: offen, angenommen oder abgelehnt.</summary>
    public string Schildart => Antragsanzeige.Schildart(this);

    /// <summary>Die lange Zeile unter dem Antrag, mit Datum statt der ungefaehren Angabe.</summary>
    public string Zeile => Antragsanzeige.Zeile(this, DateTime.UtcNow);

    /// <summary>
    /// Zusatz packs game and category: a tens digit of 1 means ATS, anything else ETS2, and the
    /// ones digit is the category. So 13 gives "ATS, Kategorie 3" and 23 gives "ETS2, Kategorie 3",
    /// while a null Zusatz gives ETS2 with an empty category.
    /// </summary>
    public string Ueberschrift => IstLogo ? AlterName + ": neues Logo" : IstAcademy ? Antragsteller + ": Driver Academy "
            + (Zusatz is { } zahl && zahl / 10 == 1 ? "ATS" : "ETS2") + ", Kategorie " + (Zusatz % 10) : AlterName + " → " + NeuerName;

    public DateTime EingereichtOrt => DateTime.SpecifyKind(Eingereicht, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// A user request shows the numeric UserId; every other type shows its type name and who asked.
    /// </summary>
    public string Untertitel => Art == Antragsart.Benutzer
        ? $"Benutzer · Nummer {UserId}"
        : Artname + " · beantragt von " + Antragsteller;

    public int Id { get; init; }

    public int? Zusatz { get; init; }

    // Das Logo, das der Spedition vorher gehoert hat.
    public string? AltesLogo { get; init; }

    // Ob der verlangte Name schon von einer anderen Spedition oder einem anderen Antrag benutzt wird.
    public bool NameVergeben { get; init; }

    // Wie oft dieser Name in den letzten dreissig Tagen schon geaendert wurde.
    public int Aenderungen { get; init; }

    public string Entscheidungszeile =>
        Zustand == Antragszustand.Offen ? "" : Zustandsname + (string.IsNullOrEmpty(EntschiedenVon) ? "" : " von " + EntschiedenVon)
            + (string.IsNullOrEmpty(Grund) ? "" : ", Grund: " + Grund);
}
