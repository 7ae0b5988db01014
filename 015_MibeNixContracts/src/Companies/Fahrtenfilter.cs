namespace MibeNix.Contracts.Companies;

/// <summary>Ein Filter der Fahrtenliste im Adminpanel.</summary>
public enum Fahrtenfilter { Alle, Laufend, Liegt, Abgeliefert, Abgebrochen, Auffaellig, Papierkorb }
