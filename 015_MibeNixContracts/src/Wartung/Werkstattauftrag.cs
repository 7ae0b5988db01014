/*
 * Holds a workshop order as an immutable record: vehicle, branch, state, timestamps, hours, cost
 * and line items. Computed properties derive display text from these fields, with the boolean
 * state checks feeding the text properties. Restzeit measures FertigAm against the current UTC
 * time, and Fertigtext turns that span into minute or hour wording. All display strings go through
 * Anzeigetext.Text with format arguments.
 */
using MibeNix.Contracts.Companies;
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Wartung;

public sealed record Werkstattauftrag(int Id,
    int NiederlassungId,
    string Niederlassung,
    Fahrzeugart Fahrzeugart,
    int FahrzeugId,
    string Fahrzeug,
    string Kennzeichen,
    bool Extern,
    Werkstattzustand Zustand,
    string ErteiltVon,
    DateTime ErteiltAm,
    string Mechaniker,
    DateTime? UebernommenAm,
    DateTime? FertigAm,
    DateTime? AbgeschlossenAm,
    int Stunden,
    Decimal Kosten,
    int Spiel,
    Werkstattposten[] Posten) {
    /// <summary>
    /// Excluded from JSON, so after deserialization it keeps its default unless set through init.
    /// </summary>
    [JsonIgnore]
    public Firmenart Herkunft { get; init; }


    public Boolean Offen { get => Zustand is Werkstattzustand.Offen; }

    public Boolean InArbeit { get => Zustand is Werkstattzustand.InArbeit; }

    public Boolean Laeuft { get => Offen || InArbeit; }

    public Boolean Fertig { get => Zustand is Werkstattzustand.Fertig; }

    public Boolean IstAnhaenger { get => Fahrzeugart is Fahrzeugart.Anhaenger; }

    /// <summary>
    /// A Spiel value of 1 selects the dollar sign; any other value selects the euro sign.
    /// </summary>
    public Boolean Ats { get => Spiel is 1; }
    public String Zeichen { get => Ats ? "$" : "€"; }

    public String Kostentext { get => $"{Kosten:N0} {Zeichen}"; }

    public String Stundentext { get => Werkstattauftragsregeln.Stundentext(Stunden); }

    public String Postentext { get => String.Join(", ", Posten.Select(p => p.Name)); }

    public String Werkstatttext { get => Extern ? Anzeigetext.Text("Fremde Werkstatt") : Anzeigetext.Text("Werkstatt {0}", Niederlassung); }

    public String Zustandstext
    {
        // Any state other than the three named ones falls through to the cancelled text.
        get => Zustand switch
        {
            Werkstattzustand.Offen => Anzeigetext.Text("wartet auf einen Mechaniker"),
            Werkstattzustand.InArbeit => Extern
                ? Anzeigetext.Text("in der fremden Werkstatt")
                : !String.IsNullOrEmpty(Mechaniker)
                    ? Anzeigetext.Text("in Arbeit bei {0}", Mechaniker)
                    : Anzeigetext.Text("in Arbeit"),
            Werkstattzustand.Fertig => Anzeigetext.Text("fertig"),
            _ => Anzeigetext.Text("abgebrochen")
        };
    }

    /// <summary>
    /// A missing FertigAm becomes MinValue, so the result is zero, as it is for any past finish
    /// time.
    /// </summary>
    public TimeSpan Restzeit { get { DateTime Zeit = FertigAm ?? DateTime.MinValue; return Zeit > DateTime.UtcNow ? Zeit - DateTime.UtcNow : TimeSpan.Zero; } }

    public String Fertigtext
    {
        get
        {
            // Only orders in work with a finish time get text; every other case returns an empty
            // string.
            if (!InArbeit || this.FertigAm is not DateTime Fertig) { return ""; }

            TimeSpan Rest = Restzeit;
            if (Rest <= TimeSpan.Zero) { return Anzeigetext.Text("wird gerade abgeschlossen"); }
            // Truncated minutes with a floor of 1: 20 seconds left shows 1, 59.9 minutes shows 59.
            if (Rest.TotalMinutes < 60d) { return Anzeigetext.Text("fertig in {0} Minuten", Math.Max(1, (Int32)Rest.TotalMinutes)); }

            // Rounds away from zero: 89 minutes gives 1 hour (one-hour text), 90 minutes gives 2
            // hours plus the local finish time.
            Int32 Stunden = (Int32)Math.Round(Rest.TotalHours, MidpointRounding.AwayFromZero);
            return Stunden is 1 ? Anzeigetext.Text("fertig in einer Stunde") : Anzeigetext.Text("fertig in {0} Stunden, um {1:HH:mm}", Stunden, Fertig.ToLocalTime());
        }
    }

    public String Erteilttext { get => Anzeigetext.Text("erteilt von {0}, {1:dd.MM.yyyy HH:mm}", ErteiltVon, ErteiltAm.ToLocalTime()); }
}
