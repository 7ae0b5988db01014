namespace MibeNix.Contracts.Companies;

/// <summary>Eine Nachricht im Postfach, wie <c>api/postfach</c> sie schickt.</summary>
public sealed record Postfachzeile
{
    public int Id { get; init; }

    /// <summary>Die Art der Nachricht; sie ist zugleich ihr Ordner und die Stilklasse ihres Sinnbilds.</summary>
    public string Art { get; init; } = "";
    public string Titel { get; init; } = "";
    public string Text { get; init; } = "";
    public DateTime Erstellt { get; init; }

    /// <summary>Das Ticket, zu dem die Nachricht gehört; 0 ohne.</summary>
    public int BezugId { get; init; }

    /// <summary>Wird beim Öffnen auch in der App gesetzt.</summary>
    public bool Gelesen { get; set; }

    public bool Ungelesen => !Gelesen;
    public bool Fuehrt => BezugId > 0;
    public string Zeitangabe => Postfachregeln.Zeitkurz(DateTime.SpecifyKind(Erstellt, DateTimeKind.Utc).ToLocalTime(), DateTime.Now);

    /// <summary>Die erste Zeile des Texts.</summary>
    public string Vorschau => Text.Split('\n', 2)[0].Trim();
}

/// <summary>Ein Ordner der Ordnerleiste mit der Zahl seiner Nachrichten.</summary>
public sealed record Postfachordner(string Name, int Anzahl, bool Gewaehlt);

public static class Postfachregeln
{
    public const string Alle = "Alle";
    public const string Ungelesen = "Ungelesen";

    /// <summary>So lange bleibt eine Nachricht im Postfach.</summary>
    public const int Aufbewahrungstage = 30;

    public static string Aufbewahrungssatz => Anzeigetext.Text("Nachrichten bleiben {0} Tage im Postfach, danach werden sie gelöscht.", Aufbewahrungstage);

    /// <summary>Heute nur die Uhrzeit, gestern „gestern", sonst das Datum; beide Zeiten in Ortszeit.</summary>
    public static string Zeitkurz(DateTime wann, DateTime jetzt) =>
        wann.Date == jetzt.Date ? $"{wann:HH:mm}"
        : wann.Date == jetzt.Date.AddDays(-1) ? Anzeigetext.Text("gestern")
        : $"{wann:dd.MM.yy}";

    /// <summary>Ob die Nachricht im Ordner liegt und die Suche in Titel oder Text vorkommt.</summary>
    public static bool Passt(Postfachzeile zeile, string ordner, string suche)
    {
        var imOrdner = ordner is null or "" or Alle
            || (ordner == Ungelesen ? zeile.Ungelesen : string.Equals(zeile.Art, ordner, StringComparison.OrdinalIgnoreCase));
        return imOrdner && (string.IsNullOrWhiteSpace(suche)
            || zeile.Titel.Contains(suche.Trim(), StringComparison.CurrentCultureIgnoreCase)
            || zeile.Text.Contains(suche.Trim(), StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>„Alle", „Ungelesen" und je Art ein Ordner, jeder mit der Zahl seiner Nachrichten.</summary>
    public static List<Postfachordner> Ordner(IEnumerable<Postfachzeile> zeilen, string wahl)
    {
        var liste = zeilen.ToList();
        var namen = new[] { Alle, Ungelesen }
            .Concat(liste.Select(zeile => zeile.Art).Where(art => art.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase));
        return namen.Select(name => new Postfachordner(name, liste.Count(zeile => Passt(zeile, name, "")), name == wahl)).ToList();
    }
}
