namespace MibeNix.Contracts.Companies;

/// <summary>Die Einstellungen des Betatester-Programms, wie die Pfadseite sie zeigt.</summary>
public sealed record Betatestereinstellungen(
    int MindestAuftraege,
    int MindestKontoTage,
    int SperreNachAblehnungTage,
    int EntzugNachTagenOhneBewertung,
    int WarnungAbTagen,
    DateTime? LetzterLaufAm,
    DateTime? NaechstePruefungAm);

/// <summary>Die gewünschten neuen Einstellungen.</summary>
public sealed record Betatestereinstellungenwunsch(
    int MindestAuftraege,
    int MindestKontoTage,
    int SperreNachAblehnungTage,
    int EntzugNachTagenOhneBewertung,
    int WarnungAbTagen);
