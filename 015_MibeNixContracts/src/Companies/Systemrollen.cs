using System.Collections.Generic;

namespace MibeNix.Contracts.Companies
{
    /// Die Teamrollen an einer Stelle, für Adminpanel und Rollenvergabe.
    public static class Systemrollen
    {
        /// Die höchste Stufe.
        public const Systemrolle Hoechste = Systemrolle.Supervisor;

        /// Wer ins Adminpanel darf: jede Rolle außer Keine.
        public static bool DarfInsAdminpanel(Systemrolle rolle) => rolle != Systemrolle.Keine;

        /// Wer eine Teamrolle vergibt, der Superadmin und der Supervisor.
        public static bool DarfVergeben(Systemrolle rolle) => rolle is Systemrolle.Superadmin or Systemrolle.Supervisor;

        /// Wer eine bestimmte andere Stufe verleiht.
        /// Der Supervisor setzt jede Stufe; alle andern dürfen nur eine echt unter der eigenen Stufe setzen.
        public static bool DarfVergeben(Systemrolle eigene, Systemrolle ziel)
        {
            // Only Superadmin and Supervisor pass, so a Moderator or Supporter never grants a
            // role.
            if (!DarfVergeben(eigene)) return false;
            // Compares enum values, so this depends on their numeric order; the Supervisor may
            // also grant Supervisor.
            return eigene == Systemrolle.Supervisor || ziel < eigene;
        }

        /// Wer im Adminpanel alles tun darf, nur der Supervisor.
        public static bool DarfAllesImAdminpanel(Systemrolle rolle) => rolle == Systemrolle.Supervisor;

        /// Der Anzeigename einer Stufe.
        public static string Name(Systemrolle rolle) => rolle switch
        {
            Systemrolle.Superadmin => Anzeigetext.Text("Superadmin"),
            Systemrolle.Supervisor => Anzeigetext.Text("Supervisor"),
            Systemrolle.Supporter => Anzeigetext.Text("Supporter"),
            Systemrolle.Moderator => Anzeigetext.Text("Moderator"),
            _ => Anzeigetext.Text("Keine"),
        };

        /// Die vergebbaren Rollen in der Reihenfolge der Auswahl.
        public static IReadOnlyList<Systemrolle> Vergebbar =>
            [Systemrolle.Keine, Systemrolle.Supporter, Systemrolle.Moderator, Systemrolle.Superadmin, Systemrolle.Supervisor];

        /// Wandelt einen Wert aus der Datenbank in die Stufe, jeder andere Wert auf nichts über die Anmeldung hinaus.
        public static Systemrolle Gesund(int wert) => System.Enum.IsDefined(typeof(Systemrolle), wert) ? (Systemrolle)wert : Systemrolle.Keine;
    }
}
