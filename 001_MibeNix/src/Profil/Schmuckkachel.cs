using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.Profil;

/// <summary>Ein Schmuckstueck im Profil, mit dem was mit dem eigenen Exemplar geht.</summary>
public sealed partial class Schmuckkachel : ObservableObject {
    public Schmuckkachel(Schmuckstueck stueck) {
        Stueck = stueck;
    }

    public Schmuckstueck Stueck { get; }

    /// <summary>
    /// Every derived property below reads Besitz, so each one must be listed here or the view keeps
    /// showing the old buttons and texts after ownership changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeKaufen))]
    [NotifyPropertyChangedFor(nameof(ZeigeTragen))]
    [NotifyPropertyChangedFor(nameof(ZeigeAblegen))]
    [NotifyPropertyChangedFor(nameof(Statustext))]
    [NotifyPropertyChangedFor(nameof(Zustandstext))]
    private Schmuckbesitz? _besitz;

    /// <summary>Nur wer es noch nicht hat, kauft.</summary>
    public bool ZeigeKaufen {
        get {
            return Besitz == null;
        }
    }

    /// <summary>Wer es hat und nicht traegt, traegt.</summary>
    public bool ZeigeTragen {
        get {
            // Besitz is copied into a local once so the null check and the read of Getragen use
            // the same object.
            Schmuckbesitz? besitz = Besitz;
            return besitz != null && !besitz.Getragen;
        }
    }

    /// <summary>Wer es traegt, legt es ab.</summary>
    public bool ZeigeAblegen {
        get {
            Schmuckbesitz? besitz = Besitz;
            return besitz != null && besitz.Getragen;
        }
    }

    /// <summary>Was mit dem Besitz ist.</summary>
    public string Statustext {
        get {
            return Besitz == null
                ? ""
                : Besitz.Getragen
                    ? Uebersetzung.Text("Gehört dir, du trägst es")
                    : Uebersetzung.Text("Gehört dir");
        }
    }

    /// <summary>Ob es getragen oder nur gekauft ist.</summary>
    public string Zustandstext {
        get {
            return Besitz == null ? "" : Besitz.Getragen ? Uebersetzung.Text("Getragen") : Uebersetzung.Text("Gekauft");
        }
    }

    /// <summary>Der Schmuck zur Vorschau, nur mit diesem Stueck besetzt.</summary>
    public Schmuck Vorschau {
        get {
            // The preview fills only the slot that matches the piece's kind. Any kind other than
            // Ohr or Kette falls into the third slot, and every other slot stays at zero or null.
            return Stueck.Art switch {
                Schmuckart.Ohr => new Schmuck(Stueck.Wert, 0, 0, null, null, 0, 0),
                Schmuckart.Kette => new Schmuck(0, Stueck.Wert, 0, null, null, 0, 0),
                _ => new Schmuck(0, 0, Stueck.Wert, null, null, 0, 0)
            };
        }
    }
}
