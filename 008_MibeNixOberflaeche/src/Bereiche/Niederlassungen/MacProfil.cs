using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Profil;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Profil des Macs für die Oberfläche: die Einstellungen, die Ansagen über die Auftragsbühne,
/// dazu Dateiauswahl und Dialoge in Avalonia.
/// </summary>
public sealed class MacProfil : IProfilanschluss, IProfiloberflaeche
{
    /// <summary>Die persistente Sicht der Einstellungen.</summary>
    private readonly MacProfileinstellungen einstellungen;

    /// <summary>Die Auftragsbühne, an die Probe und Stumm binden.</summary>
    private readonly MacAuftragsbuehne buehne;

    /// <summary>Verbindet Profil und Bühne der einen Mac-Sitzung.</summary>
    public MacProfil(MacProfileinstellungen einstellungen, MacAuftragsbuehne buehne)
    {
        // Both dependencies are kept as given; the settings object is written directly, so changes
        // take effect without a separate save step here.
        this.einstellungen = einstellungen;
        this.buehne = buehne;
    }

    /// <summary>Das Hauptfenster der Oberfläche.</summary>
    private static Avalonia.Controls.Window? Hauptfenster =>
        (Avalonia.Application.Current?.ApplicationLifetime
            as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    /// <summary>Auf dem Mac ohne Wirkung.</summary>
    public void ZeigeOverlayprobe()
    {
    }

    /// <summary>Auf dem Mac ohne Wirkung.</summary>
    public void VerbirgOverlay()
    {
    }

    /// <summary>Auf dem Mac ohne Wirkung.</summary>
    public void OeffneFahrtoverlaykonfiguration()
    {
    }

    /// <summary>Spricht die Probeformel mit der eingestellten Stimme.</summary>
    public void AnsageProbe(string text) => buehne.Probe(text);

    /// <summary>Bricht die laufende Ansage ab.</summary>
    public void AnsageStumm() => buehne.Schweig();

    /// <summary>Merkt den gewählten Kanal.</summary>
    public Task<bool> WechsleKanalAsync(bool nachBeta)
    {
        // Only records the channel; there is no installer switch on the Mac, hence the result is
        // always true.
        einstellungen.Vorabversionen = nachBeta;
        return Task.FromResult(true);
    }

    /// <summary>Berichtet den Telemetriefaden; die Erweiterung fürs Spiel richtest du auf dem Mac von Hand ein.</summary>
    public Task<string> BerichteTelemetrieAsync() =>
        Task.FromResult(Uebersetzung.Text("Die Erweiterung fürs Spiel richtest du auf dem Mac noch von Hand ein."));

    /// <summary>Merkt den TruckersMP-Launcher.</summary>
    public void MerkeTruckersMp(string launcher) => einstellungen.TruckersMpLauncher = launcher;

    /// <summary>Ein Spielordner taugt, wenn er existiert.</summary>
    public bool SpielordnerTaugt(string ordner) => Directory.Exists(ordner);

    /// <summary>Ein Bild taugt, wenn Avalonia es öffnet.</summary>
    public bool BildTaugt(string pfad)
    {
        try
        {
            // Decoding the whole image is the test; a file that only has a matching extension
            // fails here and lands in the catch.
            using var strom = File.OpenRead(pfad);
            using var bild = new Bitmap(strom);
            // A zero-width result counts as unusable even when decoding raised no exception.
            return bild.PixelSize.Width > 0;
        }
        catch (System.Exception ausnahme) when (ausnahme is IOException or System.UnauthorizedAccessException
                                                              or System.ArgumentException or InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>Ob der Beta-Kanal gewählt ist.</summary>
    public bool LaeuftInDerBeta => einstellungen.Vorabversionen;

    /// <summary>Nur der Hauptbildschirm steht zur Wahl.</summary>
    public IReadOnlyList<string> Bildschirmauswahl() => new[] { Uebersetzung.Text("Automatisch") };

    /// <summary>Automatisch ist die einzige Form.</summary>
    public string Bildschirmname(int nummer) => Uebersetzung.Text("Automatisch");

    /// <summary>Immer der Hauptbildschirm.</summary>
    public int Bildschirmnummer(string name) => 0;

    /// <summary>Die formatfreien Tastennamen sind zugleich die lesbare Form.</summary>
    public string Tastenname(Tastenkuerzel kuerzel) => kuerzel.Anzeige;

    /// <summary>Kopiert in die Zwischenablage von Avalonia, asynchron angestoßen.</summary>
    public void Kopiere(string text)
    {
        // Without a main window there is no clipboard access, and the copy is dropped without a
        // message.
        var clipboard = Hauptfenster?.Clipboard;
        if (clipboard is not null)
        {
            // Not awaited, so a failing clipboard write does not reach the caller.
            _ = Avalonia.Input.Platform.ClipboardExtensions.SetTextAsync(clipboard, text);
        }
    }

    /// <summary>Öffnet die Adresse mit dem Standardprogramm.</summary>
    public void Oeffne(string adresse)
    {
        // Handed to the macOS open command instead of shell execution; ArgumentList passes the
        // address as a single argument, so spaces or quotes in it are not split or interpreted.
        var startinfo = new ProcessStartInfo("open") { UseShellExecute = false };
        startinfo.ArgumentList.Add(adresse);
        // The process handle is released immediately; the call neither waits for the program nor
        // checks its exit code.
        using (Process.Start(startinfo))
        {
        }
    }

    /// <summary>Der native Dateiauswähler, nur der Pfad verlässt ihn.</summary>
    public async Task<string?> WaehleDateiAsync(Profildatei art)
    {
        var fenster = Hauptfenster;
        if (fenster is null)
        {
            return null;
        }
        // Any value other than the two image kinds falls through to the launcher choice with no
        // type filter.
        var (titel, filter) = art switch
        {
            Profildatei.Bild => (Uebersetzung.Text("Bildschirmfoto auswählen"),
                new Avalonia.Platform.Storage.FilePickerFileType(Uebersetzung.Text("Bilder"))
                { Patterns = new[] { "*.png", "*.jpg", "*.jpeg" } }),
            Profildatei.HintergrundBild => (Uebersetzung.Text("Eigenes Hintergrundbild wählen"),
                new Avalonia.Platform.Storage.FilePickerFileType(Uebersetzung.Text("Bilder"))
                { Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.bmp" } }),
            _ => (Uebersetzung.Text("TruckersMP-Launcher auswählen"),
                Avalonia.Platform.Storage.FilePickerFileTypes.All),
        };
        // Only one file is allowed, so at most the first hit matters.
        var funde = await fenster.StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            Title = titel,
            AllowMultiple = false,
            FileTypeFilter = new[] { filter },
        });
        // TryGetLocalPath can return null for items without a local file path, so a pick can still
        // yield null.
        return funde.Count > 0 ? funde[0].TryGetLocalPath() : null;
    }

    /// <summary>Ordnerwahl über den nativen Auswähler.</summary>
    public async Task<string?> WaehleOrdnerAsync(string titel)
    {
        var fenster = Hauptfenster;
        if (fenster is null)
        {
            return null;
        }
        var funde = await fenster.StorageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
        {
            Title = titel,
            AllowMultiple = false,
        });
        return funde.Count > 0 ? funde[0].TryGetLocalPath() : null;
    }

    /// <summary>Modales Zustimmungsfenster; ohne Hauptfenster ist der Schritt nicht sauber modal, dann abgelehnt.</summary>
    public async Task<Zustimmung?> FrageZustimmungAsync(string titel, string text, string haken,
                                                         string detailTitel, string detailText, bool zeigeDetaillink = true)
    {
        var fenster = Hauptfenster;
        // Without a main window the result is null, which the caller must treat the same as a
        // cancelled dialog.
        return fenster is null
            ? null
            : await new Zustimmungsfenster(titel, text, haken, detailTitel, detailText, zeigeDetaillink)
                .ShowDialog<Zustimmung?>(fenster);
    }

    /// <summary>Ohne Hauptfenster keine Abfrage.</summary>
    public async Task<Rechnungsdaten?> FrageRechnungsdatenAsync(string? steamId)
    {
        var fenster = Hauptfenster;
        // The Steam id may be null and is passed to the window unchanged.
        return fenster is null ? null : await new Rechnungsdatenfenster(steamId).ShowDialog<Rechnungsdaten?>(fenster);
    }

    /// <summary>Ohne Hauptfenster entfällt der Glückwunsch still.</summary>
    public async Task ZeigeGlueckwunschAsync(string titel, string text)
    {
        var fenster = Hauptfenster;
        if (fenster is null)
        {
            return;
        }
        var fensterlicherGlueckwunsch = new Glueckwunschfenster(titel, text);
        // Awaited until the user closes the dialog, so the caller only continues after the
        // congratulations has been dismissed.
        await fensterlicherGlueckwunsch.ShowDialog(fenster);
    }

    /// <summary>
    /// Modales Geschenkfenster mit der Kundensuche als Rückruf. Ohne Hauptfenster keine Abfrage.
    /// </summary>
    public async Task<Shopempfaenger?> FrageGeschenkempfaengerAsync(string produkt,
        Func<string, System.Threading.CancellationToken, Task<IReadOnlyList<Shopempfaenger>>> suche)
    {
        var fenster = Hauptfenster;
        // The search callback is handed to the window unchanged; cancelling it is up to the window
        // through the given token.
        return fenster is null
            ? null
            : await new Geschenkfenster(produkt, suche).ShowDialog<Shopempfaenger?>(fenster);
    }
}
