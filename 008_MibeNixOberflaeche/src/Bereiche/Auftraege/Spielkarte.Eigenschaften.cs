/*
 * Declares the styled properties through which this map control receives drivers, trailers, start
 * and end towns and companies, a lock text, a shop command, a game kind and two flags, and builds
 * the tile layers it draws. Schichten turns a map layout and a set of names in aus into layers,
 * and uses Rahmen to give each visible level a bounding frame.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows.Input;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class Spielkarte : UserControl
{
  public static readonly StyledProperty<IEnumerable<FahrerStand>?> FahrerProperty =
    AvaloniaProperty.Register<Spielkarte, IEnumerable<FahrerStand>?>(nameof(Fahrer));

  public static readonly StyledProperty<IEnumerable<Kartenanhaenger>?> AnhaengerProperty =
    AvaloniaProperty.Register<Spielkarte, IEnumerable<Kartenanhaenger>?>(nameof(Anhaenger));

  public static readonly StyledProperty<string?> SperrtextProperty =
    AvaloniaProperty.Register<Spielkarte, string?>(nameof(Sperrtext));

  public static readonly StyledProperty<ICommand?> ShopKommandoProperty =
    AvaloniaProperty.Register<Spielkarte, ICommand?>(nameof(ShopKommando));

  public static readonly StyledProperty<bool> MerktLetzteProperty =
    AvaloniaProperty.Register<Spielkarte, bool>(nameof(MerktLetzte));

  public static readonly StyledProperty<bool> IstAktivProperty =
    AvaloniaProperty.Register<Spielkarte, bool>(nameof(IstAktiv));

  public static readonly StyledProperty<SpielArt> SpielProperty =
    AvaloniaProperty.Register<Spielkarte, SpielArt>(nameof(Spiel));

  public static readonly StyledProperty<string?> VonStadtProperty =
    AvaloniaProperty.Register<Spielkarte, string?>(nameof(VonStadt));
  public static readonly StyledProperty<string?> NachStadtProperty =
    AvaloniaProperty.Register<Spielkarte, string?>(nameof(NachStadt));
  public static readonly StyledProperty<string?> VonFirmaProperty =
    AvaloniaProperty.Register<Spielkarte, string?>(nameof(VonFirma));
  public static readonly StyledProperty<string?> NachFirmaProperty =
    AvaloniaProperty.Register<Spielkarte, string?>(nameof(NachFirma));

  private static List<Kartenschicht>? Schichten(Kartenaufbau? aufbau, IReadOnlySet<string> aus)
  {
    // A missing layout yields null rather than an empty list.
    if (aufbau is null) return null;
    // When AllesAn holds for aus, the cells of every level merge into one layer at aufbau.Voll
    // with no frame; cells whose first two entries match are kept once.
    if (aufbau.AllesAn(aus))
      return [new Kartenschicht(
        aufbau.Voll,
        null,
        aufbau.Ebenen.SelectMany(ebene => ebene.Zellen).DistinctBy(zelle => (zelle[0], zelle[1])).ToArray())];
    // Otherwise each level from Sichtbare becomes its own layer, read from its folder plus
    // "/Tiles" and framed by Rahmen.
    return aufbau.Sichtbare(aus)
      .Select(ebene => new Kartenschicht(ebene.Ordner + "/Tiles", Rahmen(ebene), ebene.Zellen))
      .ToList();
  }

  private static float[]? Rahmen(Kartenebene ebene)
  {
    // A level with no cells or an empty Braucht array gets no frame.
    if (ebene.Zellen.Length == 0 || ebene.Braucht.Length == 0) return null;
    // Example: cells with x from 3 to 5 give left 3*2000-2000=4000 and right (5+2)*2000=14000, one
    // cell of margin on each side.
    const float kante = 2000f;
    return
    [
      ebene.Zellen.Min(zelle => zelle[0]) * kante - kante,
      ebene.Zellen.Min(zelle => zelle[1]) * kante - kante,
      (ebene.Zellen.Max(zelle => zelle[0]) + 2) * kante,
      (ebene.Zellen.Max(zelle => zelle[1]) + 2) * kante,
    ];
  }

  /// <summary>
  /// Being static, one instance is shared by every Spielkarte.
  /// </summary>
  static readonly Livekartengedaechtnis Gedaechtnis = new();
}
