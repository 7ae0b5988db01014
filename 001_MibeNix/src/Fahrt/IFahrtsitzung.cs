namespace MibeNix.Fahrt;

/// <summary>
/// Die laufende Sitzung mit ihrem Nutzer.
/// </summary>
public interface IFahrtsitzung
{
    /// <summary>
    /// The user of the running session.
    /// </summary>
    Fahrtnutzer? Nutzer { get; }
}
