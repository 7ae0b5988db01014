using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using IO = System.IO;

namespace MibeNix.Oberflaeche.Bausteine;

// Zeigt eine Bilddatei groß über dem Fenster; ein Klick oder eine Taste schließt sie.
public partial class Bildschau : Window
{
    public Bildschau() => InitializeComponent();

    // Klick, Esc, Enter oder Leertaste schließen das Fenster; das Bild wird dabei freigegeben.
    public static async Task ZeigeAsync(string? pfad, Window? ueber = null)
    {
        // A missing path or file opens no window at all.
        if (string.IsNullOrEmpty(pfad) || !IO.File.Exists(pfad))
            return;

        // Sofort gelesen: eine unlesbare Datei öffnet gar kein Fenster.
        Bitmap? bild;
        try { bild = new Bitmap(pfad); }
        catch (IO.IOException) { return; }             // weg oder gesperrt
        catch (NotSupportedException) { return; }
        catch (ArgumentException) { return; }

        var fenster = new Bildschau();
        fenster.Grossbild.Source = bild;                        // höchstens verkleinert, nie vergrößert
        // The bitmap belongs to this window alone and is released only when the window closes.
        fenster.Closed += (_, _) => bild.Dispose();

        // Without an owner, the window opens modeless and the call returns before the window
        // closes.
        Window? gast = ueber ?? Hauptfenster();
        if (gast is not null)
            await fenster.ShowDialog(gast);
        else
            fenster.Show();
    }

    private static Window? Hauptfenster()
        => (Avalonia.Application.Current?.ApplicationLifetime
            as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    private void AufKlick(object? sender, PointerReleasedEventArgs e) => Close();

    private void AufTaste(object? sender, KeyEventArgs e)
    {
        // Any other key leaves the picture open.
        if (e.Key is Key.Escape or Key.Return or Key.Space)
            Close();
    }
}
