/*
 * Read-only records that turn licence, role and filter data into localized display text for the
 * member card.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Auftragswache;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

public sealed record Scheinstand(Fuehrerschein Schein)
{
    public bool Abgelaufen => Schein.Abgelaufen;
    public bool Bald => !Schein.Abgelaufen && Schein.Verlaengerbar;
    public string Text => Schein.Kurztext;
    /// <summary>
    /// For example, a renewable licence with 2.3 days left rounds up to "noch 3 Tage". Math.Max
    /// keeps the count from going negative once the date has passed but the licence is not yet
    /// marked expired.
    /// </summary>
    public string Kurz => Schein.Abgelaufen
        ? Uebersetzung.Text("{0} abgelaufen", Schein.Spiel)
        : Schein.Verlaengerbar
            ? Uebersetzung.Text("{0} noch {1} Tage", Schein.Spiel,
                Math.Max(0, (int)Math.Ceiling((Schein.GueltigBis - DateTime.UtcNow).TotalDays)))
            : Uebersetzung.Text("{0} bis {1:dd.MM.}", Schein.Spiel, Schein.GueltigBis.ToLocalTime());
}

public sealed record Rollenknopf(RolleRow Rolle, bool Aktuell)
{
    public string Name => Rolle.Name;
    public string Farbe => Rolle.Farbe;
}

public sealed record Rollenfilter(int Id, string Name, int Anzahl)
{
    /// <summary>
    /// Id 0 is the catch-all entry and shows only the total count, without a name.
    /// </summary>
    public string Text => Id == 0 ? Uebersetzung.Text("Alle {0}", Anzahl) : Uebersetzung.Text("{0} {1}", Name, Anzahl);
}
