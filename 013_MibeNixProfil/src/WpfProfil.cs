using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MibeNix.Aktualisierung;
using MibeNix.Ansage;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Overlay;
using MibeNix.Services;

namespace MibeNix.Profil;

/// <summary>
/// Die WPF-Seite des Profils: bringt das Profil mit dem Overlay, der Ansage, dem
/// Kanalwechsel und den Dialogen der Oberflaeche zusammen.
/// </summary>
public sealed class WpfProfil : IProfilanschluss, IProfiloberflaeche
{
    private readonly Einstellungen einstellungen;
    private readonly SpielStarter starter;
    private readonly Overlaydienst overlay;
    private readonly Ansager ansager;
    private readonly Kanalwechsel kanalwechsel;
    private readonly TelemetriePflege telemetrie;

    /// <summary>
    /// Verbindet das Profil mit den Diensten des Kerns.
    /// </summary>
    /// <param name="einstellungen">Die gemeinsamen Einstellungen.</param>
    /// <param name="starter">Der Spielstart.</param>
    /// <param name="overlay">Das Overlay.</param>
    /// <param name="ansager">Die sprechende Ansage.</param>
    /// <param name="kanalwechsel">Der Umzug zwischen Final- und Betakanal.</param>
    /// <param name="telemetrie">Die Pflege der Telemetrie.</param>
    public WpfProfil(Einstellungen einstellungen, SpielStarter starter, Overlaydienst overlay,
        Ansager ansager, Kanalwechsel kanalwechsel, TelemetriePflege telemetrie)
    {
        this.einstellungen = einstellungen;
        this.starter = starter;
        this.overlay = overlay;
        this.ansager = ansager;
        this.kanalwechsel = kanalwechsel;
        this.telemetrie = telemetrie;
    }

    /// <summary>
    /// Zeigt die Overlayprobe.
    /// </summary>
    public void ZeigeOverlayprobe() => overlay.ZeigeProbe();

    /// <summary>
    /// Verbirgt das Overlay.
    /// </summary>
    public void VerbirgOverlay() => overlay.Verbirg();

    /// <summary>
    /// Oeffnet die Einrichtung des Fahrtoverlays. Jede Aenderung geht per Rueckruf
    /// sofort in die Einstellungen.
    /// </summary>
    public void OeffneFahrtoverlaykonfiguration()
    {
        // The current values go in, and every callback writes straight into the settings. Closing
        // the configuration therefore does not undo earlier changes.
        Fahrtoverlaykonfiguration.Zeige(
            einstellungen.FahrtoverlayAn, einstellungen.Fahrtoverlaygroesse,
            einstellungen.Fahrtoverlayinhalt, einstellungen.Fahrtoverlaylage,
            einstellungen.FahrtoverlayX, einstellungen.FahrtoverlayY,
            Spielfenster.Finde,
            an => einstellungen.FahrtoverlayAn = an,
            groesse => einstellungen.Fahrtoverlaygroesse = groesse,
            felder => einstellungen.Fahrtoverlayinhalt = felder,
            lage => einstellungen.Fahrtoverlaylage = lage,
            (x, y) => einstellungen.SetzeFahrtoverlayposition(x, y));
    }

    /// <summary>
    /// Sagt eine Beispielmeldung an.
    /// </summary>
    public void AnsageProbe(string text) => ansager.Probe(text);

    /// <summary>
    /// Schweigt die Ansage.
    /// </summary>
    public void AnsageStumm() => ansager.Schweig();

    /// <summary>
    /// Wechselt den Kanal.
    /// </summary>
    public Task<bool> WechsleKanalAsync(bool nachBeta) => kanalwechsel.WechsleAsync(nachBeta);

    /// <summary>
    /// Laesst die Telemetrie berichten.
    /// </summary>
    /// <returns>Das Ergebnis.</returns>
    public Task<string> BerichteTelemetrieAsync() => telemetrie.BerichteAsync();

    /// <summary>
    /// Merkt sich den Launcher.
    /// </summary>
    public void MerkeTruckersMp(string launcher) => starter.MerkeTruckersMp(launcher);

    /// <summary>
    /// Ob der Ordner nach einem Spielordner aussieht.
    /// </summary>
    public bool SpielordnerTaugt(string ordner) => TelemetriePlugin.SpielordnerTaugt(ordner);

    /// <summary>
    /// Ob der Pfad zu einem ladbaren Bild fuehrt.
    /// </summary>
    public bool BildTaugt(string pfad) => Bildlader.Lade(pfad, 64) is not null;

    /// <summary>
    /// Ob das Programm im Betakanal laeuft. In einer Installation gibt die Ordnerlage
    /// die Antwort; sonst gilt der Wunsch in den Einstellungen.
    /// </summary>
    public bool LaeuftInDerBeta => UpdateService.StehtInEinerInstallation()
        ? UpdateService.LaeuftInDerBeta()
        : einstellungen.Vorabversionen;

