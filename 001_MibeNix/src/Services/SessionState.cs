using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;

namespace MibeNix.Services;

/// <summary>
/// Hält den angemeldeten Benutzer fest.
/// </summary>
public sealed class SessionState
{
    /// <summary>Ob alle Rechte offen sind; hier immer aus.</summary>
    public const bool AlleRechteOffen = false;

    public SessionUser? User { get; private set; }


    /// <summary>Meldet sich, wenn die Sitzung sich ändert.</summary>
    public event Action? Changed;

    /// <summary>Benutzer und Sitzungsschlüssel der letzten Anmeldung.</summary>
    public string? Sitzungsschluessel { get; private set; }

    /// <summary>Merkt sich den Schlüssel einer gespeicherten Sitzung oder vergisst ihn.</summary>
    public void MerkeSchluessel(StoredSession? sitzung)
        => Sitzungsschluessel = sitzung is null ? null : $"{sitzung.UserId}:{sitzung.SessionKey}";

    /// <summary>
    /// Listeners are told after User is set, so they already read the new user.
    /// </summary>
    public void Set(SessionUser user)
    {
        User = user;
        Changed?.Invoke();
    }

    /// <summary>Wird ausgelöst, wenn eine zweite Firma der Art gewünscht wird.</summary>
    public event Action<Firmenart>? ZweiteFirmaGewuenscht;

    public void WuenscheZweiteFirma(Firmenart art)
        => ZweiteFirmaGewuenscht?.Invoke(art);

    public event Action<Firmenart>? SpeditionsxpGewuenscht;

    public void WuenscheSpeditionsxp(Firmenart art)
        => SpeditionsxpGewuenscht?.Invoke(art);

    /// <summary>Wird ausgelöst, wenn eine Seite geöffnet werden soll.</summary>
    public event Action<MibeNix.ViewModels.Bereich>? SeiteGewuenscht;

    public void WuenscheSeite(MibeNix.ViewModels.Bereich bereich)
        => SeiteGewuenscht?.Invoke(bereich);

    /// <summary>Der Eigentümer hat alle Rechte, sonst gelten die des Benutzers.</summary>
    private long EchteRechte
    {
        get
        {
            var u = User;
            // With no user, no right holds. The owner gets the full catalogue no matter what his
            // own permissions are.
            return u is null ? 0 : u.IsOwner ? Rechtekatalog.Alle : u.Permissions;
        }
    }

    public string Brillenname => "";

    public bool BrilleAuf => false;

    /// <summary>Die Rechte, die gelten.</summary>
    public long Rechte => EchteRechte;

    public bool Darf(Recht recht) => Rechtekatalog.Erlaubt(Rechte, recht);
}
