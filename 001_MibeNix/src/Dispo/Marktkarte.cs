using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Dispo;

/// <summary>
/// Eine Karte im Frachtmarkt. Sie hält den Auftrag und die Anzeige, die aus ihm rechnet.
/// </summary>
public sealed partial class Marktkarte : ObservableObject
{
    /// <summary>
    /// An empty anhaengertext means no trailer fits; the card then shows a fallback text, while
    /// AnhaengerDa keeps the real answer.
    /// </summary>
    public Marktkarte(Frachtangebot angebot, Marktablauf ablauf, string resttext, string anhaengertext)
    {
        Angebot = angebot;
        Ablauf = ablauf;
        Resttext = resttext;
        // The test must use the passed-in value, not the property, because the property is never
        // empty after this line.
        Anhaengertext = anhaengertext.Length > 0 ? anhaengertext : Uebersetzung.Text("keiner passt");
        AnhaengerDa = anhaengertext.Length > 0;
    }

    /// <summary>Der Auftrag.</summary>
    public Frachtangebot Angebot { get; }

    /// <summary>Der Ablauf des Angebots.</summary>
    public Marktablauf Ablauf { get; }

    /// <summary>Die Ladung, die noch frei ist.</summary>
    public string Resttext { get; }

    /// <summary>Der Trailer, der passt, als Text.</summary>
    public string Anhaengertext { get; }

    /// <summary>Ob ein Trailer passt.</summary>
    public bool AnhaengerDa { get; }

    /// <summary>Ob der Auftrag ein Grossauftrag ist.</summary>
    public bool IstGross => Angebot.IstGrossauftrag;

    /// <summary>Ob die Karte aufgeklappt ist.</summary>
    [ObservableProperty]
    private bool _offen;
}
