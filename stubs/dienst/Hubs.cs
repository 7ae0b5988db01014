// Stand-in for the program's web service: the hubs hubs/fahrt (Fahrtdienst) and hubs/update (AltBruecke) and the sender of their events.
using Microsoft.AspNetCore.SignalR;

namespace MibeNix.Stubs.Dienst;

/// <summary>
/// hubs/fahrt. Räume: nutzer-{id} und am Handy handy-{id} (beim Verbinden), firma-{id} (TritteBei), runde-{id}
/// (TritteFahrerrundeBei), admin-{id} (TritteAdminBei), karte-{id} (KarteOffen).
/// </summary>
public sealed class Fahrthub(Lager lager) : Hub
{
    public override async Task OnConnectedAsync()
    {
        var sitzung = lager.Unter(() => lager.Sitzung(Rahmen.Hubtoken(Context.GetHttpContext()!)))
                      ?? throw new HubException("unauthorized");
        Context.Items["nutzer"] = sitzung.NutzerId;
        await Groups.AddToGroupAsync(Context.ConnectionId, $"nutzer-{sitzung.NutzerId}");
        if (sitzung.Handy) await Groups.AddToGroupAsync(Context.ConnectionId, $"handy-{sitzung.NutzerId}");
    }

    public Task TritteBei(int firma) => Groups.AddToGroupAsync(Context.ConnectionId, $"firma-{firma}");
    public Task TritteAus(int firma) => Groups.RemoveFromGroupAsync(Context.ConnectionId, $"firma-{firma}");
    public Task TritteFahrerrundeBei(int firma) => Groups.AddToGroupAsync(Context.ConnectionId, $"runde-{firma}");
    public Task TritteFahrerrundeAus(int firma) => Groups.RemoveFromGroupAsync(Context.ConnectionId, $"runde-{firma}");
    public Task TritteAdminBei(int firma) => Groups.AddToGroupAsync(Context.ConnectionId, $"admin-{firma}");
    public Task TritteAdminAus(int firma) => Groups.RemoveFromGroupAsync(Context.ConnectionId, $"admin-{firma}");
    public Task KarteOffen(int firma) => Groups.AddToGroupAsync(Context.ConnectionId, $"karte-{firma}");
    public Task KarteZu(int firma) => Groups.RemoveFromGroupAsync(Context.ConnectionId, $"karte-{firma}");

    /// <summary>Die Lage eines Fahrers geht als Lage, Gespann, Licht und Aufbau an die offenen Karten seiner Firma.</summary>
    public async Task LageMitAufbau(double x, double z, float richtung, float tempo, double[] gespann, string kette,
        int licht, string aufbau)
    {
        var id = (int)Context.Items["nutzer"]!;
        var firma = lager.Unter(() => lager.AktiveFirma(lager.NutzerMit(id))?.Id);
        if (firma is null) return;
        var karte = Clients.Group($"karte-{firma}");
        await karte.SendAsync("Lage", id, x, z, richtung, tempo);
        await karte.SendAsync("Gespann", id, gespann, kette);
        await karte.SendAsync("Licht", id, licht);
        await karte.SendAsync("Aufbau", id, aufbau);
    }
}

/// <summary>hubs/update der Alt-Fassung: JoinCompany tritt firma-{id} bei, dort kommt LiveStatusChanged.</summary>
public sealed class Updatehub(Lager lager) : Hub
{
    public override Task OnConnectedAsync() =>
        lager.Unter(() => lager.Sitzung(Rahmen.Hubtoken(Context.GetHttpContext()!))) is null
            ? throw new HubException("unauthorized")
            : Task.CompletedTask;

    public Task JoinCompany(int firma) => Groups.AddToGroupAsync(Context.ConnectionId, $"firma-{firma}");
}

/// <summary>
/// Schickt die Ereignisse, denen Fahrtdienst folgt (ZaehlerGeaendert, RechteGeaendert, FahrerGeaendert …),
/// ohne auf die Empfänger zu warten.
/// </summary>
public sealed class Melder(IHubContext<Fahrthub> fahrt, IHubContext<Updatehub> update)
{
    /// <summary>An die Firma und an die Admins, die in ihrer Runde mithören.</summary>
    public void AnFirma(int? firma, string ereignis, params object?[] werte)
    {
        if (firma is { } f) _ = fahrt.Clients.Groups($"firma-{f}", $"admin-{f}").SendCoreAsync(ereignis, werte);
    }

    public void AnNutzer(int nutzer, string ereignis, params object?[] werte) =>
        _ = fahrt.Clients.Group($"nutzer-{nutzer}").SendCoreAsync(ereignis, werte);

    /// <summary>Nur an die Handys des Nutzers (HandyAbgemeldet), nicht an seine PC-App.</summary>
    public void AnHandy(int nutzer, string ereignis, params object?[] werte) =>
        _ = fahrt.Clients.Group($"handy-{nutzer}").SendCoreAsync(ereignis, werte);

    public void AnAlle(string ereignis, params object?[] werte) => _ = fahrt.Clients.All.SendCoreAsync(ereignis, werte);

    /// <summary>Die Fahrerliste der Firma hat sich geändert: auch an die Fahrerrunde und an die Alt-Fassung.</summary>
    public void FahrerGeaendert(int? firma)
    {
        if (firma is not { } f) return;
        _ = fahrt.Clients.Groups($"firma-{f}", $"admin-{f}", $"runde-{f}").SendCoreAsync("FahrerGeaendert", []);
        _ = update.Clients.Group($"firma-{f}").SendCoreAsync("LiveStatusChanged", []);
    }
}
