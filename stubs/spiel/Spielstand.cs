// Stand-in for the game's profile and save (Euro Truck Simulator 2 / American Truck Simulator): the profile folder under the
// user's documents with a quick save in text form (SiiNunit), in the blocks that Spielkonto, Speicherstandbearbeiter and
// Spielstandschreiber read and write (economy, bank, player with its own trailer, companies with their freight offers).
using System.Globalization;
using System.Text;

/// <summary>Das Profil des Spielers und was sein Spielstand von der Karte kennt.</summary>
sealed class Profil
{
    public string Name { get; init; } = "Fahrer";
    public long Geld { get; init; }
    public long Erfahrung { get; init; }
    /// <summary>Je Stadt die Firmen dort, als Kennungen des Spiels (etwa "berlin": ["tradeaux", "sellplan"]).</summary>
    public Dictionary<string, List<string>> Firmen { get; init; } = [];
    /// <summary>Die Frachten im Frachtmarkt, als Kennungen; jede Firma bietet eine davon an.</summary>
    public List<string> Frachten { get; init; } = ["goods"];
    /// <summary>Der Aufbau (body_type) des eigenen Anhängers, etwa curtainside; leer, wenn der Spieler keinen hat.</summary>
    public string Anhaenger { get; init; } = "";
}

/// <summary>Das Speichern des Spiels: profiles/&lt;Profilname hexadezimal&gt;/profile.sii und save/quicksave mit game.sii und info.sii.</summary>
static class Spielstand
{
    /// <summary>Der Anhänger, den jedes Angebot des Frachtmarkts stellt.</summary>
    private const string Auflieger = "scs.box.single_3.curtain";

    /// <returns>Der Ordner des Stands.</returns>
    public static string Speichere(Profil profil, bool ats, long spielzeit, string? laufendeFracht)
    {
        var ordner = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create),
            ats ? "American Truck Simulator" : "Euro Truck Simulator 2", "profiles", Convert.ToHexString(Encoding.UTF8.GetBytes(profil.Name)));
        var stand = Directory.CreateDirectory(Path.Combine(ordner, "save", "quicksave")).FullName;
        Schreibe(Path.Combine(stand, "game.sii"), Spiel(profil, spielzeit, laufendeFracht));
        Schreibe(Path.Combine(stand, "info.sii"), Datei([Einheit("save_container", "_nameless.1", "name: \"\"",
            $"info_money_account: {profil.Geld}", $"info_players_experience: {profil.Erfahrung}")]));
        // Nach dem Stand: das Profil ist das zuletzt gespielte, wie das Spiel es beim Speichern hinterlässt.
        Schreibe(Path.Combine(ordner, "profile.sii"), Datei([Einheit("user_profile", "_nameless.1", $"profile_name: \"{profil.Name}\"",
            $"cached_experience: {profil.Erfahrung}")]));
        return stand;
    }

    private static string Spiel(Profil profil, long spielzeit, string? laufendeFracht)
    {
        var firmen = profil.Firmen.SelectMany(stadt => stadt.Value.Select(firma => $"{firma}.{stadt.Key}")).ToList();
        var eigener = profil.Anhaenger.Length > 0;
        string[] anhaenger = eigener ? ["trailers: 1", "trailers[0]: _nameless.6"] : ["trailers: 0"];
        var einheiten = new List<string>
        {
            Einheit("economy", "_nameless.2", $"game_time: {spielzeit}", $"experience_points: {profil.Erfahrung}"),
            Einheit("bank", "_nameless.3", $"money_account: {profil.Geld}"),
            Einheit("player", "_nameless.4", [$"current_job: {(laufendeFracht is null ? "null" : "_nameless.5")}", .. anhaenger,
                "assigned_trailer: null"]),
        };
        if (laufendeFracht is not null)
            einheiten.Add(Einheit("player_job", "_nameless.5", $"cargo: cargo.{laufendeFracht}"));
        if (eigener)
        {
            einheiten.Add(Einheit("trailer", "_nameless.6", "trailer_definition: _nameless.7"));
            einheiten.Add(Einheit("trailer_def", "_nameless.7", $"body_type: {profil.Anhaenger}"));
        }
        // Jede Firma: ein Angebot zur nächsten Firma der Liste, mit einem Anhängerplatz auf ihrem Hof.
        for (var i = 0; i < firmen.Count; i++)
        {
            var angebot = $"_nameless.a.{i + 1:x}";
            einheiten.Add(Einheit("company", $"company.volatile.{firmen[i]}", "job_offer: 1", $"job_offer[0]: {angebot}", "cargo_offer_seeds: 1", $"cargo_offer_seeds[0]: {spielzeit + i}",
                "discovered: false", "reserved_trailer_slot: nil"));
            einheiten.Add(Einheit("job_offer_data", angebot, $"target: \"{firmen[(i + 1) % firmen.Count]}\"",
                $"expiration_time: {spielzeit + 1440}", "urgency: 0", "shortest_distance_km: 0", "ferry_time: 0", "ferry_price: 0",
                $"cargo: cargo.{profil.Frachten[i % profil.Frachten.Count]}", "company_truck: null", $"trailer_variant: trailer.{Auflieger}",
                $"trailer_definition: trailer_def.{Auflieger}", "units_count: 20", "fill_ratio: 1", "trailer_place: 1",
                $"trailer_place[0]: ({Zahl(1000f * i)}, 0, {Zahl(-500f * i)}) (1; 0, 0, 0)"));
        }
        return Datei(einheiten);
    }

    private static string Datei(IEnumerable<string> einheiten) => "SiiNunit\n{\n" + string.Join("\n", einheiten) + "}\n";

    private static string Einheit(string art, string kennung, params string[] felder) =>
        $"{art} : {kennung} {{\n" + string.Concat(felder.Select(feld => $" {feld}\n")) + "}\n";

    /// <summary>Wie das Spiel Gleitkommazahlen in Plätze schreibt: 0 lesbar, sonst die Bits hexadezimal hinter &amp;.</summary>
    private static string Zahl(float wert) => wert == 0f ? "0" : "&" + BitConverter.SingleToUInt32Bits(wert).ToString("x8", CultureInfo.InvariantCulture);

    /// <summary>Erst daneben, dann an seinen Ort: wer den Stand liest, sieht nie eine halbe Datei.</summary>
    private static void Schreibe(string pfad, string text)
    {
        File.WriteAllText(pfad + ".neu", text);
        File.Move(pfad + ".neu", pfad, true);
    }
}