    /// <summary>
    /// Die anzeigbaren Bildschirme.
    /// </summary>
    public IReadOnlyList<string> Bildschirmauswahl() => Bildschirme.Auswahl();

    /// <summary>
    /// Die Anzeige zu einem Bildschirm.
    /// </summary>
    public string Bildschirmname(int nummer) => Bildschirme.BeschriftungAus(nummer);

    /// <summary>
    /// Der Bildschirm zu einer Anzeige.
    /// </summary>
    public int Bildschirmnummer(string name) => Bildschirme.NummerAus(name);

    /// <summary>
    /// Der Name zu einem Tastenkuerzel.
    /// </summary>
    public string Tastenname(Tastenkuerzel kuerzel) => kuerzel.Anzeige;

    /// <summary>
    /// Kopiert Text in die Zwischenablage.
    /// </summary>
    public void Kopiere(string text) => Clipboard.SetText(text);

    /// <summary>
    /// Öffnet eine Webadresse im Standardbrowser.
    /// </summary>
    /// <param name="adresse">Die zu öffnende Adresse.</param>
    public void Oeffne(string adresse) => Process.Start(new ProcessStartInfo(adresse) { UseShellExecute = true });

    /// <summary>
    /// Fragt nach einer Datei.
    /// </summary>
    public Task<string?> WaehleDateiAsync(Profildatei art)
    {
        // Every kind not listed, including any new one, falls through to the launcher choice. A
        // new file kind needs its own case here.
        var (titel, filter) = art switch
        {
            Profildatei.Bildschirmfoto => ("Bildschirmfoto auswählen", "Bilder|*.png;*.jpg;*.jpeg"),
            Profildatei.Hintergrund => ("Eigenes Hintergrundbild wählen", "Bilder|*.png;*.jpg;*.jpeg;*.bmp|Alle Dateien|*.*"),
            _ => ("TruckersMP-Launcher auswählen", "TruckersMP-Launcher|*Launcher*.exe|Programme|*.exe")
        };
        // CheckFileExists makes the dialog reject typed names of files that do not exist.
        var dialog = new Microsoft.Win32.OpenFileDialog { Title = titel, Filter = filter, CheckFileExists = true };
        // ShowDialog blocks until the dialog closes and returns bool?. Both false and null yield
        // null. The returned task is already complete.
        return Task.FromResult(dialog.ShowDialog() == true ? dialog.FileName : null);
    }

    /// <summary>
    /// Fragt nach einem Ordner.
    /// </summary>
    public Task<string?> WaehleOrdnerAsync(string titel)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = titel };
        // As with files: cancelling gives null, and the task completes synchronously.
        return Task.FromResult(dialog.ShowDialog() == true ? dialog.FolderName : null);
    }

    /// <summary>
    /// Fragt die Zustimmung ab.
    /// </summary>
    public Task<Zustimmung?> FrageZustimmungAsync(string titel, string text, string haken,
        string detailTitel, string detailText, bool zeigeDetaillink = true)
    {
        var fenster = new Zustimmungsfenster(titel, text, haken, detailTitel, detailText, zeigeDetaillink);
        // A consent needs both a true dialog result and Bestaetigt. Otherwise the answer is null,
        // which the caller treats as no consent.
        return Task.FromResult<Zustimmung?>(fenster.ShowDialog() == true && fenster.Bestaetigt
            ? new Zustimmung(fenster.DetailGeoeffnet) : null);
    }

    /// <summary>
    /// Fragt die Rechnungsdaten an.
    /// </summary>
    public Task<Rechnungsdaten?> FrageRechnungsdatenAsync(string steamId)
    {
        var fenster = new Rechnungsdatenfenster(steamId);
        // Only a confirmed form yields data. Cancelling or closing the window gives null.
        return Task.FromResult<Rechnungsdaten?>(fenster.ShowDialog() == true && fenster.Bestaetigt
            ? fenster.Daten : null);
    }

    /// <summary>
    /// Zeigt das Glueckwunschfenster.
    /// </summary>
    public Task ZeigeGlueckwunschAsync(string titel, string text)
    {
        // This blocks until the player closes the window. Only then is the completed task
        // returned.
        new Glueckwunschfenster(titel, text).ShowDialog();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Fragt den Geschenkempfaenger an.
    /// </summary>
    public Task<Shopempfaenger?> FrageGeschenkempfaengerAsync(
        string produkt,
        Func<string, CancellationToken, Task<IReadOnlyList<Shopempfaenger>>> suche)
    {
        var fenster = new Geschenkfenster(produkt, suche);
        // Cancelling, or closing without a choice, gives null instead of a half-chosen recipient.
        return Task.FromResult<Shopempfaenger?>(fenster.ShowDialog() == true ? fenster.Empfaenger : null);
    }
}
