using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;
using DomenTicket = MibeNix.Contracts.Companies.Ticket;
using DomenTicketklasse = MibeNix.Contracts.Companies.Ticketklasse;
using DomenTicketnachricht = MibeNix.Contracts.Companies.Ticketnachricht;
using DomenBenutzersteckbrief = MibeNix.Contracts.Companies.Benutzersteckbrief;

namespace MibeNix.ViewModels;

/// <summary>
/// Das AdminpanelViewModel bündelt den Steckbrief eines gesuchten Benutzers mit seinen Finanzen und den
/// Eingriffsdialogen, die Ticketliste mit ihren Zählern und die Namensanträge.
/// </summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// The ticket classes offered for selection, shared by every instance because the list is
    /// static. Items appear in the order listed here, so inserting a class changes its position in
    /// any list built from this one.
    /// </summary>
    private static readonly IReadOnlyList<Ticketklasse> _ticketklassen =
    [
        DomenTicketklasse.Rollenproblem,
        DomenTicketklasse.Kontosperrung,
        DomenTicketklasse.Finanzen,
        DomenTicketklasse.Technik,
        DomenTicketklasse.Namensantrag,
        DomenTicketklasse.Sonstiges,
    ];

    /// <summary>
    /// Der aufgeklappte Steckbrief zur gesuchten Loginkennung. Null, solange noch nichts gesucht wurde.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeSteckbrief))]
    [NotifyPropertyChangedFor(nameof(DarfSperren))]
    [NotifyPropertyChangedFor(nameof(Sperrknopftext))]
    [NotifyPropertyChangedFor(nameof(ZweitfensterAn))]
    [NotifyPropertyChangedFor(nameof(Zweitfenstertext))]
    [NotifyPropertyChangedFor(nameof(DarfRollenwechsel))]
    [NotifyPropertyChangedFor(nameof(ZeigeTreffer))]
    public partial DomenBenutzersteckbrief? Steckbrief { get; set; }

    /// <summary>
    /// Die Akte des gesuchten Benutzers.
    /// </summary>
    [ObservableProperty]
    public partial Benutzerakte? Akte { get; set; }

    /// <summary>
    /// Die Kontenzeilen des aufgeklappten Steckbriefs.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<string> Finanzzeilen { get; set; } = [];

    /// <summary>
    /// Die jüngsten Buchungen des aufgeklappten Steckbriefs.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<string> Finanzbuchungen { get; set; } = [];

    /// <summary>
    /// Whether the list of recent bookings is expanded. It starts collapsed and notifies no derived
    /// property, so views must read this flag directly.
    /// </summary>
    [ObservableProperty]
    public partial bool BuchungenOffen { get; set; } = false;

    /// <summary>
    /// Die frei eintragbare Begründung einer Sperre.
    /// </summary>
    [ObservableProperty]
    public partial string Sperrgrundtext { get; set; } = null!;

    /// <summary>
    /// Der gerade geöffnete Dialog am Steckbrief.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeNachrichtDialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeUmbenennenDialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeSperrDialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeEntsperrDialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeFinanzDialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeVerwarnDialog))]
    [NotifyPropertyChangedFor(nameof(ZeigeRollenDialog))]
    public partial Benutzerdialog BenutzerDialog { get; set; } = Benutzerdialog.Keiner;

    /// <summary>
    /// An wem der Eingriff vollzogen wird; daraus ergeben sich die Dialogtitel.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NachrichtDialogtitel))]
    [NotifyPropertyChangedFor(nameof(SperrDialogtitel))]
    [NotifyPropertyChangedFor(nameof(EntsperrDialogtitel))]
    [NotifyPropertyChangedFor(nameof(VerwarnDialogtitel))]
    public partial Eingriffziel? Eingriffziel { get; set; }

    /// <summary>
    /// Wie lange die Sperre den Benutzer aussperrt. Im Entsperrdialog nicht benötigt.
    /// </summary>
    [ObservableProperty]
    public partial Sperrdauer Sperrdauer { get; set; } = null!;

    /// <summary>
    /// Der künftige Name des Benutzers.
    /// </summary>
    [ObservableProperty]
    public partial string NeuerName { get; set; } = null!;

    /// <summary>
    /// Der Grund der Umbenennung.
    /// </summary>
    [ObservableProperty]
    public partial string Namensgrund { get; set; } = null!;

    /// <summary>
    /// Der genaue Wortlaut der Ermahnung.
    /// </summary>
    [ObservableProperty]
    public partial string Verwarntext { get; set; } = null!;

    /// <summary>
    /// Die Notiz für die Personalakte des Benutzers.
    /// </summary>
    [ObservableProperty]
    public partial string Teamnotiztext { get; set; } = null!;

    /// <summary>
    /// Der Filter der durchsuchbaren Ticketliste im Bereich "Tickets".
    /// </summary>
    [ObservableProperty]
    public partial Ticketfilter Ticketfilter { get; set; }

    /// <summary>
    /// The number of open tickets shown in the counters. It starts at zero and stays there until it
    /// is assigned. No other property is notified when it changes.
    /// </summary>
    [ObservableProperty]
    public partial int TicketsOffen { get; set; } = 0;

    /// <summary>
    /// The number of tickets counted as long-running. Like the other counters, it starts at zero
    /// and raises only its own change notification.
    /// </summary>
    [ObservableProperty]
    public partial int TicketsLange { get; set; } = 0;

    /// <summary>
    /// The number of tickets counted as assigned to the current staff member. It is set
    /// independently of the other counters, so nothing here keeps the counters consistent with each
    /// other.
    /// </summary>
    [ObservableProperty]
    public partial int TicketsBeiDir { get; set; } = 0;

    /// <summary>
    /// The number of resolved tickets. It starts at zero and nothing else is derived from it.
    /// </summary>
    [ObservableProperty]
    public partial int TicketsGeloest { get; set; } = 0;

    /// <summary>
    /// The ticket currently open in the queue, or null while none is open. Setting it also raises
    /// change notifications for ZeigeTicket and DarfAntworten, so both derived values must be
    /// computed from this property alone.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeTicket))]
    [NotifyPropertyChangedFor(nameof(DarfAntworten))]
    public partial DomenTicket? OffenesTicket { get; set; }

    /// <summary>
    /// Der Text für die Beantwortung einer Ticketnachricht.
    /// </summary>
    [ObservableProperty]
    public partial string Antworttext { get; set; } = null!;

    /// <summary>
    /// Der Grund zu einem Namensantrag.
    /// </summary>
    [ObservableProperty]
    public partial string Antragsgrund { get; set; } = null!;

    /// <summary>
    /// Der aufgeklappte Antragsreiter.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstAntraegeOffen))]
    [NotifyPropertyChangedFor(nameof(IstAntraegeErledigt))]
    [NotifyPropertyChangedFor(nameof(AntraegeLeertext))]
    public partial Antragsreiter Antragsreiter { get; set; }

    /// <summary>
    /// Wahr, wenn die geführte Liste keinen Eintrag hat.
    /// </summary>
    [ObservableProperty]
    public partial bool AntraegeLeer { get; set; } = false;

    /// <summary>
    /// Der in der Liste gewählte Namensantrag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatGewaehltenAntrag))]
    [NotifyPropertyChangedFor(nameof(KeinAntragGewaehlt))]
    public partial Namensantrag? GewaehlterAntrag { get; set; }

    /// <summary>
    /// Wahr, wenn der Antragsverlauf keinen Eintrag hat.
    /// </summary>
    [ObservableProperty]
    public partial bool AntragsverlaufLeer { get; set; } = false;
}
