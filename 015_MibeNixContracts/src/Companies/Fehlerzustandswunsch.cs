using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Was der Admin an einem Eintrag aendern will.</summary>
public sealed record Fehlerzustandswunsch(
    int Zustand,
    string? Notiz = null
);
