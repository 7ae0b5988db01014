/*
 * Declares three enumerations without explicit values; reordering members changes their underlying
 * integers, since numbering follows declaration order.
 */
namespace MibeNix.ViewModels;

public enum Fahrtenreiter
{
    Fahrten,
    Papierkorb
}

public enum SpeditionsUnterreiter
{
    Mitarbeiter,
    Finanzen,
    Fuhrpark,
    Partnerschaften,
    Bewerbungen,
    Verlauf,
    Verwaltung
}

public enum Fahrzeugeingriffsart
{
    Kennzeichen,
    Werkstatt,
    Zuweisung
}
