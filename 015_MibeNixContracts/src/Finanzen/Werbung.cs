/*
 * Describes bookable advertising offers and the state shown on the advertising screen, including
 * the labels for status and buttons.
 */
using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Finanzen;

public enum Werbeart { Banner, Schild }

public sealed record Werbeangebot(
    Werbeart Art, string Name, string Beschreibung,
    long PreisCents, DateTime? AktivBis, bool Ats)
{
    /// <summary>
    /// Expiry is compared with UtcNow, so AktivBis is treated as UTC; a null value means "not
    /// booked".
    /// </summary>
    public bool Aktiv => AktivBis.HasValue && AktivBis.Value > DateTime.UtcNow;
    public string Preistext => Steuerregeln.Betragstext(PreisCents, Ats);
    /// <summary>
    /// The Utc kind is set before ToLocalTime so that an unspecified stored time converts
    /// correctly.
    /// </summary>
    public string Statustext => AktivBis.HasValue && Aktiv
        ? Anzeigetext.Text("Läuft bis {0:dd.MM. HH:mm} Uhr",
            DateTime.SpecifyKind(AktivBis.Value, DateTimeKind.Utc).ToLocalTime())
        : Anzeigetext.Text("Nicht gebucht");
    public string Knopftext => Aktiv ? Anzeigetext.Text("Um 7 Tage verlängern") : Anzeigetext.Text("7 Tage buchen");
    public bool IstBanner => Art == Werbeart.Banner;
}

public sealed record Werbestand(
    IReadOnlyList<Werbeangebot> Angebote, IReadOnlyList<string> Sprueche, int Spruch, bool HatLogo);
