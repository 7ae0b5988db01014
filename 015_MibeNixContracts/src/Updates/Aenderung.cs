namespace MibeNix.Contracts.Updates;

/// <summary>
/// Eine Änderung unter den Common-Dateien: Mit "Neu" die Datei noch nicht am Gerät,
/// mit "Ersetzt" eine andere Datei unter demselben Pfad.
/// </summary>
public sealed record Aenderung(string Pfad, Aenderungsart Art, long Groesse)
{
    public string Name
    {
        get
        {
            // Both separators are accepted, so "a/b\\c.dll" gives "c.dll"; a path without
            // separators is its own name.
            var schraegstrichstelle = Pfad.Replace('/', '\\').LastIndexOf('\\');
            return schraegstrichstelle < 0
                ? Pfad
                : Pfad[(schraegstrichstelle + 1)..];
        }
    }

    public string Beschreibung => Art == Aenderungsart.Neu ? Name + " neu" : Name + " ersetzen";
}
