/*
 * Static converters for bindings. Logoadresse turns a logo path into an absolute address under the
 * API base, and Knotenpunkt maps a node's X and Y to a Point.
 */
using Avalonia;
using Avalonia.Data.Converters;
using MibeNix.Contracts.Companies;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
///     Rechnet eine relative Logo-Adresse in eine absolute um.
/// </summary>
public static class Partnerschaftswandler
{
    public static FuncValueConverter<string?, string?> Logoadresse { get; } =
        new(logoUrl =>
        {
            var datei = Logoregeln.Datei(logoUrl);
            // Null when no file part is found or its name is rejected, leaving the image without a
            // source.
            return datei is null || !Logoregeln.NameTaugt(datei)
                ? null
                : Logoregeln.Absolut(AppConfig.ApiBaseUrl, logoUrl);
        });

    public static FuncValueConverter<Verbundknoten?, Point> Knotenpunkt { get; } =
        new(knoten => knoten is null ? default : new Point(knoten.X, knoten.Y));
}
