using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.Services;

/// <summary>
/// Eine Nachricht des Gesprächs mit ihrer Seite fürs Bild.
/// </summary>
public sealed partial class Ticketzeile : ObservableObject
{
    /// <summary>
    /// Rechts is set once. Changing the side requires a new line.
    /// </summary>
    public Ticketzeile(Ticketnachricht nachricht, bool rechts)
    {
        Nachricht = nachricht;
        Rechts = rechts;
    }

    public Ticketnachricht Nachricht { get; }

    /// <summary>Die Nachricht steht rechts.</summary>
    public bool Rechts { get; }
    public bool Links => !Rechts;

    public string Kopf => Nachricht.Kopf;
    /// <summary>Der Kopf fürs Kopieren: Absender und Zeit.</summary>
    public string Kopierkopf => $"{Kopf} · {Nachricht.Ortszeit:dd.MM. HH:mm}";
    public string Text => Nachricht.Text;
    public bool HatText => Nachricht.HatText;
    public bool HatBild => Nachricht.HatBild;
    /// <summary>Ortszeit der Nachricht.</summary>
    public DateTime Ortszeit => Nachricht.Ortszeit;

    /// <summary>Der zwischengespeicherte Pfad der Grafik: Leer, solange sie noch nicht geholt ist.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BildDa))]
    [NotifyPropertyChangedFor(nameof(BildFehlt))]
    private string? _bildpfad;

    public bool BildDa => Bildpfad is { Length: > 0 };

    /// <summary>Die Zeile verweist auf eine Grafik und wartet noch auf ihren Abruf.</summary>
    public bool BildFehlt => HatBild && !BildDa;

    /// <summary>Holt die Grafik, wenn die Nachricht eine hat und sie noch fehlt.</summary>
    public async Task HoleBildAsync(ApiClient api)
    {
        var schluessel = Nachricht.Bild;
        // No fetch without an image key, or when a path is already present. Calling again does not
        // fetch again.
        if (schluessel is not { Length: > 0 } || BildDa) return;
        Bildpfad = await api.TicketBildHolenAsync(schluessel);
    }

    /// <summary>
    /// Das Gespräch als Zeilen; die Seite des Teams bestimmt <paramref name="teamSitztRechts"/>.
    /// </summary>
    public static async Task<List<Ticketzeile>> BaueAsync(ApiClient api, Ticket ticket, bool teamSitztRechts)
    {
        // With teamSitztRechts, team messages go on the right. Otherwise the other side goes on
        // the right.
        var zeilen = ticket.Verlauf
            .Select(n => new Ticketzeile(n, teamSitztRechts ? n.VomTeam : !n.VomTeam))
            .ToList();
        // Images are fetched one after another. The list is only returned once all fetches have
        // finished.
        foreach (var zeile in zeilen) await zeile.HoleBildAsync(api);
        return zeilen;
    }
}
