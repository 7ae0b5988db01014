// Stand-in for the program's web service: helpers over the store's named collections, as JSON objects (for Postfach.cs and Admin*.cs).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Zeilen
{
    /// <summary>Der Eintrag mit der Nummer (Feld "id"), sonst 404.</summary>
    public static JsonObject Zeile(this Lager l, string sammlung, int id) =>
        l.Sammlung(sammlung).FirstOrDefault(o => (int?)o["id"] == id) ?? throw Fehler.NichtDa();

    /// <summary>Der Eintrag, dessen Feld den Wert hat; mit <paramref name="neu"/> wird er sonst angelegt.</summary>
    public static JsonObject? Zeile(this Lager l, string sammlung, string feld, object wert, bool neu = false)
    {
        var text = JsonSerializer.SerializeToNode(wert, Lager.Json)!.ToJsonString();
        var o = l.Sammlung(sammlung).FirstOrDefault(o => o[feld]?.ToJsonString() == text);
        if (o is null && neu) l.Sammlung(sammlung).Add(o = new JsonObject { ["id"] = l.NeueId(), [feld] = JsonValue.Create(wert) });
        return o;
    }

    /// <summary>Setzt die Felder des anonymen Objekts im Eintrag (Namen wie ApiClient.JsonOptions sie schreiben).</summary>
    public static JsonObject Setze(this JsonObject o, object felder)
    {
        foreach (var (name, wert) in JsonSerializer.SerializeToNode(felder, Lager.Json)!.AsObject())
            o[name] = wert?.DeepClone();
        return o;
    }

    public static T Als<T>(this JsonObject o) => o.Deserialize<T>(Lager.Json)!;

    public static T[] Alle<T>(this Lager l, string sammlung, Func<JsonObject, bool>? wo = null) =>
        l.Sammlung(sammlung).Where(wo ?? (_ => true)).Select(Als<T>).ToArray();

    public static JsonObject Neu(this Lager l, string sammlung, object wert)
    {
        var o = JsonSerializer.SerializeToNode(wert, Lager.Json)!.AsObject();
        if ((int?)o["id"] is null or 0) o["id"] = l.NeueId();
        l.Sammlung(sammlung).Add(o);
        return o;
    }

    /// <summary>Legt eine Nachricht ins Postfach des Nutzers und sagt es ihm.</summary>
    public static void Post(Lager l, Melder melder, int nutzer, string art, string titel, string text, int bezug = 0)
    {
        var o = l.Neu("postfach", new Postfachzeile { Art = art, Titel = titel, Text = text, Erstellt = DateTime.UtcNow, BezugId = bezug });
        o["_nutzer"] = nutzer;
        melder.AnNutzer(nutzer, "PostfachGeaendert");
    }

    /// <summary>An jeden im Team, der den Bereich öffnen darf.</summary>
    public static void AnTeam(Lager l, Melder melder, Adminbereich bereich, string ereignis)
    {
        foreach (var nutzer in l.Nutzer.Where(n => Adminbereiche.Darf(n.Systemrolle, bereich))) melder.AnNutzer(nutzer.Id, ereignis);
    }

    /// <summary>Die Verwaltungsakte eines Nutzers (Sperre, Notizen, Overlay …), bei Bedarf neu.</summary>
    public static JsonObject Akte(this Lager l, int nutzer) => l.Zeile("akten", "_nutzer", nutzer, neu: true)!;

    /// <summary>Ein Eintrag ins Adminprotokoll.</summary>
    public static void Vermerke(Ich ich, string tabelle, int eintrag, string spalte, object? vorher, object? nachher, int? ziel = null) =>
        ich.Lager.Neu("adminprotokoll", new Protokolleintrag
        {
            UserId = ich.Nutzer.Id, Wer = ich.Nutzer.Name, Tabelle = tabelle, EintragId = eintrag, Spalte = spalte,
            Vorher = vorher?.ToString(), Nachher = nachher?.ToString(), Zeitpunkt = DateTime.UtcNow, ZielUserId = ziel,
            Zielname = ziel is { } z ? ich.Lager.Nutzer.FirstOrDefault(n => n.Id == z)?.Name : null,
        });
}
