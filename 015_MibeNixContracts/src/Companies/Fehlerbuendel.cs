using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Mehrere Fehlereintraege, die alle dieselbe Behebung bekommen</summary>
public sealed record Fehlerbuendel(IReadOnlyList<int> Ids);
