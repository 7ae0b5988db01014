namespace MibeNix.Contracts.Companies;

/// <summary>Eine Bewerbung und was ihr geschrieben wurde. <c>VonSpedition</c> sagt, auf welcher Seite der Brief entstanden ist: ein Brief von der Spedition selbst, nicht vom Bewerbenden persönlich, weil ein Manager unter dem Namen der Firma schreibt.</summary>
public sealed record Bewerbungsnachricht(int Id, int BewerbungId, int UserId, string Name, string AvatarUrl, bool VonSpedition, string Text, DateTime Geschrieben)
{
    /// <summary>Wann geschrieben wurde, schon in der Ortszeit.</summary>
    public string Zeit => Geschrieben.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
}

/// <summary>Was jemand in der Bewerbung schreiben will. Die Bewerberin ist die der Anmeldung, eine Spedition antwortet immer für sich selbst.</summary>
public sealed record Bewerbungsnachrichtwunsch(string Text);

/// <summary>Was zu einem Bewerbungsgespräch zählt.</summary>
public static class Bewerbungsgespraech
{
    /// <summary>Länger darf ein Gesprächstext nicht sein.</summary>
    public const int TextMaximum = 2000;

    /// <summary>Entfernt Leerraum am Rand und lässt den Text nur zu, wenn er nicht leer und nicht zu lang ist.</summary>
    public static (bool Gueltig, string Text) PruefeText(string? roh)
    {
        // A null input is treated like an empty string, so callers never need their own null
        // check; the trim happens before measuring, so surrounding spaces do not count toward the
        // limit.
        var text = (roh ?? "").Trim();
        // On rejection the returned text is always empty, so callers must check Gueltig rather
        // than the text. A message of exactly 2000 characters after trimming passes, 2001 fails,
        // and one made only of spaces fails.
        return text.Length == 0 || text.Length > TextMaximum ? (false, "") : (true, text);
    }
}
