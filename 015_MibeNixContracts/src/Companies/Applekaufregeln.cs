namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Regeln rund um den Apple-Kauf.
/// <para>
/// Nur für die Handy-App.
/// </para>
/// </summary>
public static class Applekaufregeln
{
    /// <summary>Gehören muss der Kauf zum erwarteten Bundle-Namen aus Apples Kaufbeleg.</summary>
    public const string BundleId = "com.mibenix.app";

    /// <summary>
    /// Die sieben Tage Probezeit.
    /// </summary>
    public const string ProbezeitProdukt = "com.mibenix.app.probezeit7";

    /// <summary>Die Freischaltung.</summary>
    public const string FreischaltungProdukt = "com.mibenix.app.freischaltung";

    /// <summary>Der Kauf fand in Apples echter Umgebung statt.</summary>
    public const string Liveumgebung = "Production";

    /// <summary>
    /// Der Kauf fand in Apples Prüfumgebung statt.
    /// </summary>
    public const string Testumgebung = "Sandbox";

    /// <summary>Vierhundertneunundvierzig Cent.</summary>
    public const int PreisCents = 449;

    /// <summary>Höchstlänge einer signierten Transaktion.</summary>
    public const int SignaturHoechstens = 16_000;

    /// <summary>Art des Kaufs aus der Produktkennung.</summary>
    public static Applekaufart Art(string produktId) => produktId switch
    {
        ProbezeitProdukt => Applekaufart.Probezeit,
        FreischaltungProdukt => Applekaufart.Freischaltung,
        _ => Applekaufart.Unbekannt,
    };

    /// <summary>
    /// Was gegen einen Kauf spricht, oder nichts, wenn er gilt.
    /// <para>
    /// Ein Kauf aus der Prüfumgebung wird nur für ein Konto angenommen, das dafür
    /// freigeschaltet ist.
    /// </para>
    /// </summary>
    public static string? Beanstandung(Appletransaktion kauf, Guid kontoToken, bool darfTesten)
    {
        // The checks run in a fixed order and only the first failing reason is returned, so a
        // foreign bundle is reported even if the account and refund state would also fail.
        if (kauf.BundleId != BundleId)
            return "Der Kauf gehört nicht zu dieser App.";
        if (Art(kauf.ProduktId) == Applekaufart.Unbekannt)
            return "Diesen Kauf kennt die App nicht.";
        // A null KontoToken never equals the given Guid, so a purchase without an account token is
        // always rejected here.
        if (kauf.KontoToken != kontoToken)
            return "Der Kauf gehört zu einem anderen Konto.";
        // A refunded purchase is rejected before the environment is looked at, so refunds count in
        // the live and test environments alike.
        if (kauf.WiderrufenAm != null)
            return "Dieser Kauf wurde von Apple zurückerstattet.";
        // The comparison is exact and case-sensitive: only "Production" is accepted without the
        // test permission.
        if (kauf.Umgebung == Liveumgebung)
            return null;
        // "Sandbox" is accepted only when darfTesten is set; any other environment string is
        // rejected whatever the permission.
        return kauf.Umgebung == Testumgebung && darfTesten
            ? null
            : kauf.Umgebung == Testumgebung
                ? "Testkäufe sind für dieses Konto nicht freigeschaltet."
                : "Der Kauf kommt aus einer unbekannten Umgebung.";
    }

    /// <summary>
    /// Ob eine Meldungsart von Apple einen Widerruf bedeutet.
    /// </summary>
    public static bool IstWiderruf(string meldungsart) =>
        meldungsart == "REFUND" || meldungsart == "REVOKE";
}
