using System.ComponentModel;
using System.Windows.Input;

namespace MibeNix.Fahrt;

/// <summary>
/// Die Pannenhilfe mit Hinweis und Knopf zum Rufen.
/// </summary>
public interface IPannenhilfe : INotifyPropertyChanged
{
    /// <summary>
    /// Whether the breakdown hint is shown at all.
    /// </summary>
    bool Zeigen { get; }

    string Titel { get; }

    string Text { get; }

    /// <summary>
    /// Whether Rufen can be triggered right now.
    /// </summary>
    bool KannRufen { get; }

    string Knopftext { get; }

    ICommand Rufen { get; }

    /// <summary>
    /// Company licence plate and its country, shown with the hint.
    /// </summary>
    string Firmenkennzeichen { get; }

    string Firmenkennzeichenland { get; }
}
