using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>Einer der festen Zeitraeume fuer die Ankuendigung einer Stelle.</summary>
public sealed record Ankuendigungsdauer(string Name, int Tage);
