using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MibeNix.Bausteine;

/// <summary>Zeigt eine Bilddatei groß über dem Fenster; ein Klick oder Esc, Enter, Leertaste schließt sie.</summary>
public sealed class Bildschau : Window
{
    private Bildschau(ImageSource bild)
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = new SolidColorBrush(Color.FromArgb(0xE6, 0, 0, 0));
        WindowState = WindowState.Maximized;
        ShowInTaskbar = false;
        Content = new Image { Source = bild, Margin = new Thickness(60), Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
        MouseLeftButtonUp += (_, _) => Close();
        KeyDown += (_, e) => { if (e.Key is Key.Escape or Key.Return or Key.Space) Close(); };
    }

    /// <summary>Ein fehlender oder unlesbarer Pfad öffnet kein Fenster.</summary>
    public static void Zeige(string? pfad, Window? ueber = null)
    {
        if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return;
        BitmapImage bild;
        try
        {
            bild = new BitmapImage();
            bild.BeginInit();
            bild.CacheOption = BitmapCacheOption.OnLoad;
            bild.UriSource = new Uri(pfad);
            bild.EndInit();
        }
        catch (Exception fehler) when (fehler is IOException or NotSupportedException or ArgumentException or FileFormatException or UnauthorizedAccessException) { return; }

        var fenster = new Bildschau(bild) { Owner = ueber ?? Application.Current?.MainWindow };
        if (fenster.Owner is not null) fenster.ShowDialog();
        else fenster.Show();
    }
}
