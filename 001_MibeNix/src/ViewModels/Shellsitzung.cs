using MibeNix.Contracts.Auth;

namespace MibeNix.ViewModels;

public abstract partial class Shellgrundlage
{
    /// <summary>Übernimmt Name, Bild, Firma und Rolle des Nutzers in die Leiste; ohne Nutzer leert sie sich.</summary>
    protected void UebernimmSitzung(SessionUser? nutzer)
    {
        IsSignedIn = nutzer is not null;
        HasCompany = nutzer?.CompanyId is not null;
        DisplayName = nutzer?.DisplayName ?? "";
        AvatarUrl = nutzer?.AvatarUrl;
        Spedition = nutzer?.CompanyName ?? "";
        Rolle = nutzer?.RoleName ?? "";
        OnPropertyChanged(nameof(Systemrollentext));
        OnPropertyChanged(nameof(ZeigeAdminpanel));
        MeldeRechte();
    }
}
