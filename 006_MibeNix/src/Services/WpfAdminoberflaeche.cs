/*
 * Implements IAdminoberflaeche with WPF: clipboard copy, a save-file dialog and a yes/no warning
 * question. Each method works synchronously and returns an already completed task.
 */
using Microsoft.Win32;
using MibeNix.ViewModels;

namespace MibeNix.Services;

public sealed class WpfAdminoberflaeche : IAdminoberflaeche
{
    public Task KopiereAsync(string text)
    {
        System.Windows.Clipboard.SetText(text);
        return Task.CompletedTask;
    }

    public Task<string?> SpeicherortAsync(string vorschlag, string art, string endung)
    {
        // Example: art "CSV" and endung "csv" give the filter "CSV (*.csv)|*.csv".
        var dialog = new SaveFileDialog { FileName = vorschlag, Filter = $"{art} (*.{endung})|*.{endung}" };
        // ShowDialog returns a nullable bool; cancel or close yields null.
        return Task.FromResult(dialog.ShowDialog() == true ? dialog.FileName : null);
    }

    public Task<bool> FrageAsync(string titel, string text) =>
        Task.FromResult(System.Windows.MessageBox.Show(
            text, titel,
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes);
}
