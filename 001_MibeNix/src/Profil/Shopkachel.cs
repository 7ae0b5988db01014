using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.Profil;

/// <summary>Ein Shopartikel im Katalog, und was an ihm gemacht werden kann.</summary>
public sealed partial class Shopkachel : ObservableObject {
    public Shopkachel(Shopartikel artikel) {
        Artikel = artikel;
    }

    public Shopartikel Artikel { get; }

    /// <summary>
    /// A change of AlsGeschenk flips the button caption and which of the two buttons is visible, so
    /// all three must be re-announced.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Kaufknopftext))]
    [NotifyPropertyChangedFor(nameof(ZeigeKaufknopf))]
    [NotifyPropertyChangedFor(nameof(ZeigeGekauft))]
    private bool _alsGeschenk;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeKaufknopf))]
    [NotifyPropertyChangedFor(nameof(ZeigeGekauft))]
    private bool _gehoertDir;

    public string Kaufknopftext {
        get {
            return AlsGeschenk ? Uebersetzung.Text("Verschenken") : Uebersetzung.Text("Kaufen");
        }
    }

    /// <summary>Ob noch gekauft oder verschenkt werden kann.</summary>
    public bool ZeigeKaufknopf {
        get {
            // An owned article can still be bought as a gift. ZeigeGekauft is exactly the negation
            // of this, so only one of the two is ever shown.
            return !GehoertDir || AlsGeschenk;
        }
    }

    /// <summary>Wer es schon hat, braucht es kein zweites Mal.</summary>
    public bool ZeigeGekauft {
        get {
            return GehoertDir && !AlsGeschenk;
        }
    }
}
