using System.Text.Json;
using System.Text.Json.Serialization;

namespace MibeNix.Services;

/// <summary>
/// Ein Spielerprofil: sein Name und sein Pfad.
/// </summary>
public sealed record Spielerprofil(string Name, string Pfad);
