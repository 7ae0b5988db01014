/*
 * Saves a double-resolution PNG snapshot of the Belegkarte element to a file the user picks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.IO;

namespace MibeNix.Finanzen;

public partial class FinanzenView : UserControl
{
    public FinanzenView() { InitializeComponent(); }

    private void AufBelegSpeichern(object sender, RoutedEventArgs e)
    {
        if (DataContext is not FinanzenViewModel vm) return;
        var dlg = new SaveFileDialog { FileName = $"Ueberweisung-{vm.BelegNummer}.png", DefaultExt = ".png", Filter = "PNG|*.png" };
        // Cancelling the dialog writes nothing.
        if (dlg.ShowDialog() != true) return;
        int width = (int)Belegkarte.ActualWidth;
        int height = (int)Belegkarte.ActualHeight;
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            // Drawing through a VisualBrush at the origin captures the card without its offset in
            // the surrounding layout.
            dc.DrawRectangle(new VisualBrush(Belegkarte), null, new Rect(0, 0, width, height));
        }
        // Doubling the pixels at 192 DPI keeps the logical size, so a 300×200 card becomes a
        // 600×400-pixel image.
        var bmp = new RenderTargetBitmap(width * 2, height * 2, 192, 192, PixelFormats.Pbgra32);
        bmp.Render(dv);
        var enc = new PngBitmapEncoder();
        enc.Frames.Add(BitmapFrame.Create(bmp));
        using var fs = File.Create(dlg.FileName);
        enc.Save(fs);
    }
}
