/*
 * A single static class handler receives every ButtonBase click in the application and forwards it
 * to the instance that most recently raised Loaded, which is held in a static field. That instance
 * drops the click unless the clicking button sits in its own window, the window is not minimized
 * and the mouse lies inside the window. Otherwise it takes an idle entry from a pool of at most
 * four popups, creating one on demand, and plays a storyboard on an image centred at the mouse
 * position. Separately, every size change re-clips the Flaeche element so that its bottom corners
 * are rounded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MibeNix.Views
{
    /// <summary>
    /// Die Adventsdeko: lässt bei Schaltflächenklicks im Fenster ein Geschenk an der
    /// Klickstelle aufspringen und schneidet sich unten mit abgerundeten Ecken ab.
    /// </summary>
    public partial class Weihnachtsdeko : UserControl
    {
        /// <summary>
        /// One reusable popup with its image and storyboard. Laeuft marks the entry busy from Zeige
        /// until the storyboard completes or Raeume runs, and the pool looks for free entries by
        /// checking it.
        /// </summary>
        private sealed class Geschenkanzeige
        {
            private readonly Popup _popup;
            private readonly Image _bild;
            private readonly Storyboard _ablauf;

            public bool Laeuft { get; private set; }

            public Geschenkanzeige(Storyboard ablauf, ImageSource anfangsbild)
            {
                _ablauf = ablauf;
                _bild = new Image
                {
                    Width = 60,
                    Height = 78,
                    IsHitTestVisible = false,
                    Source = anfangsbild,
                    RenderTransformOrigin = new Point(0.5, 0.5),
                    RenderTransform = new ScaleTransform(1.0, 1.0)
                };
                _popup = new Popup
                {
                    AllowsTransparency = true,
                    Placement = PlacementMode.Relative,
                    StaysOpen = true,
                    IsHitTestVisible = false,
                    Child = _bild
                };
                // Both subscriptions are removed again in Raeume.
                _popup.Opened += AufGeoeffnet;
                _ablauf.Completed += AufFertig;
            }

            public void Zeige(Window fenster, Point stelle)
            {
                Laeuft = true;
                _popup.PlacementTarget = fenster;

                // Das Bild wird um die Klickstelle zentriert.
                _popup.HorizontalOffset = stelle.X - 30;
                // Half the image size (60×78) is subtracted so the image centre lands on the
                // click. For example, a click at (200, 100) gives offsets 170 and 61, measured
                // from the window because Placement is Relative.
                _popup.VerticalOffset = stelle.Y - 39;
                _popup.IsOpen = true;
                // The storyboard is started as controllable, so that the later Stop(_bild) calls
                // can halt it.
                _ablauf.Begin(_bild, true);
            }

            public void Raeume()
            {
                _popup.Opened -= AufGeoeffnet;
                _ablauf.Completed -= AufFertig;
                _ablauf.Stop(_bild);
                _popup.IsOpen = false;
                Laeuft = false;
            }

            private void AufGeoeffnet(object sender, System.EventArgs e)
            {
                // The popup's HwndSource only exists once the popup is open, so the handle is
                // fetched here and handed to Weihnachtsaufsatz.MacheDurchklickbar.
                if (PresentationSource.FromVisual(_bild) is HwndSource quelle)
                {
                    Weihnachtsaufsatz.MacheDurchklickbar(quelle.Handle);
                }
            }

            private void AufFertig(object sender, System.EventArgs e)
            {
                // Stopping the storyboard, closing the popup and clearing Laeuft returns the entry
                // to the pool for the next click.
                _ablauf.Stop(_bild);
                _popup.IsOpen = false;
                Laeuft = false;
            }
        }

        private const int PoolGroesse = 4;
        private const double Eckradius = 8;
        /// <summary>
        /// Shared by all instances. The last one to load takes clicks, even while an earlier
        /// instance is still visible.
        /// </summary>
        private static Weihnachtsdeko _aktiv;

        private readonly List<Geschenkanzeige> _anzeigen = new();

        static Weihnachtsdeko()
        {
            // Statischer Handler für alle Schaltflächenklicks: wird nur einmal registriert,
            // die zuständige Deko wird über _aktiv gefunden.
            EventManager.RegisterClassHandler(
                typeof(System.Windows.Controls.Primitives.ButtonBase),
                System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                new System.Windows.RoutedEventHandler(AufKlick));
        }

        public Weihnachtsdeko()
        {
            InitializeComponent();
            SizeChanged += AufGroesse;
            Loaded += AufGeladen;
            Unloaded += AufEntladen;
        }

        private void AufGeladen(object sender, System.Windows.RoutedEventArgs e)
        {
            _aktiv = this;
        }

        private void AufGroesse(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Der Rand wird in zwei Flächen zerlegt und beides verbunden; der unten
            // abgerundete Schnitt bildet die Ecken des Fensters nach.
            double randhoehe = System.Math.Min(Eckradius * 2, ActualHeight);
            // Example for 300×100: the square-cornered part spans heights 0–92, and the rounded
            // part spans 84–100 with radius 8. Their union keeps the top corners square and rounds
            // only the bottom ones. Below a height of 16 the rounded part shrinks to the full
            // height and the other part to at most height minus 8.
            var pinsel = new RectangleGeometry(new Rect(0, 0,
                ActualWidth, System.Math.Max(0, ActualHeight - Eckradius)));
            var fuss = new RectangleGeometry(new Rect(0, ActualHeight - randhoehe,
                ActualWidth, randhoehe), Eckradius, Eckradius);
            var schnitt = new CombinedGeometry(GeometryCombineMode.Union, pinsel, fuss);
            schnitt.Freeze();
            Flaeche.Clip = schnitt;
        }

        private void AufEntladen(object sender, System.Windows.RoutedEventArgs e)
        {
            // Die Dekoration wird in Ansichten geteilt; Klicks gehören der, die zuletzt geladen wurde.
            if (ReferenceEquals(_aktiv, this))
            {
                _aktiv = null;
            }

            foreach (var anzeige in _anzeigen)
            {
                // Raeume unsubscribes and closes each popup so discarded entries fire nothing
                // more. After the next load the pool is rebuilt lazily.
                anzeige.Raeume();
            }
            _anzeigen.Clear();
        }

        private static void AufKlick(object sender, System.Windows.RoutedEventArgs e)
        {
            var deko = _aktiv;
            if (deko == null || !deko.IsVisible || !deko.IsEnabled)
            {
                return;
            }

            if (sender is DependencyObject quelle)
            {
                // For a class handler the sender is the clicked button itself.
                deko.LasseGeschenkAufspringen(quelle);
            }
        }

        private void LasseGeschenkAufspringen(DependencyObject quelle)
        {
            var fenster = Window.GetWindow(this);
            if (fenster == null || fenster.WindowState == System.Windows.WindowState.Minimized
                || !ReferenceEquals(Window.GetWindow(quelle), fenster))
            {
                return;
            }

            // Nur Klicks im Fensterraum; Aktionen in einem losgelösten Fenster lösen keinen
            // Sprung im Hauptfenster aus.
            Point stelle = Mouse.GetPosition(fenster);
            // The mouse position is used, not the button position, so a click raised from the
            // keyboard appears wherever the pointer is, or is dropped if the pointer is outside
            // the window.
            if (stelle.X < 0 || stelle.Y < 0
                || stelle.X > fenster.ActualWidth || stelle.Y > fenster.ActualHeight)
            {
                return;
            }

            var anzeige = _anzeigen.FirstOrDefault(a => !a.Laeuft);
            if (anzeige == null)
            {
                // When all four entries are still running, the click shows nothing.
                if (_anzeigen.Count >= PoolGroesse)
                {
                    return;
                }
                // FindResource throws if either resource is missing.
                anzeige = new Geschenkanzeige(
                    (Storyboard)FindResource("GeschenkAblauf"),
                    (ImageSource)FindResource("PsBildGeschenkAuf01"));
                _anzeigen.Add(anzeige);
            }
            anzeige.Zeige(fenster, stelle);
        }
    }
}
