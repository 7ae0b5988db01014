namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Eine Wegmarke der Ansage: wie weit bis dorthin, wie sie angesagt wird und wie sie heißt.
/// </summary>
/// <param name="Meter">Die Wegstrecke bis zu ihr.</param>
/// <param name="Text">Der Text, den die Ansage spricht.</param>
/// <param name="Name">Der Name der Wegmarke.</param>
public sealed record Ansagestufe(double Meter, string Text, string Name);

/// <summary>
/// Die Stufen der Ansage und wo der Fahrer gerade steht.
/// </summary>
/// <param name="Stufen">Die Wegmarken der Ansage.</param>
/// <param name="JetztSekunden">Die Zeit, die jetzt noch bleibt.</param>
/// <param name="JetztMeter">Die Strecke, die jetzt noch bleibt.</param>
public sealed record Ansagetakt(IReadOnlyList<Ansagestufe> Stufen, double JetztSekunden, double JetztMeter);
