using System.Text.RegularExpressions;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>Ein Stück Text; mit Ziel ist es eine Webadresse.</summary>
public sealed record Textteil(string Text, Uri? Ziel = null);

/// <summary>Zerlegt einen Text in Klartext und anklickbare Webadressen.</summary>
public static partial class Linkteile
{
    [GeneratedRegex(@"https?://[^\s<>""]+[^\s<>"".,;:!?)\]]", RegexOptions.IgnoreCase)]
    private static partial Regex Adresse();

    public static IEnumerable<Textteil> Zerlege(string text)
    {
        int stand = 0;
        foreach (Match treffer in Adresse().Matches(text))
        {
            if (treffer.Index > stand)
                yield return new Textteil(text[stand..treffer.Index]);
            yield return Uri.TryCreate(treffer.Value, UriKind.Absolute, out Uri? ziel)
                ? new Textteil(treffer.Value, ziel)
                : new Textteil(treffer.Value);
            stand = treffer.Index + treffer.Length;
        }
        if (stand < text.Length)
            yield return new Textteil(text[stand..]);
    }
}
