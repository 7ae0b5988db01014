/*
 * Builds a printable WPF FlowDocument for one job row. Erzeuge stacks nine sections, each made by
 * its own private builder, as single-cell rows of a one-column table, and adds a faint rotated
 * watermark when the job status is Abgebrochen. The builders share the static fonts, brushes and
 * border widths, and they reuse the helpers Feldbezeichnung, Geldzeile, VierSpalten and
 * ZweiSpalten for layout. When a Zettelformular is passed, the remarks and signature sections
 * embed interactive controls. Unterschrift also stores each signature control back into the form
 * through a setter callback. Without a form, the same sections render static text or blank writing
 * lines.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;

namespace MibeNix.Auftraege;

/// <summary>
/// Der Auftragszettel als druckbares Formblatt. Er besteht aus einem Kopf mit
/// Auftragsnummer und Statusstempel und aus den Kopffeldern. Es folgen Absender
/// und Empfänger, die Ladung, die Abrechnung und die Anweisungen an den Fahrer.
/// Danach kommen die Bemerkungen, die Unterschriften und ein Fuß mit Firmenstempel.
/// Abgebrochene Aufträge erhalten ein Wasserzeichen.
/// </summary>
public static class JobSlip
{
    /// <summary>
    /// Each family string is a comma-separated fallback list, so WPF uses the next name when the
    /// first font is not installed. Script is also handed to the signature and checklist controls.
    /// </summary>
    private static readonly FontFamily Serif = new("Georgia, Times New Roman");
    private static readonly FontFamily Mono = new("Courier New");
    private static readonly FontFamily Script = new("Segoe Script, Gabriola");

    /// <summary>
    /// The palette is shared by every slip this class builds. Schreiblinie is the light rule under
    /// blank and handwritten lines. SchreibschriftBlau is the handwriting color. Both are also
    /// passed into the signature and checklist controls.
    /// </summary>
    private static readonly Brush Papier = new SolidColorBrush(Color.FromRgb(251, 248, 240));
    private static readonly Brush Tinte = new SolidColorBrush(Color.FromRgb(28, 26, 22));
    private static readonly Brush Haarlinie = new SolidColorBrush(Color.FromRgb(94, 86, 71));
    private static readonly Brush Schreiblinie = new SolidColorBrush(Color.FromRgb(184, 178, 162));   // Formular-Linie — hell
    private static readonly Brush SchreibschriftBlau = new SolidColorBrush(Color.FromRgb(34, 48, 85)); // Kugelschreiber
    private static readonly Brush Stempelrot = new SolidColorBrush(Color.FromRgb(122, 47, 34));       // Stempelfarbe
    /// <summary>
    /// AussenRand is the outer frame width and Feldtrenner the rule between stacked sections. Zeile
    /// picks between them so that adjacent rows do not both draw the shared edge.
    /// </summary>
    private const double AussenRand = 2.1;
    private const double Feldtrenner = 1.1;

    /// <summary>
    /// Returns a new document on every call. protokoll only affects the remarks section. formular
    /// affects both the remarks and the signatures, and it receives the signature controls created
    /// here.
    /// </summary>
    public static FlowDocument Erzeuge(JobRow zeile, Ablieferprotokoll? protokoll = null, Zettelformular? formular = null)
    {
        // An infinite ColumnWidth keeps a document viewer from splitting the form into several
        // text columns, which would break the single framed sheet.
        var zettel = new FlowDocument
        {
            PagePadding = new Thickness(28),
            ColumnWidth = double.PositiveInfinity,
            Background = Papier,
            Foreground = Tinte,
            FontFamily = Serif,
            FontSize = 12.5,
        };

        // One star column makes every section span the full page width inside the frame.
        var formblatt = new Table { CellSpacing = 0 };
        formblatt.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var gruppe = new TableRowGroup();
        formblatt.RowGroups.Add(gruppe);
        // Only the first row gets oben and only the last gets unten, which closes the frame at top
        // and bottom. If a section is added after StempelUndFuss, the unten flag must move with
        // it.
        gruppe.Rows.Add(Zeile(Kopf(zeile), oben: true));
        gruppe.Rows.Add(Zeile(Ausstellung(zeile)));
        gruppe.Rows.Add(Zeile(AbsenderEmpfaenger(zeile)));
        gruppe.Rows.Add(Zeile(Ladung(zeile)));
        gruppe.Rows.Add(Zeile(Abrechnung(zeile)));
        gruppe.Rows.Add(Zeile(Anweisungen()));
        gruppe.Rows.Add(Zeile(Bemerkungen(protokoll, formular)));
        gruppe.Rows.Add(Zeile(Unterschriften(zeile, formular)));
        gruppe.Rows.Add(Zeile(StempelUndFuss(zeile), unten: true));
        zettel.Blocks.Add(formblatt);

        // The watermark is a separate block after the table, so it follows the form in the flow
        // rather than lying over it.
        if (zeile.Status == JobStatus.Abgebrochen)
        {
            zettel.Blocks.Add(Wasserzeichen());
        }

        return zettel;
    }

    /// <summary>
    /// Wraps one section block in a framed single-cell row. Left and right are always AussenRand,
    /// and the bottom is 0 except on the last row. Traced: first row gives (2.1, 2.1, 2.1, 0), a
    /// middle row gives (2.1, 1.1, 2.1, 0), and the last row gives (2.1, 1.1, 2.1, 2.1).
    /// </summary>
    private static TableRow Zeile(Block inhalt, bool oben = false, bool unten = false)
    {
        var zelle = new TableCell(inhalt)
        {
            Padding = new Thickness(14, 10, 14, 10),
            BorderBrush = Haarlinie,
            BorderThickness = new Thickness(
                AussenRand,
                oben ? AussenRand : Feldtrenner,
                AussenRand,
                unten ? AussenRand : 0),
        };
        var zeile = new TableRow();
        zeile.Cells.Add(zelle);
        return zeile;
    }

    /// <summary>Feldbezeichnung in Kapitälchen.</summary>
    private static Paragraph Feldbezeichnung(string text) => new(new Run(text.ToUpperInvariant())
    {
        FontFamily = Serif,
        FontSize = 8.5,
        Foreground = Tinte,
        Typography = { Capitals = FontCapitals.AllSmallCaps },
    }) { Margin = new Thickness(0, 0, 0, 2) };

    /// <summary>Der gedruckte Kopf: Titel, Formular-Nummer und die Nummernspalte rechts.</summary>
    private static Block Kopf(JobRow zeile)
    {
        // The title, subtitle and form number are built first and placed into the middle column
        // below, in that order.
        var titel = new Paragraph
        {
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 4),
        };
        titel.Inlines.Add(new Run("AUFTRAGSZETTEL") { FontSize = 19, FontWeight = FontWeights.Bold });
        var untertitel = new Paragraph(new Run("Frachtbrief & Ablieferungsnachweis — Ausfertigung für die Spedition"))
        {
            TextAlignment = TextAlignment.Center,
            FontStyle = FontStyles.Italic,
            FontSize = 11.5,
            Margin = new Thickness(0, 0, 0, 2),
        };
        var formularNummer = new Paragraph(new Run("Formular PS – 14 b · gültig ab 01.01.2026"))
        {
            TextAlignment = TextAlignment.Center,
            FontFamily = Mono,
            FontSize = 10,
            Foreground = Haarlinie,
            Margin = new Thickness(0, 4, 0, 0),
        };

        // Wappen · Titel · Nummernspalte
        var spalten = new Table { CellSpacing = 0 };
        // The weights 0.7 : 1.6 : 0.9 sum to 3.2. That gives the emblem about 22 %, the title 50 %
        // and the number column about 28 % of the header width.
        spalten.Columns.Add(new TableColumn { Width = new GridLength(0.7, GridUnitType.Star) });
        spalten.Columns.Add(new TableColumn { Width = new GridLength(1.6, GridUnitType.Star) });
        spalten.Columns.Add(new TableColumn { Width = new GridLength(0.9, GridUnitType.Star) });

        var mitte = new Section();
        mitte.Blocks.Add(new Paragraph(new Run("MIBENIX · VERWALTUNGSSYSTEM"))
        {
            TextAlignment = TextAlignment.Center,
            FontSize = 10.5,
            Foreground = Haarlinie,
        });
        mitte.Blocks.Add(titel);
        mitte.Blocks.Add(untertitel);
        mitte.Blocks.Add(formularNummer);

        var nummer = new Section { TextAlignment = TextAlignment.Right };
        nummer.Blocks.Add(new Paragraph(new Run("AUFTRAGS-NR.")) { FontSize = 9.5 });
        // Nummerntext formats the job id. The same call feeds the footer stamp and the footer
        // line, so all three places show the same number text.
        nummer.Blocks.Add(new Paragraph(new Run(Zettelentwurf.Nummerntext(zeile.Id)))
        {
            FontFamily = Mono,
            FontSize = 18,
            Margin = new Thickness(0, 0, 0, 6),
        });
        // The stamp prints the Zustand text, while the watermark decision in Erzeuge uses the
        // separate Status enum.
        nummer.Blocks.Add(Statusstempel(zeile.Zustand));

        var wappen = new Section();
        wappen.Blocks.Add(new Paragraph(new Run("PS"))
        {
            FontFamily = Serif,
            FontSize = 21,
            FontWeight = FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
        });
        wappen.Blocks.Add(new Paragraph(new Run("SPEDITION"))
        {
            FontSize = 9.5,
            TextAlignment = TextAlignment.Center,
        });

        var gruppe = new TableRowGroup();
        var reihe = new TableRow();
        // All three header cells have zero borders, so the header has no inner rules. Its frame
        // comes from the surrounding row made by Zeile.
        reihe.Cells.Add(new TableCell(wappen) { BorderThickness = new Thickness(0) });
        reihe.Cells.Add(new TableCell(mitte) { BorderThickness = new Thickness(0) });
        reihe.Cells.Add(new TableCell(nummer) { BorderThickness = new Thickness(0) });
        gruppe.Rows.Add(reihe);
        spalten.RowGroups.Add(gruppe);

        var kopf = new Section();
        kopf.Blocks.Add(spalten);
        return kopf;
    }

    /// <summary>Der Status des Zettels als schräger Stempel.</summary>
    private static Block Statusstempel(string zustand)
    {
        // zustand must be non-null because it is uppercased with the invariant culture. A
        // LayoutTransform is used for the -3 degree tilt, so layout reserves room for the rotated
        // bounds and neighbouring text is not overlapped.
        var text = new TextBlock
        {
            Text = zustand.ToUpperInvariant(),
            FontFamily = Mono,
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            Foreground = Stempelrot,
            TextAlignment = TextAlignment.Center,
        };
        var stempel = new Border
        {
            BorderBrush = Stempelrot,
            BorderThickness = new Thickness(1.4),
            Padding = new Thickness(8, 3, 8, 3),
            Child = text,
            LayoutTransform = new RotateTransform(-3),
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        // A BlockUIContainer is needed because a UI element such as Border cannot sit directly in
        // a FlowDocument block collection.
        return new BlockUIContainer(stempel) { TextAlignment = TextAlignment.Right };
    }

    /// <summary>
    /// The brand and name are joined with a space and then trimmed. If the brand is empty and the
    /// name is "X", " X" becomes "X" without a stray leading blank. A null part interpolates as
    /// empty text.
    /// </summary>
    private static Block Ausstellung(JobRow zeile) => VierSpalten(
        ("1 · AUSGESTELLT AM", zeile.AusgestelltAmText),
        ("2 · FRACHTFÜHRER", "MibeNix Spedition"),
        ("3 · FAHRER", zeile.DriverName),
        ("4 · ZUGMASCHINE", $"{zeile.TruckBrand} {zeile.TruckName}".Trim()));

    private static Block AbsenderEmpfaenger(JobRow zeile)
    {
        var absender = new Section();
        absender.Blocks.Add(Feldbezeichnung("5 · Absender / Verladestelle"));
        // Stadtanzeige.Name turns the city value into display text, which is uppercased and set in
        // monospace. The company follows on its own line, with ?? turning a missing company into
        // empty text.
        absender.Blocks.Add(new Paragraph(new Run(Stadtanzeige.Name(zeile.SourceCity).ToUpperInvariant()))
        {
            FontFamily = Mono,
            FontSize = 13,
        });
        absender.Blocks.Add(new Paragraph(new Run(zeile.SourceCompany ?? "")));

        var empfaenger = new Section();
        empfaenger.Blocks.Add(Feldbezeichnung("6 · Empfänger / Entladestelle"));
        empfaenger.Blocks.Add(new Paragraph(new Run(Stadtanzeige.Name(zeile.DestinationCity).ToUpperInvariant()))
        {
            FontFamily = Mono,
            FontSize = 13,
        });
        empfaenger.Blocks.Add(new Paragraph(new Run(zeile.DestinationCompany ?? "")));

        return ZweiSpalten(absender, empfaenger);
    }

    private static Block Ladung(JobRow zeile)
    {
        var feld = new Section();
        feld.Blocks.Add(Feldbezeichnung("7 · Ladung"));
        // StreckenKm is formatted with N0, which rounds to a whole number with the current
        // culture's group separator. For example, 1234.6 prints as 1,235 or 1.235.
        feld.Blocks.Add(VierSpalten(
            ("BEZEICHNUNG DES GUTES", zeile.CargoName ?? ""),
            ("ROHGEWICHT", zeile.GewichtText),
            ("STRECKE", $"{zeile.StreckenKm:N0} km"),
            ("SCHADEN", zeile.SchadenText)));
        // Any SpielArt other than Ats gets the second title. Rangiertext must be non-null, and its
        // separator is added only when it has text, so no trailing dot appears.
        feld.Blocks.Add(new Paragraph(new Run(
            $"Zeitraum {zeile.StartzeitText} bis {zeile.EndzeitText} · "
            + (zeile.Game == SpielArt.Ats ? "American Truck Simulator" : "Euro Truck Simulator 2")
            + $" · Höchstgeschwindigkeit {zeile.HoechstgeschwindigkeitText}"
            + (zeile.Rangiertext.Length > 0 ? " · " + zeile.Rangiertext : "")))
        {
            FontStyle = FontStyles.Italic,
            FontSize = 10.5,
            Foreground = Haarlinie,
            Margin = new Thickness(0, 6, 0, 0),
        });
        return feld;
    }

    private static Block Abrechnung(JobRow zeile)
    {
        var feld = new Section();
        feld.Blocks.Add(Feldbezeichnung("8 · Abrechnung"));
        // N2 uses the current culture, so 1234.5 prints as 1,234.50 € or 1.234,50 € depending on
        // the thread culture. Only this line is bold.
        feld.Blocks.Add(Geldzeile("Bruttoerlös", $"{zeile.GrossIncome:N2} €", fett: true));
        // The tax line is optional, like the ferry and train lines. All other deduction lines always
        // appear, even when their text is a placeholder.
        if (zeile.ZeigeSteuer)
        {
            feld.Blocks.Add(Geldzeile("./. Steuer 19 %", zeile.SteuerText));
        }

        // The two damage labels come from the row, while the fuel and toll lines use fixed labels.
        // Every value is preformatted text from the row and is not computed here.
        feld.Blocks.Add(Geldzeile("./. " + zeile.FrachtschadenLabel, zeile.FrachtschadenText));
        feld.Blocks.Add(Geldzeile("./. " + zeile.AnhaengerschadenLabel, zeile.AnhaengerschadenText));
        feld.Blocks.Add(Geldzeile("./. Kraftstoff", zeile.KraftstoffText));
        feld.Blocks.Add(Geldzeile("./. Maut", zeile.MautText));
        if (zeile.ZeigeFaehre)
        {
            feld.Blocks.Add(Geldzeile("./. Fähre", zeile.FaehreText));
        }

        if (zeile.ZeigeZug)
        {
            feld.Blocks.Add(Geldzeile("./. Zug", zeile.ZugText));
        }

        // A thin top rule and a thicker bottom rule (0.8 over 2.2) mark this as the closing total.
        var netto = new Paragraph
        {
            BorderBrush = Tinte,
            BorderThickness = new Thickness(0, 0.8, 0, 2.2),
            Padding = new Thickness(0, 4, 0, 4),
            Margin = new Thickness(0, 6, 0, 0),
        };
        netto.Inlines.Add(new Bold(new Run("Nettoerlös an die Spedition")));
        // Unlike the Geldzeile rows, the net amount is not right-aligned. It follows the label
        // after four spaces.
        netto.Inlines.Add(new Run(new string(' ', 4)));
        netto.Inlines.Add(new Bold(new Run(zeile.NettoerloesText) { FontFamily = Mono }));
        feld.Blocks.Add(netto);

        feld.Blocks.Add(new Paragraph(new Run(
            "Alle Beträge in Euro. Nicht ausgefüllte Felder („—“) liegen erst nach Ablieferung vor."))
        {
            FontStyle = FontStyles.Italic,
            FontSize = 10.5,
            Foreground = Haarlinie,
            Margin = new Thickness(0, 6, 0, 0),
        });
        return feld;
    }

    /// <summary>
    /// Each money line is a two-column, borderless table: the label goes left and the amount goes
    /// right in monospace. The inlines are typed as Inline so that fett can swap them for Bold
    /// wrappers around the same runs.
    /// </summary>
    private static Block Geldzeile(string bezeichnung, string betrag, bool fett = false)
    {
        Inline beschreibung = new Run(bezeichnung);
        Inline summe = new Run(betrag) { FontFamily = Mono };
        if (fett)
        {
            beschreibung = new Bold(beschreibung);
            summe = new Bold(summe);
        }

        var table = new Table { CellSpacing = 0, Margin = new Thickness(0, 0, 0, 3) };
        table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var zeile = new TableRow();
        zeile.Cells.Add(new TableCell(new Paragraph(beschreibung)) { BorderThickness = new Thickness(0), Padding = new Thickness(0) });
        zeile.Cells.Add(new TableCell(new Paragraph(summe) { TextAlignment = TextAlignment.Right }) { BorderThickness = new Thickness(0), Padding = new Thickness(0) });
        var gruppe = new TableRowGroup();
        gruppe.Rows.Add(zeile);
        table.RowGroups.Add(gruppe);
        return table;
    }

    /// <summary>
    /// Takes no input and always prints the same four instructions. Decimal markers number them 1
    /// to 4 in insertion order.
    /// </summary>
    private static Block Anweisungen()
    {
        var feld = new Section();
        feld.Blocks.Add(Feldbezeichnung("9 · Anweisungen an den Fahrer"));
        var liste = new List { MarkerStyle = TextMarkerStyle.Decimal, FontSize = 11.5 };
        // The local function closes over liste, so every call appends to the same list.
        void Punkt(string text) => liste.ListItems.Add(new ListItem(new Paragraph(new Run(text))));
        Punkt("Die Ladung ist unverzüglich der Disposition zu melden, sollte sie beim Verladen sichtbar beschädigt sein.");
        Punkt("Abweichungen von der geplanten Strecke über fünf vom Hundert sind der Disposition unverzüglich mitzuteilen.");
        Punkt("Der Auftragszettel ist bei der Ablieferung der Empfängerfirma zu übergeben oder auf Verlangen vorzuzeigen.");
        Punkt("Verzögerungen, gleich welcher Ursache, sind unverzüglich der Disposition zu melden.");
        feld.Blocks.Add(liste);
        return feld;
    }

    /// <summary>
    /// Das Feld für Vorbehalte und Bemerkungen des Empfängers. Bei einem aktiven
    /// Ankreuzformular zeigt es die ankreuzbare Liste. Ohne Protokoll oder bei
    /// übersprungenem Protokoll zeigt es vier leere Schreiblinien. Sonst zeigt es
    /// die vermerkten Punkte und die Bemerkung, jeweils als Satz.
    /// </summary>
    private static Block Bemerkungen(Ablieferprotokoll? protokoll, Zettelformular? formular)
    {
        var feld = new Section();
        feld.Blocks.Add(Feldbezeichnung("10 · Vorbehalte und Bemerkungen des Empfängers"));

        // The property pattern is false for a null form. An active checklist form therefore takes
        // precedence even when a protocol is present.
        if (formular is { Ankreuzen: true })
        {
            feld.Blocks.Add(new BlockUIContainer(formular.BaueAnkreuzliste(
                Serif, Script, Tinte, Haarlinie, SchreibschriftBlau, Schreiblinie)));
            return feld;
        }

        if (protokoll is null || protokoll.Uebersprungen)
        {
            // Four paragraphs, each holding a single space and only a bottom border, draw four
            // ruled blank lines for handwriting.
            for (int index = 0; index < 4; index++)
            {
                feld.Blocks.Add(new Paragraph(new Run(" "))
                {
                    BorderBrush = Schreiblinie,
                    BorderThickness = new Thickness(0, 0, 0, 0.3),
                    Margin = new Thickness(0, 0, 0, 16),
                    LineHeight = 17,
                });
            }

            return feld;
        }

        // The printed order follows Ablieferpunkte.Alle, not the order in which points were
        // recorded. Punkte is tested as a flag set, so each entry whose flag is set appears once.
        var eintraege = Ablieferpunkte.Alle
            .Where(eintrag => protokoll.Punkte.HasFlag(eintrag.Punkt))
            .Select(eintrag => eintrag.Wortlaut)
            .ToList();
        // The free-text remark always comes after the ticked points. An empty remark is skipped,
        // and with no points either, only the field label is shown.
        if (protokoll.Bemerkung.Length > 0)
        {
            eintraege.Add(protokoll.Bemerkung);
        }

        foreach (var eintrag in eintraege)
        {
            // A period is appended unless the text already ends with one. "Ladung nass" becomes
            // "Ladung nass.", while "Ladung nass." stays as it is. Text ending in "!" or "?" still
            // gets a period.
            feld.Blocks.Add(new Paragraph(new Run(eintrag.EndsWith('.') ? eintrag : eintrag + "."))
            {
                BorderBrush = Schreiblinie,
                BorderThickness = new Thickness(0, 0, 0, 0.3),
                Margin = new Thickness(0, 0, 0, 14),
                LineHeight = 14,
            });
        }

        return feld;
    }

    /// <summary>
    /// Die Unterschriftsfelder für Fahrer und Empfänger. Unter jedem Feld steht
    /// das Datum, beim Empfänger zusammen mit der Zielstadt.
    /// </summary>
    private static Block Unterschriften(JobRow zeile, Zettelformular? formular)
    {
        // An unfinished job (FinishedAt null) shows today's date as dd.MM.yyyy. A finished job
        // reuses AusgestelltAmText, the same text as field 1.
        var datum = zeile.FinishedAt is null
            ? DateTime.Now.ToString("dd.MM.yyyy")
            : zeile.AusgestelltAmText;

        var fahrer = new Section();
        fahrer.Blocks.Add(Feldbezeichnung("11 · Fahrer"));
        // The driver field starts as signed only when the form is at step Abgabe. With no form,
        // the comparison is false. The lambda stores the created control in the form's Fahrer
        // property.
        fahrer.Blocks.Add(Unterschrift(zeile.DriverName, formular,
            formular?.Schritt == Zettelschritt.Abgabe,
            (ziel, feld) => ziel.Fahrer = feld));
        fahrer.Blocks.Add(new Paragraph(new Run("Unterschrift · " + datum))
        {
            FontSize = 10.5,
            Foreground = Haarlinie,
            Margin = new Thickness(0, 2, 0, 0),
        });

        // Im Formular ohne Firmenname steht die Zielstadt statt einer Leerzeile.
        var empfaenger = formular is not null && string.IsNullOrEmpty(zeile.DestinationCompany)
            ? Stadtanzeige.Name(zeile.DestinationCity)
            : zeile.DestinationCompany ?? "";
        var empfangsblock = new Section();
        empfangsblock.Blocks.Add(Feldbezeichnung("12 · Empfänger"));
        // The receiver field is never pre-signed. Its control is stored in the form's Empfaenger
        // property.
        empfangsblock.Blocks.Add(Unterschrift(empfaenger, formular, unterschrieben: false,
            (ziel, feld) => ziel.Empfaenger = feld));
        // The date line always names the destination city, whether or not a company name was
        // printed above.
        empfangsblock.Blocks.Add(new Paragraph(new Run(
            "Unterschrift · " + (Stadtanzeige.Name(zeile.DestinationCity) + ", " + datum)))
        {
            FontSize = 10.5,
            Foreground = Haarlinie,
            Margin = new Thickness(0, 2, 0, 0),
        });

        return ZweiSpalten(fahrer, empfangsblock);
    }

    /// <summary>
    /// Die Unterschriftszeile. Ohne Formular steht der Name in Schreibschrift auf
    /// einer Linie. Mit Formular entsteht ein echtes Zeichenfeld, das im Formular
    /// vermerkt wird.
    /// </summary>
    private static Block Unterschrift(
        string name,
        Zettelformular? formular,
        bool unterschrieben,
        Action<Zettelformular, Unterschriftsfeld> merke)
    {
        // Without a form, this returns a static paragraph: the name in script on a ruled line.
        if (formular is null)
        {
            return new Paragraph(new Run(name))
            {
                FontFamily = Script,
                FontSize = 16,
                Foreground = SchreibschriftBlau,
                BorderBrush = Schreiblinie,
                BorderThickness = new Thickness(0, 0, 0, 0.6),
                Padding = new Thickness(0, 0, 0, 2),
            };
        }

        // With a form, merke registers the new control before it is returned. Building a second
        // slip with the same form replaces the controls stored from the earlier build.
        var feld = new Unterschriftsfeld(name, Script, SchreibschriftBlau, Schreiblinie, unterschrieben);
        merke(formular, feld);
        return new BlockUIContainer(feld);
    }

    /// <summary>Der Fuß: Firmenstempel mit Auftragsnummer, darunter Ausfertigungsvermerk und Blattangabe.</summary>
    private static Block StempelUndFuss(JobRow zeile)
    {
        // The stamp text has three centered lines, the last being the formatted job number.
        var stempeltext = new TextBlock
        {
            TextAlignment = TextAlignment.Center,
            FontFamily = Mono,
            FontSize = 10.5,
            FontWeight = FontWeights.Bold,
            Foreground = Stempelrot,
        };
        stempeltext.Inlines.Add(new Run("BRAVANOR"));
        stempeltext.Inlines.Add(new LineBreak());
        stempeltext.Inlines.Add(new Run("STUDIOS"));
        stempeltext.Inlines.Add(new LineBreak());
        stempeltext.Inlines.Add(new Run(Zettelentwurf.Nummerntext(zeile.Id)));
        // The fixed width of 90 keeps the stamp compact. LayoutTransform tilts it by -8 degrees
        // with space reserved for the rotated box, and 0.85 opacity lets the paper show through.
        var stempel = new Border
        {
            Width = 90,
            BorderBrush = Stempelrot,
            BorderThickness = new Thickness(1.4),
            Padding = new Thickness(6),
            Child = stempeltext,
            LayoutTransform = new RotateTransform(-8),
            HorizontalAlignment = HorizontalAlignment.Left,
            Opacity = 0.85,
        };

        var stempelblock = new BlockUIContainer(stempel);
        var links = new Paragraph(new Run("Ausfertigung 1 von 3 — Spedition · Durchschrift für Fahrer und Empfänger"))
        {
            FontSize = 9.5,
            Foreground = Haarlinie,
        };
        var rechts = new Paragraph(new Run("PS-14b · Auftrag " + Zettelentwurf.Nummerntext(zeile.Id) + " · Blatt 1/1"))
        {
            FontFamily = Mono,
            FontSize = 9.5,
            Foreground = Haarlinie,
            TextAlignment = TextAlignment.Right,
        };

        // The trailing underscore avoids a clash with the parameter zeile.
        var zeile_ = new Section();
        zeile_.Blocks.Add(stempelblock);
        // The two footer lines are placed through ZweiSpalten, which also draws a vertical rule
        // between them.
        zeile_.Blocks.Add(ZweiSpalten(new Section(links), new Section(rechts)));
        return zeile_;
    }

    /// <summary>
    /// One equal star column is added per tuple, so the name does not fix the count. Both callers
    /// pass four fields.
    /// </summary>
    private static Block VierSpalten(params (string Bezeichnung, string Wert)[] felder)
    {
        var table = new Table { CellSpacing = 0 };
        foreach (var _ in felder)
        {
            table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        }

        var zeile = new TableRow();
        foreach (var (bezeichnung, wert) in felder)
        {
            var zelle = new Section();
            zelle.Blocks.Add(Feldbezeichnung(bezeichnung));
            zelle.Blocks.Add(new Paragraph(new Run(wert)) { FontFamily = Mono, FontSize = 12.5 });
            // Every cell, including the last, gets a 0.8 right rule and 10 units of right padding.
            zeile.Cells.Add(new TableCell(zelle)
            {
                BorderBrush = Haarlinie,
                BorderThickness = new Thickness(0, 0, 0.8, 0),
                Padding = new Thickness(0, 0, 10, 0),
            });
        }

        var gruppe = new TableRowGroup();
        gruppe.Rows.Add(zeile);
        table.RowGroups.Add(gruppe);
        return table;
    }

    /// <summary>
    /// Only the left cell draws the 0.8 divider. Each side keeps 16 units of padding from it.
    /// </summary>
    private static Block ZweiSpalten(Block links, Block rechts)
    {
        var table = new Table { CellSpacing = 0 };
        table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var zeile = new TableRow();
        zeile.Cells.Add(new TableCell(links)
        {
            BorderBrush = Haarlinie,
            BorderThickness = new Thickness(0, 0, 0.8, 0),
            Padding = new Thickness(0, 0, 16, 0),
        });
        zeile.Cells.Add(new TableCell(rechts)
        {
            Padding = new Thickness(16, 0, 0, 0),
        });
        var gruppe = new TableRowGroup();
        gruppe.Rows.Add(zeile);
        table.RowGroups.Add(gruppe);
        return table;
    }

    private static Block Wasserzeichen()
    {
        // The text is large (72), red, and later faded to 0.12 opacity so that it reads as a
        // watermark.
        var stempel = new TextBlock
        {
            Text = "ABGEBROCHEN",
            FontFamily = Mono,
            FontSize = 72,
            FontWeight = FontWeights.Bold,
            Foreground = Stempelrot,
            TextAlignment = TextAlignment.Center,
        };
        // The -24 degree LayoutTransform rotates the text, and layout grows to fit the rotated
        // bounds.
        var wasserzeichen = new Border
        {
            Child = stempel,
            Opacity = 0.12,
            LayoutTransform = new RotateTransform(-24),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        return new BlockUIContainer(wasserzeichen) { TextAlignment = TextAlignment.Center };
    }
}
