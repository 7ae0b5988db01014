/*
 * Main application sections and the two-state bot filter.
 */
namespace MibeNix.ViewModels;

public enum Bereich { Dashboard, Fahrt, Auftraege, Finanzen, Spedition, Profil, Statistik, Dispo, Savegame }

public enum Botfilter { Offen, Erledigt }
