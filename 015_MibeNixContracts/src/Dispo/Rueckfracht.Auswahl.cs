namespace MibeNix.Contracts.Dispo;

/// <summary>Ein Wunsch aus einer Wunschliste. Firmen und Fracht kommen als Text.</summary>
/// <param name="VonFirma">Hier soll die Rückfracht starten.</param>
/// <param name="Fracht">Diese Ware soll mit.</param>
/// <param name="NachFirma">Hier soll sie abgegeben werden.</param>
public sealed record Rueckfrachtwunsch(int AnhaengerId, string VonFirma, string Fracht, string NachFirma);

/// <summary>
/// Offered return load for an outbound job: where the freight starts and goes, its tonnes, km and
/// price in cents, and which start companies can supply it.
/// </summary>
public sealed record Rueckfrachtauswahl(
    int HinId,
    int Spiel,
    string VonStadt,
    string NachStadt,
    decimal Tonnen,
    int Km,
    long PreisCents,
    Rueckfrachtstart[] Starts)
{
    /// <summary>
    /// Game 1 shows dollars; every other game value shows euros.
    /// </summary>
    public string Zeichen => Spiel == 1 ? "$" : "€";
    /// <summary>
    /// PreisCents 123456 renders as 1,234.56 with the currency sign; the culture comes from
    /// Anzeigetext.
    /// </summary>
    public string Preistext => Anzeigetext.Text("{0:N1} t, {1:N0} km, {2:N0} {3}", Tonnen, Km, (decimal)PreisCents / 100m, Zeichen);
}

/// <param name="Name">Klarname der Firma.</param>
/// <param name="Token">Spieltoken der Firma.</param>
public sealed record Spielfirma(string Name, string Token);

/// <param name="Firmentoken">Spieltoken der Firma.</param>
/// <param name="Frachttoken">Token der Fracht, nicht der Name.</param>
/// <param name="Richtung">0 verlädt, 1 nimmt an.</param>
public sealed record Frachtzuordnung(string Firmentoken, string Frachttoken, int Richtung);

public static class Rueckfrachtregeln
{
    public const int Verlaedt = 0;
    public const int NimmtAn = 1;

    /// <summary>
    /// Only one return load per outbound job: any linked job that is not cancelled blocks a new
    /// one, while cancelled ones free the slot again.
    /// </summary>
    public static bool Moeglich(Fahrauftrag hin, int anhaengerId, IEnumerable<Fahrauftrag> alle)
        => hin.IstUebernommen && hin.RueckfrachtZu is null && hin.PreisCents is > 0 && hin.Tonnen is > 0m
            && hin.HatAnhaenger(anhaengerId) && !alle.Any(auftrag => auftrag.RueckfrachtZu == hin.Id && auftrag.Zustand != Fahrauftragszustand.Abgebrochen);

    /// <summary>
    /// Exact, case-sensitive text match on start company, freight name and target company name.
    /// </summary>
    public static bool Passt(Rueckfrachtauswahl auswahl, Rueckfrachtwunsch wunsch)
        => auswahl.Starts.Any(start => start.Firma == wunsch.VonFirma
            && start.Ladungen.Any(ladung => ladung.Fracht == wunsch.Fracht && ladung.Ziele.Contains(wunsch.NachFirma)));

    /// <summary>Je Startfirma die Frachten, die sie verlädt, samt den Firmen, die sie annehmen.</summary>
    /// <param name="frachten">Token zu Klarname.</param>
    /// <param name="zuordnungen">Welche Firma welche Fracht verlädt oder annimmt.</param>
    public static Rueckfrachtstart[] Baue(
        IEnumerable<Spielfirma> startfirmen,
        IEnumerable<Spielfirma> zielfirmen,
        IReadOnlyDictionary<string, string> frachten,
        IEnumerable<Frachtzuordnung> zuordnungen)
    {
        // Materialised once because the assignments are scanned twice below.
        var felder = zuordnungen.ToList();
        var versand = felder.Where(zeile => zeile.Richtung == Verlaedt).Select(zeile => Schluessel(zeile.Firmentoken, zeile.Frachttoken)).ToHashSet();
        var annahme = felder.Where(zeile => zeile.Richtung == NimmtAn).Select(zeile => Schluessel(zeile.Firmentoken, zeile.Frachttoken)).ToHashSet();
        var ziele = zielfirmen.ToList();
        // Sorting follows the current culture and ignores case, so order can change with the
        // user's language.
        var ordnung = StringComparer.CurrentCultureIgnoreCase;

        // Companies sharing a name form one start; a freight counts if any of their tokens ships
        // it.
        return startfirmen
            .GroupBy(firma => firma.Name)
            .Select(start => new Rueckfrachtstart(
                start.Key,
                frachten
                    .Where(fracht => start.Any(firma => versand.Contains(Schluessel(firma.Token, fracht.Key))))
                    .GroupBy(fracht => fracht.Value)
                    .Select(gruppe => new Rueckfrachtladung(
                        gruppe.Key,
                        ziele
                            .Where(ziel => gruppe.Any(fracht => annahme.Contains(Schluessel(ziel.Token, fracht.Key))))
                            .Select(ziel => ziel.Name)
                            .Distinct()
                            .OrderBy(name => name, ordnung)
                            .ToArray()))
                    .Where(ladung => ladung.Ziele.Length > 0)
                    .OrderBy(ladung => ladung.Fracht, ordnung)
                    .ToArray()))
            .Where(start => start.Ladungen.Length > 0)
            .OrderBy(start => start.Firma, ordnung)
            .ToArray();
    }

    /// <summary>
    /// Lowercased keys make company and freight tokens match regardless of case.
    /// </summary>
    private static string Schluessel(string firma, string fracht) => firma.ToLowerInvariant() + "|" + fracht.ToLowerInvariant();
}
