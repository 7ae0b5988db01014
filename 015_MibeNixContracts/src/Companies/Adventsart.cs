namespace MibeNix.Contracts.Companies;

/// <summary>Was hinter einem Türchen steckt.</summary>
public enum Adventsart { Geld, Werkstatt, Tanken, Xp, Fuehrerschein, Abzeichen, Titel }

/// <summary>Warum der Kalender für ein Konto (nicht) offen ist.</summary>
public enum Adventsgrund { Keiner, Zeitraum, ZuNeu, Nichtverfuegbar, NichtAngemeldet }

/// <summary>Wie ein Türchen gerade steht.</summary>
public enum Adventszustand { Zu, Heute, Offen, Verpasst }
