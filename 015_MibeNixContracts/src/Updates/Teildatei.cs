namespace MibeNix.Contracts.Updates;


/// <summary>Eine Datei des Manifests mit relativem Pfad, Größe und Prüfsumme.</summary>
public sealed record Teildatei(string Pfad, long Groesse, string Sha256)
{
    /// <summary>Pfade aus Manifesten immer mit „/“.</summary>
    public string Name => Pfad.Replace('\\', '/');
}
