/*
 * Requests to switch maintenance on or off with a reason, and to plan a maintenance window.
 */
using System;
namespace MibeNix.Contracts.Companies;

public sealed record Wartungswunsch(bool An, string Grund);

public sealed record Wartungsplanwunsch(DateTime Beginn, int Minuten, int Vorwarnung, string Text);
