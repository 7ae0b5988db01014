/*
 * Message kinds and the keep, retry or discard verdicts.
 */
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

public enum Meldungsart { Info, Erfolg, Fehler }

public enum Sendeurteil { Behalten, Wiederholen, Verwerfen }
