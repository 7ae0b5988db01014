using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>Das Ziel eines Eingriffs: Nutzer, Name und wahlweise eine Fahrt.</summary>
public sealed record Eingriffziel(int UserId, string Name, int? FahrtId = null);

/// <summary>Wie lange eine Sperre gelten soll. <c>null</c> heißt dauerhaft.</summary>
public sealed record Sperrdauer(string Name, int? Tage)
{
    /// <summary>Berechnet das Ende der Sperre aus einem festen Jetzt.</summary>
    public DateTime? Bis(DateTime jetztUtc) => Tage is { } tage ? jetztUtc.AddDays(tage) : null;

    /// <summary>Liefert den Anzeigenamen.</summary>
    public override string ToString() => Name;
}

/// <summary>Die Dauern, aus denen man eine Sperrdauer wählt.</summary>
public static class Sperrdauern
{
    /// <summary>Alle wählbaren Dauern.</summary>
    public static IReadOnlyList<Sperrdauer> Alle { get; } =
    [
        new Sperrdauer("1 Tag", 1),
        new Sperrdauer("7 Tage", 7),
        new Sperrdauer("30 Tage", 30),
        new Sperrdauer("dauerhaft", null),
    ];

    /// <summary>Die vorgewählte Dauer.</summary>
    public static Sperrdauer Vorgabe => Alle[1];
}

/// <summary>
/// Ein Knopf für einen Eingriff. Ist der Eingriff nicht erlaubt, steht der
/// Sperrgrund als Tipp am Knopf.
/// </summary>
public sealed record Benutzereingriffknopf(
    Benutzereingriff Eingriff,
    string Text,
    bool Darf,
    string Sperrgrund = "",
    bool Rot = false,
    bool Gruen = false)
{
    /// <summary>Der Normalton, wenn weder Rot noch Grün angefordert wird.</summary>
    public bool Normal => !Rot && !Gruen;

    /// <summary>Der Sperrgrund, wenn der Eingriff nicht erlaubt ist.</summary>
    public string? Tipp => !Darf && Sperrgrund.Length != 0 ? Sperrgrund : null;
}
