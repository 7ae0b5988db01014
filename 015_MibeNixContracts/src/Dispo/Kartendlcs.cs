using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Dispo
{
    /// <summary>
    /// Die bekannten Karten-DLCs beider Spiele (<c>0</c> = EDS, <c>1</c> = ATS).
    /// </summary>
    public static class Kartendlcs
    {
        /// <summary>
        /// Prüft, ob ein DLC mit dem angegebenen Spiel und Schlüssel bekannt ist — unabhängig
        /// vom An-Flag.
        /// </summary>
        public static bool Gibt(int spiel, string schluessel)
        {
            // The lookup compares both game and key with ordinal string equality, so a differing
            // case or the other game's number returns false.
            return Alle.Any(dlc => dlc.Spiel == spiel && dlc.Schluessel == schluessel);
        }

        /// <summary>
        /// Setzt das <c>An</c>-Flag der Grundwerte (<see cref="Alle"/>) anhand einer Menge
        /// abgeschalteter DLCs. Liegt ein DLC in der Menge, ist er ausgeschaltet
        /// (<c>An = false</c>); sonst ist er eingeschaltet (<c>An = true</c>).
        /// </summary>
        public static Kartendlc[] Mit(IReadOnlySet<(int Spiel, string Schluessel)> aus)
        {
            // A DLC counts as switched off only if both game number and key match an entry in the
            // set, since equal keys can occur in both games; an empty set yields every DLC with An
            // = true. Alle itself is never changed, because each call returns fresh copies made
            // with "with".
            return Alle.Select(dlc => dlc with { An = !aus.Contains((dlc.Spiel, dlc.Schluessel)) })
                .ToArray();
        }

        /// <summary>
        /// Alle bekannten Karten-DLCs (Grundwerte, alle <c>An = true</c>).
        /// Wird von <see cref="Mit(IReadOnlySet{ValueTuple{int,string}})"/> als Ausgangspunkt benutzt.
        /// </summary>
        public static IReadOnlyList<Kartendlc> Alle { get; } = new[]
        {
            new Kartendlc(0, "east", "Going East!", true),
            new Kartendlc(0, "north", "Scandinavia", true),
            new Kartendlc(0, "fr", "Vive la France!", true),
            new Kartendlc(0, "it", "Italia", true),
            new Kartendlc(0, "balt", "Beyond the Baltic Sea", true),
            new Kartendlc(0, "balkan_e", "Road to the Black Sea", true),
            new Kartendlc(0, "iberia", "Iberia", true),
            new Kartendlc(0, "balkan_w", "West Balkans", true),
            new Kartendlc(0, "greece", "Greece", true),
            new Kartendlc(0, "polar", "Nordic Horizons", true),
            new Kartendlc(0, "iceland", "Iceland", true),

            new Kartendlc(1, "nm", "New Mexico", true),
            new Kartendlc(1, "or", "Oregon", true),
            new Kartendlc(1, "wa", "Washington", true),
            new Kartendlc(1, "ut", "Utah", true),
            new Kartendlc(1, "id", "Idaho", true),
            new Kartendlc(1, "co", "Colorado", true),
            new Kartendlc(1, "wy", "Wyoming", true),
            new Kartendlc(1, "tx", "Texas", true),
            new Kartendlc(1, "mt", "Montana", true),
            new Kartendlc(1, "ok", "Oklahoma", true),
            new Kartendlc(1, "ks", "Kansas", true),
            new Kartendlc(1, "ne", "Nebraska", true),
            new Kartendlc(1, "ar", "Arkansas", true),
            new Kartendlc(1, "mo", "Missouri", true),
            new Kartendlc(1, "ia", "Iowa", true),
            new Kartendlc(1, "la", "Louisiana", true),
            new Kartendlc(1, "il", "Illinois", true),
            new Kartendlc(1, "sd", "South Dakota", true),
        };
    }
}
