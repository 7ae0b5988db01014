// Stand-in for a phone's host program (the Android/iOS app): it does only the host's part, starting
// the real App under a single-view lifetime and showing its MainView in a desktop window of phone size.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using Avalonia.Threading;
using MibeNix.Oberflaeche;

var wirt = new Handywirt();
var app = AppBuilder.Configure<App>()
    .UsePlatformDetect()
    .WithInterFont();
// PS_PROTOKOLL=1 schreibt Avalonias Warnungen ([Binding] ...) nach stderr, wie der Desktop-Start.
(Environment.GetEnvironmentVariable("PS_PROTOKOLL") == "1" ? app.LogToTextWriter(Console.Error, LogEventLevel.Warning) : app)
    .SetupWithLifetime(wirt);

var ende = new CancellationTokenSource();
var fenster = new Window { Title = "MibeNix (Handy)", Width = 400, Height = 820, Content = wirt.MainView };
wirt.Fenster = fenster;
fenster.Closed += (_, _) => ende.Cancel();
fenster.Show();
Dispatcher.UIThread.MainLoop(ende.Token);

/// <summary>Der Rahmen eines Handys: eine Ansicht, die App setzt und bei einem Sprachwechsel ersetzt.</summary>
internal sealed class Handywirt : ISingleViewApplicationLifetime
{
    private Control? _ansicht;

    public Window? Fenster { get; set; }

    public Control? MainView
    {
        get => _ansicht;
        set
        {
            _ansicht = value;
            if (Fenster != null) Fenster.Content = value;
        }
    }
}
