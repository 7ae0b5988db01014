using CommunityToolkit.Mvvm.Input;

namespace MibeNix.ViewModels;

/// <summary>
/// Das Neuigkeiten-Fenster. Es zeigt, wie das Händler-Handy als App geht.
/// </summary>
public sealed partial class NeuigkeitViewModel
{
    /// <summary>
    /// Wer das gesehen hat, speichert diesen Satz unter seinem Schlüssel. Weil
    /// "-2" am Ende steht, zeigt das Fenster das neue Video auch denen, die den
    /// alten Schlüssel schon hinter sich haben.
    /// </summary>
    public const string Schluessel = "handy-app-video-2";

    // Zwei getrennte YouTube-Videos, die zusammen das eine Video ergeben.
    private const string Teil1 = "https://www.youtube.com/watch?v=zhc0tkz8898";
    private const string Teil2 = "https://www.youtube.com/watch?v=VZOdKQneXuM";

    /// <summary>
    /// The texts are looked up through Uebersetzung on every read, so they follow the current
    /// language.
    /// </summary>
    public string Titel => Uebersetzung.Text("Die Handy-App im Video");

    public string Text => Uebersetzung.Text(
        "So verwaltest du deine Spedition mit dem Android-Handy von unterwegs. "
        + "Das Video gibt es in zwei Teilen. Klick auf ein Bild, das Video läuft auf YouTube.");

    public string Hinweis => Uebersetzung.Text(
        "Dieses Fenster findest du jederzeit wieder im Menü unter \"Neuigkeiten\".");

    /// <summary>
    /// These thumbnail addresses carry the same video ids as Teil1 and Teil2, so a changed video id
    /// must be changed in both places, or the picture shows a different video.
    /// </summary>
    public string VorschaubildTeil1 => "https://i.ytimg.com/vi/zhc0tkz8898/maxresdefault.jpg";
    public string VorschaubildTeil2 => "https://i.ytimg.com/vi/VZOdKQneXuM/maxresdefault.jpg";

    /// <summary>
    /// The generator exposes this as SpieleTeil1Command; the part opens in the browser through
    /// Shellgrundlage, not inside the window.
    /// </summary>
    [RelayCommand]
    private static void SpieleTeil1() => Shellgrundlage.Oeffne(Teil1);

    [RelayCommand]
    private static void SpieleTeil2() => Shellgrundlage.Oeffne(Teil2);
}
