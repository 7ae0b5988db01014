using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Companies;

/// <summary>
///     Ein Unterreiter der Spedition, wie er im Bearbeiten-Fenster einer Spedition erscheint.
/// </summary>
/// <param name="Name">Die Beschriftung des Reiters.</param>
/// <param name="Unterbereich">Der Pfad unter der Spedition.</param>
/// <param name="Braucht">
///     Die Rechte von denen nur eines reicht. Steht keines drin, ist der Reiter immer offen.
/// </param>
/// <param name="Greift">Wird mit dem Reiter mitgeführt.</param>
public sealed record Reiter(string Name, string Unterbereich, Recht[] Braucht, bool Greift)
{
    /// <summary>
    /// With an empty Braucht the tab is always open. Otherwise one matching right is enough, but
    /// that right must be held with all of its own bits, as Erlaubt checks.
    /// </summary>
    public bool Offen(long rechte)
    {
        return Braucht.Length == 0 || Braucht.Any(recht => Rechtekatalog.Erlaubt(rechte, recht));
    }

    // Die Rechte als lesbarer Text, aus denen sich ergibt, wann der Reiter offen ist.
    public string Bedingung => Braucht.Length == 0
        ? "immer sichtbar"
        : string.Join(" oder ", Braucht.Select(Rechtewirkung.Klartext));
}
