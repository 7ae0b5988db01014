namespace MibeNix.Contracts.Companies;

/// <summary>
/// Meldet das Handy für Benachrichtigungen an.
/// <para>
/// Nur von der Handy-App gebraucht.
/// </para>
/// </summary>
/// <param name="PushKennung">Das Gerät, auf das eine Benachrichtigung kommen soll. Android die FCM-Registrierung, Apple das APNs-Gerät.</param>
/// <param name="Plattform">'android' oder 'ios'.</param>
/// <param name="PushAn">Ob das Handy die App-Benachrichtigung gerade zulässt. Fehlt der Wert, bleibt das Bekannte.</param>
public sealed record Handygeraetwunsch(
    string  PushKennung,
    string? Plattform = null,
    bool?   PushAn    = null);
