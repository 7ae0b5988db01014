namespace MibeNix.Contracts.Companies;

/// <summary>
/// Koppelt die Handy-App mit einem Konto.
/// <para>
/// Entweder hat der Nutzer auf dem Handy den Code aus dem Browser
/// abgetippt {Code}, oder die Kopplung läuft über ein Apple-Konto {Apple}.
/// </para>
/// </summary>
/// <param name="Code">Der Koppelcode aus dem Browser.</param>
/// <param name="Geraet">Gerätename, Systemversion und App-Version fürs Handy-Verzeichnis.</param>
/// <param name="Apple">Ob an ein Apple-Konto gekoppelt werden soll.</param>
public sealed record Handykoppelwunsch(
    string Code,
    string Geraet,
    bool   Apple = false);
