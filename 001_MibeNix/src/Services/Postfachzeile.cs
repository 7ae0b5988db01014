using System.ComponentModel;

namespace MibeNix.Contracts.Companies;

/// <summary>Eine Nachricht im Postfach. <see cref="BezugId"/> nennt das Ticket, in das sie führt.</summary>
public sealed class Postfachzeile : INotifyPropertyChanged
{
    private bool _gelesen;

    public int Id { get; init; }
    /// <summary>Die Art der Nachricht, etwa "ticket" oder "system"; die Oberfläche nimmt sie als Stilklasse.</summary>
    public string Art { get; init; } = "";
    public string Titel { get; init; } = "";
    public string Text { get; init; } = "";
    public DateTime Zeit { get; init; }
    public int BezugId { get; init; }

    public bool Gelesen
    {
        get => _gelesen;
        set
        {
            if (_gelesen == value) return;
            _gelesen = value;
            PropertyChanged?.Invoke(this, new(nameof(Gelesen)));
            PropertyChanged?.Invoke(this, new(nameof(Ungelesen)));
        }
    }

    public bool Ungelesen => !Gelesen;
    /// <summary>Ob die Nachricht zu einem Ticket führt.</summary>
    public bool Fuehrt => BezugId > 0;
    public string Zeitangabe => Zeit.ToLocalTime().ToString("g");
    public string Vorschau => (Text.Split('\n', 2)[0] is var zeile && zeile.Length > 90 ? zeile[..90] + "…" : zeile).Trim();

    public event PropertyChangedEventHandler? PropertyChanged;
}

/// <summary>Wie viele Nachrichten im Postfach noch ungelesen sind.</summary>
public sealed record Postfachstand(int Ungelesen);
