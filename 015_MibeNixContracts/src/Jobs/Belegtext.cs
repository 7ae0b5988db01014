/*
 * Turns a short error code from an image receipt upload into a German display text via
 * Anzeigetext.Text. Unknown non-empty codes are returned as they are, and null or blank input gets
 * a generic failure text.
 */
using System;

namespace MibeNix.Contracts.Jobs
{
    public static class Belegtext
    {
        public static string Fehler(string meldung)
        {
            // Trimming first means " kein_bild " still matches its case, and null becomes empty so
            // it reaches the default.
            switch ((meldung ?? "").Trim())
            {
            case "bild_zu_gross":
                return Anzeigetext.Text("Das Bild ist zu groß. Sechs Megabyte sind das Höchste.");
            case "bild_falscher_typ":
                return Anzeigetext.Text("Nur PNG und JPG gehen.");
            case "zu_viele_bilder":
                return Anzeigetext.Text("Mehr als {0} Bilder je Fahrt gehen nicht.", 5);
            case "fahrt_zu":
                return Anzeigetext.Text("Diese Fahrt ist abgerechnet, daran ändert ein Beleg nichts mehr.");
            case "bild_ordner":
                return Anzeigetext.Text("Das Bild konnte auf dem Server nicht abgelegt werden.");
            case "kein_bild":
                return Anzeigetext.Text("Da war kein Bild dabei.");
            case var s when s.Length > 0:
                return s;
            default:
                return Anzeigetext.Text("Das Bild ging nicht durch.");
            }
        }
    }

}
