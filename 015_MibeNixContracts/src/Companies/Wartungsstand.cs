/*
 * Describes whether maintenance is running and whether one is planned, and builds the status line
 * shown for it.
 */
namespace MibeNix.Contracts.Companies;

/// <summary>Ob gerade Wartung läuft und was geplant ist.</summary>
public sealed class Wartungsstand {
    public bool An { get; init; }
    public DateTime? Seit { get; init; }
    public string? Von { get; init; }
    public bool AusPlan { get; init; }
    public DateTime? Bis { get; init; }
    public DateTime? PlanAb { get; init; }
    public int PlanMinuten { get; init; }
    public int PlanVorwarnung { get; init; }
    public string? PlanVon { get; init; }

    public string Grund { get; init; } = "";
    public string PlanText { get; init; } = "";

    /// <summary>Eine Wartung ist geplant.</summary>
    public bool HatPlan => PlanAb is not null;

    public string Zustand => An ? "Wartung läuft" : "Alles offen";

    /// <summary>
    /// While maintenance is running, the local start time and the name of whoever switched it on
    /// are added only when they are set. The reason always follows, even when it is empty.
    /// </summary>
    public string Zeile => An
        ? $"Wartung läuft{(Seit is { } s ? $" seit {DateTime.SpecifyKind(s, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}" : "")}"
            + $"{(Von is { Length: > 0 } von ? ", von " + von : "")}. Grund: {Grund}"
        : "Die Anmeldung ist offen.";
}
