/*
 * Contracts for the profile page. An adapter handles environment checks, previews, channel
 * switching and telemetry reports, a store holds the settings as mostly read-write properties, and
 * a UI adapter runs dialogs. Enums name pages, file kinds, tabs and a filter.
 */
namespace MibeNix.Profil;

public enum Einstellungsbereich { Allgemein, Spielverbindung, Ansagen, Hintergrundbild, IngameOverlay, AntiAfk }

public interface IProfilanschluss
{
    bool LaeuftInDerBeta { get; }
    /// <summary>
    /// Both checks give only a yes or no, so a caller can report acceptance or rejection but not a
    /// reason.
    /// </summary>
    bool SpielordnerTaugt(string ordner);
    bool BildTaugt(string pfad);
    string Tastenname(MibeNix.Contracts.Telemetrie.Tastenkuerzel kuerzel);
    IReadOnlyList<string> Bildschirmauswahl();
    /// <summary>
    /// These two convert between a screen index and its display name. IProfileinstellungen stores
    /// only the index.
    /// </summary>
    string Bildschirmname(int nummer);
    int Bildschirmnummer(string name);

    void ZeigeOverlayprobe();
    void VerbirgOverlay();
    void OeffneFahrtoverlaykonfiguration();
    void AnsageProbe(string text);
    void AnsageStumm();
    Task<bool> WechsleKanalAsync(bool nachBeta);
    Task<string> BerichteTelemetrieAsync();
    void MerkeTruckersMp(string launcher);
}

public interface IProfileinstellungen
{
    bool AnsagenAn { get; set; }
    int Ansagestimmenummer { get; set; }
    int Ansagelautstaerke { get; set; }
    bool DiscordAn { get; set; }
    bool AntiAfkAn { get; set; }
    bool AntiAfkNurImStand { get; set; }
    bool AntiAfkTonAn { get; set; }
    int AntiAfkTaktMinuten { get; set; }
    MibeNix.Contracts.Telemetrie.Tastenkuerzel AntiAfkKuerzel { get; set; }
    string AntiAfkText { get; set; }
    bool AntiAfkAuchImHintergrund { get; set; }

    int Bildschirmnummer { get; set; }
    int Einblendplatznummer { get; set; }
    /// <summary>
    /// Has no setter. On this interface it changes only through NimmHintergrundDirekt,
    /// VergissHintergrund or UebernimmHintergrund, and UebernimmHintergrund also returns a string.
    /// </summary>
    string Hintergrundbild { get; }
    void NimmHintergrundDirekt(string quelle);
    void VergissHintergrund();
    double Hintergrunddeckung { get; set; }
    bool Eventdeko { get; set; }
    bool ImHintergrundWeiterlaufen { get; set; }

    bool MitWindowsStarten { get; set; }
    bool Vorabversionen { get; set; }
    string SpielordnerAts { get; set; }
    /// <summary>
    /// Read-only here. The launcher path is passed in through IProfilanschluss.MerkeTruckersMp
    /// instead.
    /// </summary>
    string TruckersMpLauncher { get; }
    int Schriftgroesse { get; set; }
    string Spielordner { get; set; }

    string UebernimmHintergrund(string quelle);
}

public interface IProfiloberflaeche
{
    void Kopiere(string text);
    void Oeffne(string adresse);
    Task<string> WaehleDateiAsync(Profildatei art);
    Task<string> WaehleOrdnerAsync(string titel);
    /// <summary>
    /// Default parameter values must be compile-time constants, so Shopregeln.Widerrufshinweis has
    /// to stay a const for this signature to compile.
    /// </summary>
    Task<Zustimmung> FrageZustimmungAsync(string titel, string text, string haken, string detailTitel = "Dein Widerrufsrecht", string detailText = MibeNix.Contracts.Companies.Shopregeln.Widerrufshinweis, bool zeigeDetaillink = true);
    Task<MibeNix.Contracts.Companies.Rechnungsdaten> FrageRechnungsdatenAsync(string steamId);
    Task ZeigeGlueckwunschAsync(string titel, string text);
    /// <summary>
    /// The search callback receives the query text and a CancellationToken and returns candidate
    /// recipients.
    /// </summary>
    Task<MibeNix.Contracts.Companies.Shopempfaenger> FrageGeschenkempfaengerAsync(string produkt, Func<string, CancellationToken, Task<IReadOnlyList<MibeNix.Contracts.Companies.Shopempfaenger>>> suche);
}

/// <summary>
/// Start and Post share the values of Uebersicht and Postfach, so comparisons treat them as equal,
/// and a switch cannot list both names of a pair as separate cases.
/// </summary>
public enum Profilbereich { Konto, Einstellungen, Postfach, Ticket, OpenBeta, Shop, Uebersicht, Start = Uebersicht, Post = Postfach }

/// <summary>
/// Bild and HintergrundBild are aliases with the same values as Bildschirmfoto and Hintergrund.
/// </summary>
public enum Profildatei { Bildschirmfoto, Hintergrund, TruckersMp, Bild = Bildschirmfoto, HintergrundBild = Hintergrund }

public enum Profilteil { Uebersicht, Fahrstil, Papiere, Konto, Profil = Uebersicht }

public enum Schmuckfilter { Alles, Meins, Offen }
