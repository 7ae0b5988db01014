using System.Diagnostics;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Startet ein Spiel über seinen Steam-Link. Der Mac spricht keine Spielprotokolle;
/// er reicht den Start an Steam weiter, das die Sitzung dem Spiel überlässt.
/// </summary>
public sealed class MacSpielstart : MibeNix.Fahrt.ISpielstart
{
    private const string Ets2AppId = "227300";
    private const string AtsAppId = "270880";

    /// <summary>
    /// Only the default Steam library under the user's Application Support is checked; games in
    /// other libraries count as not installed.
    /// </summary>
    private static string SteamSpiele => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
        "Library", "Application Support", "Steam", "steamapps", "common");

    public bool Ets2Installiert => Installiert("Euro Truck Simulator 2");

    public bool AtsInstalliert => Installiert("American Truck Simulator");

    /// <summary>
    /// TruckersMP is never offered on the Mac, matching the empty StarteTruckersMp.
    /// </summary>
    public bool TruckersMpInstalliert => false;

    public void StarteEts2() => Starte(Ets2AppId);

    public void StarteAts() => Starte(AtsAppId);

    public void StarteTruckersMp()
    {
    }

    /// <summary>
    /// A game counts as installed when its bundle folder "&lt;name&gt;/&lt;name&gt;.app" exists.
    /// </summary>
    private static bool Installiert(string spiel) =>
        Directory.Exists(Path.Combine(SteamSpiele, spiel, spiel + ".app"));

    private static void Starte(string appId)
    {
        try
        {
            Process.Start(new ProcessStartInfo("open", "steam://rungameid/" + appId)
            {
                UseShellExecute = false
            })?.Dispose();
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // Steam nicht da: der Start ist nicht möglich, mehr nicht.
        }
    }
}
