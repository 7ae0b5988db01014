/*
 * Admin enums for request tabs, flagged-account filters, key colours and user dialogs, plus an
 * adapter for copying, choosing a save location and yes/no prompts.
 */
namespace MibeNix.ViewModels;

public enum Antragsreiter { Offen, Benutzernamen, Speditionsnamen, Logos, Erledigt }

public enum Auffaelligfilter { Offen, Rot, Bot, Meine, Erledigt }

public enum Schluesselfarbe { Gruen, Gelb, Rot, Cyan }

public enum Benutzerdialog { Keiner, Nachricht, Umbenennen, Sperren, Entsperren, Finanzen, Verwarnen, Rollenwechsel }

public interface IAdminoberflaeche
{
    Task KopiereAsync(string text);
    Task<string> SpeicherortAsync(string vorschlag, string art, string endung);
    Task<bool> FrageAsync(string titel, string text);
}
