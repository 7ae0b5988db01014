using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Dienste;

/// <summary>Zeigt Hinweis-, Neuigkeiten- und Adventskalenderfenster an.</summary>
public interface IHinweisgeber
{
    Task ZeigeAsync(string titel, string text);
    Task ZeigeNeuigkeitAsync(NeuigkeitViewModel neuigkeit);
    Task ZeigeAdventskalenderAsync(AdventskalenderViewModel kalender);
    Task WarteBisVornAsync();
}
