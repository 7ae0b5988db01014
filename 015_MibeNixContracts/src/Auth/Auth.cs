using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace MibeNix.Contracts.Auth;

/// <summary>
/// Der Code, den das Handy anzeigt, damit man ihn am Rechner tippen kann.
/// </summary>
public sealed record Authcode(string Code);

public static partial class Authcoderegeln
{
    /// <summary>
    /// Der Code aus einem Alphabet ohne verwechselbare Zeichen.
    /// RandomNumberGenerator, nicht Random.
    /// </summary>
    public const string Vorsilbe = "PS-";
    /// <summary>
    /// Thirty-two characters, so each position carries 5 bits and eight positions give 40 bits.
    /// </summary>
    public const string Zeichen = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    public const int Laenge = 8;

    /// <summary>
    /// Das Beispiel, an dem der Anmeldeschirm zeigt, wie der Code aussieht.
    /// </summary>
    public const string Platzhalter = Vorsilbe + "AB23CD45";

    /// <summary>Wie lange ein Code gilt, in den Worten, die am Rechner stehen.</summary>
    public const int GueltigMinuten = 30;

    /// <summary>Wie lange ein Code aufbewahrt wird, in Tagen.</summary>
    public const int AufbewahrungTage = 30;

    /// <summary>
    /// Shown when the typed text fails SiehtAusWie.
    /// </summary>
    public const string Fehltext = "Das ist kein Auth-Code. Deinen Auth-Code findest du in der App im Profil, ein Klick deckt ihn auf und kopiert ihn.";

    /// <summary>
    /// Wie lange der aufgedeckte Code sichtbar bleibt.
    /// </summary>
    public static readonly TimeSpan Sichtbar = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Die Hinweise am Authcode-Feld, bei jedem Abruf übersetzt.
    /// </summary>
    public static string Verdeckthinweis => Anzeigetext.Text(
        "Zum Aufdecken und Kopieren anklicken. Jeder Klick gibt einen neuen Code.");
    /// <summary>
    /// The minutes come from GueltigMinuten, so changing that constant also changes this hint.
    /// </summary>
    public static string Offenhinweis => Anzeigetext.Text(
        "Kopiert. {0} Minuten gültig, gib ihn im Ticket an.", GueltigMinuten);

    /// <summary>
    /// Ein neuer Code aus Vorsilbe und Alphabet.
    /// </summary>
    public static string Erzeuge() => Vorsilbe + RandomNumberGenerator.GetString(Zeichen, Laenge);

    /// <summary>
    /// Ob der eingetippte Text wie ein Authcode aussieht, bevor man ihn zum
    /// Server schickt.
    /// </summary>
    public static bool SiehtAusWie(string? text)
        => text is not null && Muster().IsMatch(text.Trim());

    /// <summary>
    /// The pattern is built from Vorsilbe and Zeichen, so changing either changes what is accepted;
    /// the count 8 is written literally and must match Laenge. IgnoreCase also accepts lowercase
    /// input, including a lowercase prefix.
    /// </summary>
    [GeneratedRegex($"^{Vorsilbe}[{Zeichen}]{{8}}$", RegexOptions.IgnoreCase)]
    private static partial Regex Muster();
}

/// <summary>
/// Was die Anmeldung an den Server schickt: die OpenID-Parameter aus dem
/// Browserlogin, unverändert weitergereicht.
/// </summary>
public sealed record SteamLoginRequest(
    Dictionary<string, string> OpenIdParams,
    string? HandyGeraet = null,
    bool Apple = false);

public sealed record LoginResponse(int UserId, string SessionKey, SessionUser User);

public sealed record OnboardingRequest(string DisplayName, string Language, string TermsVersion);
