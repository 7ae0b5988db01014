/*
 * Declares the four values of the Savegamebanner enum.
 */
using MibeNix.Contracts.Dispo;
using MibeNix.Telemetrie;

namespace MibeNix.ViewModels;

public enum Savegamebanner { Zu, Laeuft, Wolke, KeinProfil }
