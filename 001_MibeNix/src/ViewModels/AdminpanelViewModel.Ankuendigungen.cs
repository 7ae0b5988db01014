/*
 * Drives the announcement part of the admin panel. It shows a list filtered into active or
 * archived entries and a four-step form whose current step, chosen kind, recipients and text
 * lengths are exposed as computed properties for binding. The two view commands only flip
 * AnkuendigungsarchivOffen, and ZeigeAnkuendigungen rebuilds Ankuendigungsliste from
 * _alleAnkuendigungen. Editing and copying both load an existing entry into the form through
 * UebernimmAnkuendigung. They differ in the mitZeiten flag and in whether
 * AnkuendigungInBearbeitung is set, which in turn picks the form title and button text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

public sealed partial class AdminpanelViewModel : ObservableObject
{
    public ObservableCollection<Ankuendigung> Ankuendigungsliste { get; } = new();

    public bool IstAnkuendigungsarchiv => AnkuendigungsarchivOffen;
    public bool IstAktiveAnkuendigungen => !AnkuendigungsarchivOffen;
    public string Ankuendigungsleertext => AnkuendigungsarchivOffen
        ? "Im Archiv liegt nichts."
        : "Gerade läuft keine Ankündigung.";

    [RelayCommand]
    private void ZeigeAktiveAnkuendigungen() => AnkuendigungsarchivOffen = false;

    [RelayCommand]
    private void ZeigeAnkuendigungsarchiv() => AnkuendigungsarchivOffen = true;

    private void ZeigeAnkuendigungen()
    {
        Ankuendigungsliste.Clear();
        // Keeps entries whose IstAktiv differs from the archive flag. With the archive closed
        // (false) only active entries pass, and with it open only inactive ones pass.
        foreach (var eintrag in _alleAnkuendigungen.Where(eintrag => eintrag.IstAktiv != AnkuendigungsarchivOffen))
        {
            Ankuendigungsliste.Add(eintrag);
        }
        // Set from the rebuilt list, so it reflects only the entries of the current view.
        AnkuendigungenLeer = Ankuendigungsliste.Count == 0;
    }

    public bool BearbeitetAnkuendigung => AnkuendigungInBearbeitung is not null;
    public string Ankuendigungsformtitel => AnkuendigungInBearbeitung is null ? "NEUE ANKÜNDIGUNG" : "ANKÜNDIGUNG BEARBEITEN";
    public string Ankuendigungsknopf => AnkuendigungInBearbeitung is null ? "Rausschicken" : "Speichern";

    /// <summary>
    /// Builds one entry per name in Ankuendigungsschrittnamen, numbered from 1. With
    /// Ankuendigungsschritt at 2, step 1 is marked done, step 2 current, and later steps neither.
    /// </summary>
    public IReadOnlyList<Ankuendigungsschritt> Ankuendigungsschritte =>
        Ankuendigungsschrittnamen.Select((name, i) =>
                new Ankuendigungsschritt(i + 1, name, i + 1 == Ankuendigungsschritt, i + 1 < Ankuendigungsschritt))
            .ToList();

    /// <summary>
    /// These flags and the back/next limits below work with exactly four steps, numbered 1 to 4.
    /// </summary>
    public bool IstAnkuendigungsschritt1 => Ankuendigungsschritt == 1;
    public bool IstAnkuendigungsschritt2 => Ankuendigungsschritt == 2;
    public bool IstAnkuendigungsschritt3 => Ankuendigungsschritt == 3;
    public bool IstAnkuendigungsschritt4 => Ankuendigungsschritt == 4;
    public bool HatAnkuendigungZurueck => Ankuendigungsschritt > 1;
    public bool HatAnkuendigungWeiter => Ankuendigungsschritt < 4;

    /// <summary>
    /// The preview shows on steps 2 and 4 only.
    /// </summary>
    public bool ZeigtAnkuendigungsvorschau => Ankuendigungsschritt is 2 or 4;

    /// <summary>
    /// Rebuilt on each read. A card is marked selected when its level equals NeueAnkuendigungStufe.
    /// </summary>
    public IReadOnlyList<Ankuendigungsartkarte> Ankuendigungsarten =>
        Ankuendigungsstufen.Alle.Select(stufe => new Ankuendigungsartkarte(stufe, stufe == NeueAnkuendigungStufe)).ToList();

    public IReadOnlyList<Ankuendigungsvorlage> Ankuendigungsvorlagen => Ankuendigungsregeln.Vorlagen;

    /// <summary>Die festen Zeiträume; null Tage lassen das Ende offen ("bis auf Weiteres", Ankuendigungsregeln.Ende).</summary>
    public IReadOnlyList<Ankuendigungsdauer> Ankuendigungsdauern { get; } =
        [new("1 Tag", 1), new("3 Tage", 3), new("1 Woche", 7), new("Bis auf Weiteres", 0)];

    public bool IstAnkuendigungFuerSpedition => Ankuendigungsempfaengerart == "firma";

    /// <summary>
    /// The keys alle, beta and firma are compared with Ankuendigungsempfaengerart to mark the
    /// selected card. "firma" is also the value IstAnkuendigungFuerSpedition tests.
    /// </summary>
    public IReadOnlyList<Ankuendigungsempfaengerkarte> Ankuendigungsempfaengerkarten => new[]
    {
        new Ankuendigungsempfaengerkarte("alle", "Alle Fahrer",
            $"{Ankuendigungsempfaengerzahlen.Alle} Fahrer", Ankuendigungsempfaengerart == "alle"),
        new Ankuendigungsempfaengerkarte("beta", "Nur Open Beta",
            $"{Ankuendigungsempfaengerzahlen.OpenBeta} Fahrer, gut für Beta-Neuerungen", Ankuendigungsempfaengerart == "beta"),
        new Ankuendigungsempfaengerkarte("firma", "Eine Spedition",
            "nur deren Mitglieder", Ankuendigungsempfaengerart == "firma"),
    };

    /// <summary>
    /// Counts string Length, so a 12-character title reads "12 von " followed by TitelHoechstens.
    /// </summary>
    public string Ankuendigungstitelzaehler => $"{NeueAnkuendigungTitel.Length} von {Ankuendigungsregeln.TitelHoechstens}";
    public string Ankuendigungstextzaehler => $"{NeueAnkuendigungText.Length} von {Ankuendigungsregeln.TextHoechstens}";
    public bool HatAnkuendigungspruefung => Ankuendigungspruefung.Length > 0;
    public bool AnkuendigungOhnePruefung => Ankuendigungspruefung.Length == 0;

    [RelayCommand]
    private void BearbeiteAnkuendigung(Ankuendigung? ankuendigung)
    {
        // Does nothing for a null entry or when DarfAnkuendigen is false.
        if (ankuendigung is null || !DarfAnkuendigen)
        {
            return;
        }
        UebernimmAnkuendigung(ankuendigung, mitZeiten: true);
        // Setting this makes BearbeitetAnkuendigung true and switches the form title to
        // "ANKÜNDIGUNG BEARBEITEN" and the button to "Speichern".
        AnkuendigungInBearbeitung = ankuendigung;
    }

    [RelayCommand]
    private void KopiereAnkuendigung(Ankuendigung? ankuendigung)
    {
        if (ankuendigung is null || !DarfAnkuendigen)
        {
            return;
        }
        UebernimmAnkuendigung(ankuendigung, mitZeiten: false);
        // Cleared so the copy shows as a new announcement with the "Rausschicken" button, not as
        // an edit of its source.
        AnkuendigungInBearbeitung = null;
        Meldung = "Kopie offen, noch nicht rausgeschickt.";
    }
}
