using System.Windows;
using System.Windows.Input;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Das Fenster, das den Fortschritt eines Updates Datei fuer Datei zeigt.
/// </summary>
public partial class Updatefenster : Window
{
    public Updatefenster(Updateanzeige anzeige)
    {
        InitializeComponent();
        DataContext = anzeige;
    }

    private void GriffGezogen(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws unless the left button is down, hence the check.
        if (e.ButtonState == MouseButtonState.Pressed)
            DragMove();
    }

    /// <summary>
    /// Zeigt das Fenster und kehrt erst zurueck, wenn sein Inhalt wirklich gezeichnet ist.
    /// </summary>
    public static async Task<Updatefenster> ZeigeAsync(Updateanzeige anzeige)
    {
        var fenster = new Updatefenster(anzeige);
        var gezeigt = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        void Beim(object? sender, EventArgs e) => gezeigt.TrySetResult();
        // Subscribing before Show ensures the first ContentRendered is not missed.
        fenster.ContentRendered += Beim;
        fenster.Show();
        fenster.Activate();
        // Continuations run asynchronously, so the caller resumes after the rendering event
        // handler has returned.
        await gezeigt.Task;
        fenster.ContentRendered -= Beim;
        return fenster;
    }

    /// <summary>
    /// Zeigt das Fenster, ohne auf das Zeichnen zu warten.
    /// </summary>
    public static Updatefenster Zeige(Updateanzeige anzeige)
    {
        var fenster = new Updatefenster(anzeige);
        fenster.Show();
        fenster.Activate();
        return fenster;
    }
}
