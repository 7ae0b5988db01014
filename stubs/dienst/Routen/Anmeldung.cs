// Stand-in for the program's web service: sign-in, session and phone pairing (api/auth/*, api/handy/*).
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Anmeldung
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("api/auth/config", (Lager l) => new AuthConfig(l.Anmeldung.TermsVersion,
            Sprachen.Alle.Select(s => s.Kennung).ToArray(), l.Anmeldung.NameMin, l.Anmeldung.NameMax));

        // Die OpenID-Antwort wird nicht beim Anbieter nachgeprüft: die behauptete Kennung öffnet die Sitzung.
        app.MapPost("api/auth/steam-login", (SteamLoginRequest wunsch, Lager l, Melder melder) =>
        {
            var kennung = wunsch.OpenIdParams.GetValueOrDefault("openid.claimed_id") ?? "";
            var steamId = kennung[(kennung.LastIndexOf('/') + 1)..];
            if (steamId.Length == 0 || !steamId.All(char.IsAsciiDigit)) throw Fehler.Abgemeldet();
            var nutzer = l.Nutzer.FirstOrDefault(n => n.SteamId == steamId);
            Offen(l, nutzer);
            nutzer ??= l.NeuerNutzer(steamId, "Fahrer " + steamId[^Math.Min(4, steamId.Length)..]);
            if (wunsch.HandyGeraet is { } geraet) Koppele(l, nutzer, geraet, melder);
            return l.Oeffne(nutzer, wunsch.HandyGeraet is not null);
        });

        app.MapPost("api/auth/session", (Ich ich) => ich.SessionUser);

        app.MapPost("api/auth/onboarding", (OnboardingRequest wunsch, Ich ich) =>
        {
            var name = wunsch.DisplayName.Trim();
            if (wunsch.TermsVersion != ich.Lager.Anmeldung.TermsVersion) throw Fehler.Ungueltig("terms_outdated");
            if (name.Length < ich.Lager.Anmeldung.NameMin || name.Length > ich.Lager.Anmeldung.NameMax)
                throw Fehler.Ungueltig("invalid_name");
            if (!Sprachen.IstBekannt(wunsch.Language)) throw Fehler.Ungueltig("unknown_language");
            ich.Nutzer.Name = name;
            ich.Nutzer.Sprache = Sprachen.Saeubere(wunsch.Language);
            ich.Nutzer.Eingerichtet = true;
            return ich.SessionUser;
        });

        app.MapPost("api/auth/einstellungen", (EinstellungenRequest wunsch, Ich ich) =>
        {
            ich.Nutzer.Sprache = Sprachen.Saeubere(wunsch.Sprache);
            ich.Nutzer.Sprachausgabe = wunsch.Sprachausgabe;
            return ich.SessionUser;
        });

        app.MapPost("api/auth/logout", (Ich ich) =>
        {
            ich.Lager.Sitzungen.Remove(ich.Sitzung);
            return Results.NoContent();
        });

        app.MapPost("api/auth/authcode", (Ich _) => new Authcode(Authcoderegeln.Erzeuge()));

        // — Handy —

        app.MapPost("api/handy/kopplung", (Ich ich) =>
        {
            var code = Handyregeln.NeuerCode(Random.Shared.Next);
            var bis = DateTime.UtcNow + Handyregeln.CodeGueltig;
            ich.Lager.Kopplungen[code] = (ich.Nutzer.Id, bis);
            return new Handykopplung(code, bis);
        });

        app.MapPost("api/handy/koppeln", (Handykoppelwunsch wunsch, Lager l, Melder melder) =>
        {
            var code = wunsch.Code.Trim().ToUpperInvariant();
            if (!l.Kopplungen.Remove(code, out var kopplung) || kopplung.Bis < DateTime.UtcNow)
                throw Fehler.Ungueltig("code_ungueltig", "Der Code ist falsch oder abgelaufen.");
            var nutzer = l.NutzerMit(kopplung.Nutzer);
            Offen(l, nutzer);
            Koppele(l, nutzer, wunsch.Geraet, melder);
            return l.Oeffne(nutzer, handy: true);
        });

        // "Trennen" in der PC-App: das Handy meldet sich ab und zeigt den Grund.
        app.MapPost("api/handy/abmelden", (Ich ich, Melder melder) =>
        {
            ich.Lager.Sitzungen.RemoveAll(s => s.NutzerId == ich.Nutzer.Id && s.Handy);
            ich.Nutzer.Handy = null;
            ich.Nutzer.GekoppeltAm = null;
            melder.AnHandy(ich.Nutzer.Id, "HandyAbgemeldet", Handyregeln.GetrenntText);
            return Results.NoContent();
        });

        app.MapGet("api/handy/stand", (Ich ich) => new Handystand(ich.Nutzer.HandyGekauft, ich.Nutzer.HandyProbeBisAm,
            ich.Nutzer.Handy, ich.Nutzer.GekoppeltAm, Frei(ich.Lager, ich.Nutzer)));

        app.MapPost("api/handy/geraet", (Handygeraetwunsch wunsch, Ich ich) =>
        {
            ich.Nutzer.PushKennung = wunsch.PushKennung;
            return Results.NoContent();
        });

        // Apple: das Token wird nicht geprüft; es selbst ist die Kennung des Kontos. Ein unbekanntes verknüpft das Handy
        // erst nach der Anmeldung mit Code oder Steam (apple/verknuepfen).
        app.MapPost("api/handy/apple/anmelden", (Appleanmeldewunsch wunsch, Lager l, Melder melder) =>
        {
            var nutzer = l.Nutzer.FirstOrDefault(n => n.AppleKennung == wunsch.IdentityToken)
                         ?? throw Fehler.Ungueltig("apple_unbekannt");
            Offen(l, nutzer);
            Koppele(l, nutzer, wunsch.Geraet, melder);
            return l.Oeffne(nutzer, handy: true);
        });

        app.MapPost("api/handy/apple/verknuepfen", (Appleverknuepfwunsch wunsch, Ich ich) =>
        {
            ich.Nutzer.AppleKennung = wunsch.IdentityToken;
            return Results.NoContent();
        });

        app.MapPost("api/handy/apple/loesen", (Ich ich) =>
        {
            ich.Nutzer.AppleKennung = null;
            return Results.NoContent();
        });

        app.MapGet("api/handy/apple/stand", (Ich ich) => new Applestand(ich.Nutzer.AppleKennung is not null));

        app.MapGet("api/handy/apple/konto", (Ich ich) => new Applekonto(ich.Nutzer.AppleToken));
    }

    /// <summary>
    /// Während einer Wartung (Adminbereich Betrieb) kommt nur das Team rein; die anderen lesen bei der Anmeldung den Text
    /// für die Fahrer (Wartungsstand.Grund). Wer schon angemeldet ist, bleibt es.
    /// </summary>
    private static void Offen(Lager l, Nutzer? nutzer)
    {
        if (Adminbetrieb.Wartung(l).Als<Wartungsstand>() is { An: true } wartung && !(nutzer?.Systemrolle > Systemrolle.Keine))
            throw Fehler.Ungueltig("wartung", wartung.Grund);
    }

    /// <summary>
    /// Ein Handy koppelt nur ein freigegebenes Konto; sonst zeigt die Handy-App "Kommt bald" (kommt_bald).
    /// Das bisherige Handy wird dabei abgemeldet (Handyregeln.AnderesHandyText).
    /// </summary>
    private static void Koppele(Lager l, Nutzer nutzer, string geraet, Melder melder)
    {
        if (!Frei(l, nutzer)) throw Fehler.Ungueltig("kommt_bald", Handyregeln.KommtBaldText);
        l.Sitzungen.RemoveAll(s => s.NutzerId == nutzer.Id && s.Handy);
        melder.AnHandy(nutzer.Id, "HandyAbgemeldet", Handyregeln.AnderesHandyText);
        nutzer.Handy = geraet;
        nutzer.GekoppeltAm = DateTime.UtcNow;
    }

    /// <summary>Handyregeln.IstFreigegeben: die Stufe des Adminbereichs, die Liste der Freigaben, die Open Beta (api/overlay/kanal), das Team.</summary>
    private static bool Frei(Lager l, Nutzer nutzer) => Handyregeln.IstFreigegeben((Handystufe)((int?)l.Akte(0)["handystufe"] ?? 0),
        nutzer.HandyFreigegeben, (bool?)l.Akte(nutzer.Id)["openBeta"] == true, nutzer.Systemrolle > Systemrolle.Keine);
}
