/*
 * Display models for the error dashboard: a traffic-light tile per area, hourly bars, version
 * labels and chart markers. The tone strings match those returned by Ereigniswissen.Ampel, and the
 * boolean properties let a view style each state without comparing strings.
 */
namespace MibeNix.Contracts.Companies;

public sealed class Ereignisampel
{
    public string Bereich { get; init; } = "";
    public int Anzahl { get; init; }
    public string Schild { get; init; } = "";
    public string Ton { get; init; } = "gruen";
    public bool Gewaehlt { get; init; }
    public bool IstGruen => Ton == "gruen";
    public bool IstGelb => Ton == "gelb";
    public bool IstRot => Ton == "rot";
    public bool IstGrau => Ton == "grau";
    /// <summary>
    /// True for green, grey and any tone outside the four known ones; only yellow and red count as
    /// abnormal.
    /// </summary>
    public bool ZahlNormal => !IstGelb && !IstRot;
    public string Etikett => Bereich.ToUpperInvariant();
}

public sealed class Ereignisstunde
{
    public int Anzahl { get; init; }
    public double Hoehe { get; init; }
    public bool Hoch { get; init; }
    public string Marke { get; init; } = "";
    public bool HatMarke => Marke.Length > 0;
    /// <summary>
    /// Hoehe appears to be a 0–1 share scaled to a bar height with a minimum of 2, so an empty hour
    /// stays visible: 0.3 gives 30, 0 gives 2, and Kleinbalken maps 0.5 to 28.
    /// </summary>
    public double Balken => Math.Max(2, Hoehe * 100);
    public double Kleinbalken => Math.Max(2, Hoehe * 56);
}

public sealed class Ereignisfassung
{
    public string Text { get; init; } = "";
    public bool Neueste { get; init; }
    public bool Alt => !Neueste;
}

public sealed class Ereignismarke
{
    public double Stelle { get; init; }
    public string Text { get; init; } = "";
}
