/*
 * Launches the Avalonia desktop app after passing the arguments to Zweitkonto.LiesAus, choosing
 * its log target from an environment variable.
 */
using System;
using Avalonia;
using Avalonia.Logging;
using MibeNix.Oberflaeche;
using MibeNix.Oberflaeche.Dienste;

namespace MibeNix.Desktop;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        Zweitkonto.LiesAus(args);
        BaueApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BaueApp()
    {
        AppBuilder app = AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont();

        // Only exactly "1" logs warnings and above to standard error; an unset variable or any
        // other value uses trace output.
        bool protokoll = Environment.GetEnvironmentVariable("PS_PROTOKOLL") == "1";
        if (protokoll)
        {
            return app.LogToTextWriter(Console.Error, LogEventLevel.Warning);
        }
        return app.LogToTrace();
    }
}
