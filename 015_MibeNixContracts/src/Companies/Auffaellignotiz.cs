namespace MibeNix.Contracts.Companies;

/// <summary>Der Teamvermerk zu einer auffälligen Fahrt, wie ihn ein Bearbeiter sendet.</summary>
public sealed record Auffaellignotiz(string Text);
