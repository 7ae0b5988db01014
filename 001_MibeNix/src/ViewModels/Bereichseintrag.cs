using CommunityToolkit.Mvvm.ComponentModel;

using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Ein Eintrag in der Bereichsleiste einer Zentrale.
/// <para>
/// <b>REGEL:</b> Der Name und die Erklärung kommen vom
/// Dienst unverändert; die Bildfläche formuliert keinen
/// einzigen Satz selbst und erfindet keine Zahl.
/// </para>
/// <para>
/// Die Sperrung folgt nur der Rolle
/// (<c>Adminbereiche.Darf</c>).
/// </para>
/// </summary>
public sealed partial class Bereichseintrag : ObservableObject
{
    /// <summary>Legt einen Eintrag aus einer Bereichsinfo und der Rolle an.</summary>
    /// <param Name="info">Der Begriff samt seinem Wortlaut.</param>
    /// <param Name="eigene">Die Rolle der angemeldeten Person.</param>
    public Bereichseintrag(Bereichsinfo info, Systemrolle eigene)
    {
        Info = info;
        // Darf and Sperrgrund are computed once from the role passed in and never raise change
        // notifications, so a different role needs a new entry.
        Darf = Adminbereiche.Darf(eigene, info.Bereich);
        // The reason is fetched whether or not the role may use the area, so Sperrgrund is set
        // even when Darf is true.
        Sperrgrund = Adminbereiche.Sperrgrund(eigene, info.Bereich);
    }

    /// <summary>Der Begriff mit seinem Wortlaut.</summary>
    public Bereichsinfo Info
    {
        // Bereich, Name and Erklaerung all read through Info, so they are fixed for the entry's
        // lifetime and never notify either.
        get;
    }
    /// <summary>Der Bereichsschlüssel.</summary>
    public Adminbereich Bereich => Info.Bereich;
    /// <summary>Der Anzeigename, unverändert vom Dienst.</summary>
    public string Name => Info.Name;
    /// <summary>Die Erklärung, unverändert vom Dienst.</summary>
    public string Erklaerung => Info.Erklaerung;
    /// <summary>Ob die Rolle diesen Begriff führen darf.</summary>
    public bool Darf
    {
        // Gesperrt is always the inverse of this value, so only Darf and Wartet can change how the
        // entry looks through role or count. Wartet changes notify the text and colour flags; the
        // three colour flags stay false while Wartet is zero.
        get;
    }
    /// <summary>Gegenteil von <see cref="Darf" />.</summary>
    public bool Gesperrt => !Darf;
    /// <summary>Der fertige Satz, warum der Begriff gesperrt ist.</summary>
    public string Sperrgrund
    {
        get;
    }

    /// <summary>Der Wartetext hinter dem Begriff.</summary>
    public string Wartetext =>
        Eingangsregeln.Anzeige(Wartet);

    /// <summary>Ob ein Wartetext angezeigt wird.</summary>
    public bool ZeigeWartet => Wartet > 0;

    /// <summary>Ob der Begriff im roten Ton erscheint: <see cref="Wartet" /> und laut.</summary>
    public bool ZeigeRot =>
        ZeigeWartet && Eingangsregeln.Ton(Bereich) == Kachelton.Achtung;

    /// <summary>Ob der Begriff im gelben Ton erscheint: <see cref="Wartet" /> und Hinweis.</summary>
    public bool ZeigeGelb =>
        ZeigeWartet && Eingangsregeln.Ton(Bereich) == Kachelton.Hinweis;

    /// <summary>Ob der Begriff im grauen Ton erscheint: <see cref="Wartet" /> und neutral.</summary>
    public bool ZeigeGrau =>
        ZeigeWartet && Eingangsregeln.Ton(Bereich) == Kachelton.Neutral;

    /// <summary>
    /// Ob der Begriff gerade gewählt ist. Nur die Bildfläche
    /// benutzt das Kennzeichen.
    /// </summary>
    [ObservableProperty]
    private bool _gewaehlt;

    /// <summary>
    /// Wie viele Menschen gerade warten. Null versteckt den
    /// Wartetext; ein Wert darüber zeigt den Satz und färbt
    /// den Begriff nach dem Ton seines Bereichs. Die
    /// Bildfläche zählt nichts selbst, sie führt nur, was
    /// zum Bereich gemeldet wird.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Wartetext))]
    [NotifyPropertyChangedFor(nameof(ZeigeWartet))]
    [NotifyPropertyChangedFor(nameof(ZeigeRot))]
    [NotifyPropertyChangedFor(nameof(ZeigeGelb))]
    [NotifyPropertyChangedFor(nameof(ZeigeGrau))]
    private int _wartet;
}
