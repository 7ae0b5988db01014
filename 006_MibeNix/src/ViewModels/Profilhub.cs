using MibeNix.Services;

namespace MibeNix.ViewModels
{
    /// <summary>
    /// Anzeigemodell einer Profilkarte.
    /// </summary>
    public sealed record Profilkarte(Spielerprofil Profil, bool Aktiv, bool Wolke)
    {
        /// <summary>Name des Profils, so wie er in Listen und Überschriften erscheint.</summary>
        public string Name => Profil.Name;

        /// <summary>Pfad des Profilordners auf dem Laufwerk.</summary>
        public string Pfad => Profil.Pfad;

        /// <summary>Zweibuchstabiges Kürzel des Profilnamens in Großbuchstaben.</summary>
        public string Kuerzel => Profil.Name.Length < 2 ? Profil.Name.ToUpperInvariant() : Profil.Name[..2].ToUpperInvariant();
    }

    /// <summary>Anzeigemodell eines Speicherstandes in der Stände-Ansicht.</summary>
    public sealed record Standkarte(Speicherstand Stand)
    {
        /// <summary>Bezeichnung des Standes.</summary>
        public string Titel => Stand.Bezeichnung;

        /// <summary>Datums- und Zeitangabe des letzten Abspeicherns.</summary>
        public string Zeit => Stand.Geschrieben.ToString("dd.MM.yyyy, HH:mm 'Uhr'", System.Globalization.CultureInfo.CurrentCulture);

        /// <summary>Gibt an, ob es sich um die Schnellspeicherung handelt.</summary>
        public bool IstSchnell => Stand.Name == "quicksave";

        /// <summary>Kürzel des Standes: SS, A oder die ersten drei Zeichen des Namens.</summary>
        public string Kuerzel => Stand.Name switch
        {
            "quicksave" => "SS",
            "autosave" => "A",
            _ => Stand.Name.Length <= 3 ? Stand.Name : Stand.Name[..3]
        };

        /// <summary>Geld des Standes.</summary>
        public string Geld => Stand.Geld is { } geld
            ? $"{geld:N0} €"
            : "unbekannt";

        /// <summary>Erfahrungspunkte des Standes.</summary>
        public string Erfahrung => Stand.Erfahrung is { } erfahrung
            ? $"{erfahrung:N0} XP"
            : "unbekannt";
    }
}
