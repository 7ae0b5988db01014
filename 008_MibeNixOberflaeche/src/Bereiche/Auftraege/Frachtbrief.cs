/*
 * Builds the on-screen delivery note for one job as a single Avalonia control that looks like a
 * paper form. Erzeuge stacks nine bordered bands from the top of the form down to the stamp and
 * footer, each filled by its own private builder from the JobRow. Some bands also depend on an
 * optional Ablieferprotokoll or Zettelformular. When a Zettelformular is passed in, the signature
 * band creates Unterschriftsfeld controls and stores them on it through callbacks, and the remarks
 * band lets it draw its own checklist. Shared fonts, brushes and line widths are static fields,
 * and the small Text, Feldbezeichnung and With helpers give every label the same look.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

// Der Auftragszettel als Papier: Ladung, Abrechnung und Ablieferung stehen darauf,
// ausgefertigt für die Spedition.
public static class Frachtbrief
{
    // Georgia für den gedruckten Zettel, Courier New für den getippten, Segoe Script für den
    // handgeschriebenen.
    private static readonly FontFamily Serif = new("Georgia, Times New Roman");
    /// <summary>
    /// Each FontFamily string is a comma-separated fallback list, so the first family found on the
    /// machine is used.
    /// </summary>
    private static readonly FontFamily Mono = new("Courier New, Menlo");
    private static readonly FontFamily Script = new("Segoe Script, Snell Roundhand, Bradley Hand, Gabriola");

    /// <summary>
    /// Papier is the only brush exposed outside the class; the rest are used only by the builders
    /// below.
    /// </summary>
    public static readonly IBrush Papier = new SolidColorBrush(Color.FromRgb(251, 248, 240));
    private static readonly IBrush Tinte = new SolidColorBrush(Color.FromRgb(28, 26, 22));
    private static readonly IBrush Haarlinie = new SolidColorBrush(Color.FromRgb(94, 86, 71));
    private static readonly IBrush Schreiblinie = new SolidColorBrush(Color.FromRgb(184, 178, 162));
    private static readonly IBrush SchreibschriftBlau = new SolidColorBrush(Color.FromRgb(34, 48, 85));
    private static readonly IBrush Stempelrot = new SolidColorBrush(Color.FromRgb(122, 47, 34));

    // Die Feldraster des Formulars: außen eine starke Linie, zwischen den Feldern eine schwächere.
    private const double AussenRand = 2.1;
    /// <summary>
    /// Zeile gives every band AussenRand on the left and right, and AussenRand on the outer top and
    /// bottom only. Between bands it draws just the next band's top edge of Feldtrenner, so
    /// neighbouring bands never double their separator.
    /// </summary>
    private const double Feldtrenner = 1.1;

    /// <summary>
    /// The bands are added in reading order, and each is wrapped by Zeile so the frame lines join.
    /// Only the first band is flagged oben and only the last unten. protokoll only affects the
    /// remarks band; formular affects the remarks and signature bands.
    /// </summary>
    public static Control Erzeuge(JobRow zeile, Ablieferprotokoll? protokoll = null, Zettelformular? formular = null)
    {
        var rahmen = new StackPanel();
        rahmen.Children.Add(Zeile(Kopf(zeile), oben: true));
        rahmen.Children.Add(Zeile(Ausstellung(zeile)));
        rahmen.Children.Add(Zeile(AbsenderEmpfaenger(zeile)));
        rahmen.Children.Add(Zeile(Ladung(zeile)));
        rahmen.Children.Add(Zeile(Abrechnung(zeile)));
        rahmen.Children.Add(Zeile(Anweisungen()));
        rahmen.Children.Add(Zeile(Bemerkungen(protokoll, formular)));
        rahmen.Children.Add(Zeile(Unterschriften(zeile, formular)));
        rahmen.Children.Add(Zeile(StempelUndFuss(zeile), unten: true));

        // A Panel lays its children on top of one another, so the watermark added second is drawn
        // across the whole form rather than below it.
        var seite = new Panel();
        seite.Children.Add(rahmen);
        if (zeile.Status == JobStatus.Abgebrochen)
            seite.Children.Add(Wasserzeichen());

        var zettel = new Border
        {
            Padding = new Thickness(28),
            Background = Papier,
            Child = seite,
        };
        // A style attached to the sheet is nearer to its TextBlocks than any application-level
        // style, so this resets any Effect such styles put on text to none inside the sheet only.
        zettel.Styles.Add(new Avalonia.Styling.Style(wahl => wahl.OfType<TextBlock>())
        {
            Setters = { new Avalonia.Styling.Setter(Visual.EffectProperty, null) },
        });
        return zettel;
    }

    /// <summary>
    /// The padding is the same for every band. Only the top and bottom thickness differ: top and
    /// bottom for oben, a thin top with no bottom for middle bands, and a thin top with a thick
    /// bottom for unten.
    /// </summary>
    private static Control Zeile(Control inhalt, bool oben = false, bool unten = false) =>
        new Border
        {
            Padding = new Thickness(14, 10, 14, 10),
            BorderBrush = Haarlinie,
            BorderThickness = new Thickness(AussenRand, oben ? AussenRand : Feldtrenner, AussenRand, unten ? AussenRand : 0),
            Child = inhalt,
        };

    /// <summary>
    /// Defaults are the serif family, ink colour and 12.5 size, with wrapping always on. Callers
    /// that need a single line or a margin change the returned block through With.
    /// </summary>
    private static TextBlock Text(string text, double groesse = 12.5, FontFamily? schrift = null,
        IBrush? farbe = null, FontWeight gewicht = FontWeight.Normal,
        FontStyle stil = FontStyle.Normal, TextAlignment ausrichtung = TextAlignment.Left) =>
        new()
        {
            Text = text,
            FontSize = groesse,
            FontFamily = schrift ?? Serif,
            Foreground = farbe ?? Tinte,
            FontWeight = gewicht,
            FontStyle = stil,
            TextAlignment = ausrichtung,
            TextWrapping = TextWrapping.Wrap,
        };

    /// <summary>
    /// Labels are upper-cased with the invariant culture, so the result does not depend on the
    /// user's locale. They get 8.5 size, a 2 px gap below and slight letter spacing.
    /// </summary>
    private static TextBlock Feldbezeichnung(string text) => Text(text.ToUpperInvariant(), 8.5)
        .With(z => { z.Margin = new Thickness(0, 0, 0, 2); z.LetterSpacing = 0.4; });

    /// <summary>
    /// Three columns sized 0.7* : 1.6* : 0.9*. For example, with 640 px available they get about
    /// 140, 320 and 180 px. The mark stays in column 0 by default, and the other two are placed
    /// with Grid.SetColumn.
    /// </summary>
    private static Control Kopf(JobRow zeile)
    {
        var marke = new StackPanel
        {
            Children =
            {
                Text("PS", 21, gewicht: FontWeight.Bold, ausrichtung: TextAlignment.Center),
                Text(Uebersetzung.Text("SPEDITION"), 9.5, ausrichtung: TextAlignment.Center),
            },
        };
        var titel = new StackPanel
        {
            Children =
            {
                Text(Uebersetzung.Text("MIBENIX · VERWALTUNGSSYSTEM"), 10.5, farbe: Haarlinie, ausrichtung: TextAlignment.Center),
                new Viewbox
                {
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly,
                    Child = Text(Uebersetzung.Text("AUFTRAGSZETTEL"), 19, gewicht: FontWeight.Bold, ausrichtung: TextAlignment.Center)
                        .With(z => { z.Margin = new Thickness(0, 0, 0, 4); z.TextWrapping = TextWrapping.NoWrap; }),
                },
                Text(Uebersetzung.Text("Frachtbrief & Ablieferungsnachweis — Ausfertigung für die Spedition"), 11.5,
                        stil: FontStyle.Italic, ausrichtung: TextAlignment.Center)
                    .With(z => z.Margin = new Thickness(0, 0, 0, 2)),
                Text(Uebersetzung.Text("Formular PS – 14 b · gültig ab 01.01.2026"), 10, Mono, Haarlinie, ausrichtung: TextAlignment.Center)
                    .With(z => z.Margin = new Thickness(0, 4, 0, 0)),
            },
        };
        // The number block is right-aligned and holds the formatted job number above the status
        // stamp.
        var nummer = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Children =
            {
                Text(Uebersetzung.Text("AUFTRAGS-NR."), 9.5, ausrichtung: TextAlignment.Right),
                Text(Zettelentwurf.Nummerntext(zeile.Id), 18, Mono, ausrichtung: TextAlignment.Right)
                    .With(z => z.Margin = new Thickness(0, 0, 0, 6)),
                Statusstempel(zeile.Zustand),
            },
        };
        Grid.SetColumn(titel, 1);
        Grid.SetColumn(nummer, 2);
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("0.7*,1.6*,0.9*"),
            Children = { marke, titel, nummer },
        };
    }

    /// <summary>
    /// The stamp is tilted by 3 degrees counter-clockwise. A LayoutTransformControl measures the
    /// rotated bounds, so the tilted corners get room in the layout instead of overlapping
    /// neighbours. The state text passes through Uebersetzung.Text before being upper-cased.
    /// </summary>
    private static Control Statusstempel(string zustand) =>
        new LayoutTransformControl
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            LayoutTransform = new RotateTransform(-3),
            Child = new Border
            {
                BorderBrush = Stempelrot,
                BorderThickness = new Thickness(1.4),
                Padding = new Thickness(8, 3, 8, 3),
                Child = Text(Uebersetzung.Text(zustand).ToUpperInvariant(), 11, Mono, Stempelrot, FontWeight.Bold, ausrichtung: TextAlignment.Center),
            },
        };

    /// <summary>
    /// Four equal fields in one row. The tractor text is trimmed, so a missing brand or name leaves
    /// no stray space: brand "" and name "X" give " X", which becomes "X".
    /// </summary>
    private static Control Ausstellung(JobRow zeile) => VierSpalten(
        (Uebersetzung.Text("1 · AUSGESTELLT AM"), zeile.AusgestelltAmText),
        (Uebersetzung.Text("2 · FRACHTFÜHRER"), Uebersetzung.Text("MibeNix Spedition")),
        (Uebersetzung.Text("3 · FAHRER"), zeile.DriverName),
        (Uebersetzung.Text("4 · ZUGMASCHINE"), $"{zeile.TruckBrand} {zeile.TruckName}".Trim()));

    /// <summary>
    /// Loading and unloading sides are built the same way: label, upper-cased city name in the
    /// monospaced face, then the company. A null company becomes an empty line, so both columns
    /// keep the same row structure.
    /// </summary>
    private static Control AbsenderEmpfaenger(JobRow zeile)
    {
        var absender = new StackPanel();
        absender.Children.Add(Feldbezeichnung(Uebersetzung.Text("5 · Absender / Verladestelle")));
        absender.Children.Add(Text(Stadtanzeige.Name(zeile.SourceCity).ToUpperInvariant(), 13, Mono));
        absender.Children.Add(Text(zeile.SourceCompany ?? "", 12.5));

        var empfaenger = new StackPanel();
        empfaenger.Children.Add(Feldbezeichnung(Uebersetzung.Text("6 · Empfänger / Entladestelle")));
        empfaenger.Children.Add(Text(Stadtanzeige.Name(zeile.DestinationCity).ToUpperInvariant(), 13, Mono));
        empfaenger.Children.Add(Text(zeile.DestinationCompany ?? "", 12.5));

        return ZweiSpalten(absender, empfaenger);
    }

    /// <summary>
    /// Field 7 puts four values in a VierSpalten row, then a smaller italic line with the time
    /// span, the game, the top speed and, if present, the manoeuvring text.
    /// </summary>
    private static Control Ladung(JobRow zeile)
    {
        var block = new StackPanel();
        block.Children.Add(Feldbezeichnung(Uebersetzung.Text("7 · Ladung")));
        block.Children.Add(VierSpalten(
            (Uebersetzung.Text("BEZEICHNUNG DES GUTES"), zeile.CargoName ?? ""),
            (Uebersetzung.Text("ROHGEWICHT"), zeile.GewichtText),
            (Uebersetzung.Text("STRECKE"), Uebersetzung.Text("{0:N0} km", zeile.StreckenKm)),
            (Uebersetzung.Text("SCHADEN"), zeile.SchadenText)));
        // The game flag chooses one of two fixed titles. Rangiertext is appended with its own " ·
        // " separator only when it is non-empty, so an empty value leaves no trailing separator.
        block.Children.Add(Text(
                Uebersetzung.Text("Zeitraum {0} bis {1} · {2} · Höchstgeschwindigkeit {3}{4}",
                    zeile.StartzeitText, zeile.EndzeitText,
                    zeile.Game == SpielArt.AmerikanischerSimulator ? "American Truck Simulator" : "Euro Truck Simulator 2",
                    zeile.HoechstgeschwindigkeitText,
                    zeile.Rangiertext.Length > 0 ? " · " + zeile.Rangiertext : ""),
                10.5, stil: FontStyle.Italic, farbe: Haarlinie)
            .With(z => z.Margin = new Thickness(0, 6, 0, 0)));
        return block;
    }

    /// <summary>
    /// The gross amount always comes first and in bold. Tax, ferry and train rows appear only when
    /// their Zeige flags are set; cargo damage, trailer damage, fuel and toll rows always appear.
    /// All amounts except the gross are preformatted texts from the JobRow.
    /// </summary>
    private static Control Abrechnung(JobRow zeile)
    {
        var block = new StackPanel();
        block.Children.Add(Feldbezeichnung(Uebersetzung.Text("8 · Abrechnung")));
        block.Children.Add(Geldzeile(Uebersetzung.Text("Bruttoerlös"), Uebersetzung.Text("{0:N2} €", zeile.GrossIncome), fett: true));
        if (zeile.ZeigeSteuer)
            block.Children.Add(Geldzeile(Uebersetzung.Text("./. Steuer 19 %"), zeile.SteuerText));
        block.Children.Add(Geldzeile(Uebersetzung.Text("./. {0}", zeile.FrachtschadenLabel), zeile.FrachtschadenText));
        block.Children.Add(Geldzeile(Uebersetzung.Text("./. {0}", zeile.AnhaengerschadenLabel), zeile.AnhaengerschadenText));
        block.Children.Add(Geldzeile(Uebersetzung.Text("./. Kraftstoff"), zeile.KraftstoffText));
        block.Children.Add(Geldzeile(Uebersetzung.Text("./. Maut"), zeile.MautText));
        if (zeile.ZeigeFaehre)
            block.Children.Add(Geldzeile(Uebersetzung.Text("./. Fähre"), zeile.FaehreText));
        if (zeile.ZeigeZug)
            block.Children.Add(Geldzeile(Uebersetzung.Text("./. Zug"), zeile.ZugText));
        // The net line is built from Runs instead of Text, so the bold serif label and the bold
        // monospaced amount share one wrapping line.
        var endsumme = new TextBlock { FontFamily = Serif, FontSize = 12.5, Foreground = Tinte };
        endsumme.Inlines!.Add(new Run(Uebersetzung.Text("Nettoerlös an die Spedition")) { FontWeight = FontWeight.Bold });
        endsumme.Inlines.Add(new Run(new string(' ', 4)));
        endsumme.Inlines.Add(new Run(zeile.NettoerloesText) { FontWeight = FontWeight.Bold, FontFamily = Mono });
        // Thickness 0.8 on top and 2.2 at the bottom puts a thin rule above the net amount and a
        // heavy one below it.
        block.Children.Add(new Border
        {
            BorderBrush = Tinte,
            BorderThickness = new Thickness(0, 0.8, 0, 2.2),
            Padding = new Thickness(0, 4, 0, 4),
            Margin = new Thickness(0, 6, 0, 0),
            Child = endsumme,
        });
        block.Children.Add(Text(Uebersetzung.Text("Alle Beträge in Euro. Nicht ausgefüllte Felder („—“) liegen erst nach Ablieferung vor."),
                10.5, stil: FontStyle.Italic, farbe: Haarlinie)
            .With(z => z.Margin = new Thickness(0, 6, 0, 0)));
        return block;
    }

    /// <summary>
    /// Two equal star columns: the label on the left and the amount right-aligned in column 1, so
    /// amounts in successive rows line up on their right edge. fett sets the weight for both cells.
    /// </summary>
    private static Control Geldzeile(string bezeichnung, string betrag, bool fett = false)
    {
        var art = fett ? FontWeight.Bold : FontWeight.Normal;
        var wert = Text(betrag, 12.5, Mono, gewicht: art, ausrichtung: TextAlignment.Right);
        Grid.SetColumn(wert, 1);
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(0, 0, 0, 3),
            Children = { Text(bezeichnung, 12.5, gewicht: art), wert },
        };
    }

    /// <summary>
    /// The four driver instructions are fixed texts passed through Uebersetzung.Text, and they are
    /// numbered from 1 in array order.
    /// </summary>
    private static Control Anweisungen()
    {
        var block = new StackPanel();
        block.Children.Add(Feldbezeichnung(Uebersetzung.Text("9 · Anweisungen an den Fahrer")));
        string[] regeln =
        [
            Uebersetzung.Text("Die Ladung ist unverzüglich der Disposition zu melden, sollte sie beim Verladen sichtbar beschädigt sein."),
            Uebersetzung.Text("Abweichungen von der geplanten Strecke über fünf vom Hundert sind der Disposition unverzüglich mitzuteilen."),
            Uebersetzung.Text("Der Auftragszettel ist bei der Ablieferung der Empfängerfirma zu übergeben oder auf Verlangen vorzuzeigen."),
            Uebersetzung.Text("Verzögerungen, gleich welcher Ursache, sind unverzüglich der Disposition zu melden."),
        ];
        for (var i = 0; i < regeln.Length; i++)
        {
            var nummer = Text($"{i + 1}.", 11.5);
            var regel = Text(regeln[i], 11.5);
            Grid.SetColumn(regel, 1);
            // The number column is a fixed 22 px, so wrapped lines of a rule stay indented under
            // the rule's text instead of falling back under the number.
            block.Children.Add(new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("22,*"),
                Margin = new Thickness(0, 0, 0, 2),
                Children = { nummer, regel },
            });
        }
        return block;
    }

    /// <summary>
    /// Three cases, tested in order. A form in checklist mode builds the whole field itself from
    /// the passed fonts and brushes. With no protocol, or a skipped one, four blank ruled lines are
    /// left for handwriting. Otherwise the recorded points are listed as written.
    /// </summary>
    private static Control Bemerkungen(Ablieferprotokoll? protokoll, Zettelformular? formular)
    {
        var block = new StackPanel();
        block.Children.Add(Feldbezeichnung(Uebersetzung.Text("10 · Vorbehalte und Bemerkungen des Empfängers")));
        if (formular != null && formular.Ankreuzen)
        {
            block.Children.Add(formular.BaueAnkreuzliste(Serif, Script, Tinte, Haarlinie,
                SchreibschriftBlau, Schreiblinie));
            return block;
        }
        if (protokoll == null || protokoll.Uebersprungen)
        {
            // Each blank line is a 17 px tall Border with only a hairline bottom edge and a 16 px
            // gap, which gives four evenly spaced writing lines.
            for (var i = 0; i < 4; i++)
                block.Children.Add(new Border
                {
                    Height = 17,
                    BorderBrush = Schreiblinie,
                    BorderThickness = new Thickness(0, 0, 0, 0.3),
                    Margin = new Thickness(0, 0, 0, 16),
                });
            return block;
        }
        // Points keep the order of Ablieferpunkte.Alle, not the order they were set. An entry is
        // kept when its flag is contained in protocol.Punkte. The free remark, if any, is added
        // last.
        var punkte = Ablieferpunkte.Alle
            .Where(eintrag => protokoll.Punkte.HasFlag(eintrag.Punkt))
            .Select(eintrag => eintrag.Wortlaut)
            .ToList();
        if (protokoll.Bemerkung.Length > 0) punkte.Add(protokoll.Bemerkung);
        // Each point gets a full stop unless it already ends with one: "Ware nass" becomes "Ware
        // nass.". If no flag is set and the remark is empty, only the heading is shown.
        foreach (var punkt in punkte)
            block.Children.Add(new Border
            {
                BorderBrush = Schreiblinie,
                BorderThickness = new Thickness(0, 0, 0, 0.3),
                Margin = new Thickness(0, 0, 0, 14),
                Child = Text(punkt.EndsWith('.') ? punkt : punkt + ".", 12.5),
            });
        return block;
    }

    private static Control Unterschriften(JobRow zeile, Zettelformular? formular)
    {
        // An unfinished job shows today's date under the signatures; a finished one shows its
        // issue date text.
        var fuer = !zeile.FinishedAt.HasValue ? DateTime.Now.ToString("dd.MM.yyyy") : zeile.AusgestelltAmText;
        var fahrerSpalte = new StackPanel();
        fahrerSpalte.Children.Add(Feldbezeichnung(Uebersetzung.Text("11 · Fahrer")));
        // The driver field starts as signed only when the form is at the Abgabe step. The receiver
        // field below always starts unsigned. Each callback stores the created field on the form
        // under the matching property.
        fahrerSpalte.Children.Add(Unterschrift(zeile.DriverName, formular,
            formular?.Schritt == Zettelschritt.Abgabe,
            (ziel, feld) => ziel.Fahrer = feld));
        fahrerSpalte.Children.Add(Text(Uebersetzung.Text("Unterschrift · {0}", fuer), 10.5, farbe: Haarlinie)
            .With(z => z.Margin = new Thickness(0, 2, 0, 0)));
        // Im Formular nennt der Zettel ohne Firmenangabe die Ortschaft des Empfängers.
        var empfaenger = formular != null && string.IsNullOrEmpty(zeile.DestinationCompany)
            ? Stadtanzeige.Name(zeile.DestinationCity)
            : zeile.DestinationCompany ?? "";
        // The caption under the receiver signature always names the destination city, whichever
        // name is written on the line.
        var empfaengerSpalte = new StackPanel();
        empfaengerSpalte.Children.Add(Feldbezeichnung(Uebersetzung.Text("12 · Empfänger")));
        empfaengerSpalte.Children.Add(Unterschrift(empfaenger, formular, false,
            (ziel, feld) => ziel.Empfaenger = feld));
        empfaengerSpalte.Children.Add(Text(Uebersetzung.Text("Unterschrift · {0}, {1}", Stadtanzeige.Name(zeile.DestinationCity), fuer), 10.5, farbe: Haarlinie)
            .With(z => z.Margin = new Thickness(0, 2, 0, 0)));
        return ZweiSpalten(fahrerSpalte, empfaengerSpalte);
    }

    /// <summary>
    /// Without a form, the name is printed in the script face over a ruled line and nothing is
    /// recorded. With a form, an Unterschriftsfeld is created, handed to merke before it is
    /// returned, and placed on the sheet, so the form and the sheet refer to the same control.
    /// </summary>
    private static Control Unterschrift(string name, Zettelformular? formular, bool unterschrieben,
        Action<Zettelformular, Unterschriftsfeld> merke)
    {
        if (formular == null)
            return new Border
            {
                BorderBrush = Schreiblinie,
                BorderThickness = new Thickness(0, 0, 0, 0.6),
                Padding = new Thickness(0, 0, 0, 2),
                Child = Text(name, 16, Script, SchreibschriftBlau),
            };

        var feld = new Unterschriftsfeld(name, Script, SchreibschriftBlau, Schreiblinie, unterschrieben);
        merke(formular, feld);
        return feld;
    }

    /// <summary>
    /// The footer band holds a tilted stamp box with three lines, the last being the job number,
    /// over a two-column footnote row.
    /// </summary>
    private static Control StempelUndFuss(JobRow zeile)
    {
        var stempel = new TextBlock
        {
            TextAlignment = TextAlignment.Center,
            FontFamily = Mono,
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            Foreground = Stempelrot,
        };
        stempel.Inlines!.Add(new Run("BRAVANOR"));
        stempel.Inlines.Add(new LineBreak());
        stempel.Inlines.Add(new Run("STUDIOS"));
        stempel.Inlines.Add(new LineBreak());
        stempel.Inlines.Add(new Run(Zettelentwurf.Nummerntext(zeile.Id)));
        // The stamp is rotated 8 degrees counter-clockwise, given a fixed 90 px width and drawn at
        // 0.85 opacity. The LayoutTransformControl reserves space for its rotated bounds.
        var rundstempel = new LayoutTransformControl
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            LayoutTransform = new RotateTransform(-8),
            Child = new Border
            {
                Width = 90,
                BorderBrush = Stempelrot,
                BorderThickness = new Thickness(1.4),
                Padding = new Thickness(6),
                Opacity = 0.85,
                Child = stempel,
            },
        };
        var block = new StackPanel();
        block.Children.Add(rundstempel);
        block.Children.Add(ZweiSpalten(
            Text(Uebersetzung.Text("Ausfertigung 1 von 3 — Spedition · Durchschrift für Fahrer und Empfänger"), 9.5, farbe: Haarlinie),
            Text(Uebersetzung.Text("PS-14b · Auftrag {0} · Blatt 1/1", Zettelentwurf.Nummerntext(zeile.Id)), 9.5, Mono, Haarlinie, ausrichtung: TextAlignment.Right)));
        return block;
    }

    /// <summary>
    /// Takes any number of fields, despite the name, and adds one equal star column per field. Each
    /// field gets a label over a monospaced value. Every column, the last one included, gets a thin
    /// right rule and 10 px of padding before it.
    /// </summary>
    private static Control VierSpalten(params (string oben, string unten)[] felder)
    {
        var grid = new Grid();
        for (var i = 0; i < felder.Length; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            var feld = new StackPanel
            {
                Children =
                {
                    Feldbezeichnung(felder[i].oben),
                    Text(felder[i].unten, 12.5, Mono),
                },
            };
            var spalte = new Border
            {
                BorderBrush = Haarlinie,
                BorderThickness = new Thickness(0, 0, 0.8, 0),
                Padding = new Thickness(0, 0, 10, 0),
                Child = feld,
            };
            Grid.SetColumn(spalte, i);
            grid.Children.Add(spalte);
        }
        return grid;
    }

    /// <summary>
    /// Two equal columns. The left one carries a thin right rule with 16 px of padding, and the
    /// right one has 16 px of left padding, so the rule sits centred in a 32 px gap.
    /// </summary>
    private static Control ZweiSpalten(Control links, Control rechts)
    {
        var rechtsSpalte = new Border { Padding = new Thickness(16, 0, 0, 0), Child = rechts };
        Grid.SetColumn(rechtsSpalte, 1);
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Children =
            {
                new Border
                {
                    BorderBrush = Haarlinie,
                    BorderThickness = new Thickness(0, 0, 0.8, 0),
                    Padding = new Thickness(0, 0, 16, 0),
                    Child = links,
                },
                rechtsSpalte,
            },
        };
    }

    /// <summary>
    /// The watermark is large, very faint and rotated 24 degrees counter-clockwise. It is centred
    /// in the overlay Panel, and IsHitTestVisible is false, so clicks pass through it to signature
    /// fields and checklists underneath.
    /// </summary>
    private static Control Wasserzeichen() =>
        new LayoutTransformControl
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false,
            Opacity = 0.12,
            LayoutTransform = new RotateTransform(-24),
            Child = Text(Uebersetzung.Text("ABGEBROCHEN"), 72, Mono, Stempelrot, FontWeight.Bold, ausrichtung: TextAlignment.Center),
        };

    /// <summary>
    /// An extension method that runs the action on the block and returns the same instance. This
    /// lets a block be adjusted inside collection initialisers and argument lists without a
    /// temporary variable.
    /// </summary>
    private static TextBlock With(this TextBlock block, Action<TextBlock> eintrag)
    {
        eintrag(block);
        return block;
    }
}
