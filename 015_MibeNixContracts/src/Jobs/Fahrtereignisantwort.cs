namespace MibeNix.Contracts.Jobs;

using MibeNix.Contracts.Karte;

/// <summary>
/// Die Antwort der Anlage auf eine Ereignismeldung: ob und wie sie gebucht wurde.
/// </summary>
public sealed record Fahrtereignisantwort(
    bool Gebucht,
    int Art,
    decimal Betrag,
    string Beschreibung,
    bool ZahltFahrer,
    bool Betriebstankstelle,
    string Stadt,
    bool Nachgemeldet = false)
{
    /// <summary>Der Anzeigetext zur gebuchten Meldung: für Strafen (Art 10) mit dem Zahler, für Tankvorgänge (Art 9) mit dem Ort, sonst mit Betrag und Zahler; ungebucht oder ohne Beschreibung leer.</summary>
    public string Meldung
    {
        get
        {
            // An empty string means the UI shows nothing for unbooked replies or replies without a
            // description.
            if (!Gebucht || Beschreibung.Length == 0) return "";
            string an = ZahltFahrer ? Anzeigetext.Text("geht von deinem Lohn ab") : Anzeigetext.Text("zahlt die Spedition");
            // For fines, the text states the payer itself, so the general payer text "an" is not
            // used.
            if (Art == 10)
            {
                return ZahltFahrer
                    ? Anzeigetext.Text("{0}: {1:N2} Strafe, abgebucht von deinem Konto", Beschreibung, Betrag)
                    : Anzeigetext.Text("{0}: {1:N2} Strafe, zahlt die Spedition", Beschreibung, Betrag);
            }
            if (Art == 9)
            {
                // The company fuel station takes priority over the city; with neither, no place is
                // added. Fuel texts never name a payer.
                string ort = Betriebstankstelle
                    ? Anzeigetext.Text(" an der Betriebstankstelle")
                    : (Stadt is { Length: > 0 } s ? Anzeigetext.Text(" in {0}", Stadtanzeige.Name(s)) : "");
                return Anzeigetext.Text("{0}{1}, {2:N2}", Beschreibung, ort, Betrag);
            }
            // Zero or negative amounts show only the description, with no amount and no payer.
            return Betrag > 0m ? Anzeigetext.Text("{0}, {1:N2}, {2}", Beschreibung, Betrag, an) : Beschreibung;
        }
    }
}
