/*
 * Sealed record whose display strings are computed on every read from its fields via
 * Jobagenturregeln.
 */
using System.Text.Json;

namespace MibeNix.Contracts.Companies
{
     public sealed record Kibewerber(int Id, string Name, int Erfahrung, int Schadensneigung, decimal Monatsbrutto)
        {
            public string Erfahrungstext => Jobagenturregeln.Erfahrungstext(Erfahrung);
            public string Fahrstiltext   => Jobagenturregeln.Fahrstiltext(Schadensneigung);
            public string Lohntext       => Jobagenturregeln.Lohntext(Monatsbrutto);
            /// <summary>
            /// The fee is constant and ignores the record's fields; N0 drops decimals and uses the
            /// current culture's group separators.
            /// </summary>
            public string Gebuehrtext    => $"{10000m:N0} € Vermittlung";
        }
}
