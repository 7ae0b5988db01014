/*
 * Code-behind for the finance view: a pointer press on the veil closes the open sheet through the
 * view model, and saving asks the user for a PNG file and writes the receipt card into it at
 * double resolution.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using System.IO;
using MibeNix.Finanzen;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    public FinanzenAnsicht()
    {
        InitializeComponent();
    }

    private void AufSchleierGeklickt(object sender, PointerPressedEventArgs e)
    {
        // Acts only while the sheet is open, so presses otherwise do nothing.
        if (this.DataContext is FinanzenViewModel vm && vm.BlattOffen)
        {
            vm.SchliesseBlattCommand.Execute(null);
        }
    }

    private async void AufBelegSpeichern(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is not FinanzenViewModel vm) return;

        TopLevel? topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null) return;

        IStorageProvider storage = topLevel.StorageProvider;

        FilePickerSaveOptions optionen = new FilePickerSaveOptions
        {
            SuggestedFileName = $"Ueberweisung-{vm.BelegNummer}.png",
            DefaultExtension = "png",
            FileTypeChoices = new[] { FilePickerFileTypes.ImagePng }
        };

        IStorageFile? datei = await storage.SaveFilePickerAsync(optionen);
        // Null means the picker was cancelled, and nothing is written.
        if (datei == null) return;

        // The cast truncates before doubling: a width of 300.6 becomes 300, then 600 pixels.
        PixelSize groesse = new PixelSize(
            (int)Belegkarte.Bounds.Width * 2,
            (int)Belegkarte.Bounds.Height * 2);

        // 192 DPI matches the doubled pixel size, so the card keeps its layout size but renders
        // twice as sharp.
        using (RenderTargetBitmap bild = new RenderTargetBitmap(groesse, new Vector(96 * 2, 96 * 2)))
        {
            bild.Render(Belegkarte);
            await using Stream strom = await datei.OpenWriteAsync();
            bild.Save(strom, new PngBitmapEncoderOptions());
        }
    }
}
