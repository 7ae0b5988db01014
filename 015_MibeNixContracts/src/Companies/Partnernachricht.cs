namespace MibeNix.Contracts.Companies;

// Eine Nachricht im Austausch zweier Partner; VonUns kennzeichnet die eigenen.
public sealed record Partnernachricht(
    int      Id,
    int      PartnerschaftId,
    string   Spedition,
    string   Name,
    bool     VonUns,
    string   Text,
    DateTime Geschrieben)
{
    /// <summary>
    /// ToLocalTime uses the process's time zone and treats an Unspecified Kind as UTC, so the
    /// stored value should be UTC.
    /// </summary>
    public string Zeit => Geschrieben.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
}

// Was der Client mitschickt: nur der Nachrichtentext.
public sealed record Partnernachrichtwunsch(string Text);
