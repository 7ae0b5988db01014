namespace MibeNix.Contracts.Companies
{
    /// <summary>
    /// Eine Wirkung des Rechtesystems: ein Bereich, der durch eine Bedingung freigeschaltet wird.
    /// Zur Laufzeit prüft man die Bedingung gegen die Rechte eines Agenten –
    /// ohne sie dort hart zu verdrahten.
    /// </summary>
    /// <param name="Bereich">Der Bereich der Maschine, aus Sicht der Agenten beschrieben.</param>
    /// <param name="Was">Kurzer Hinweis, wie es wirkt.</param>
    /// <param name="Braucht">Das Recht, das den Bereich freischaltet.</param>
    /// <param name="Greift">Ob die Wirkung greift.</param>
    public sealed record Wirkung(string Bereich, string Was, Recht Braucht, bool Greift)
    {
        /// <summary>Ob der Bereich mit der gegebenen Rechtemaske offensteht.</summary>
        public bool Offen(long rechte) => Rechtekatalog.Erlaubt(rechte, this.Braucht);

        /// <summary>Die Bedingung als Klartext, für Anzeigen und Protokolle.</summary>
        public string Bedingung => Rechtewirkung.Klartext(this.Braucht);
    }

    /// <summary>
    /// Eine Abhängigkeit zwischen Rechten: ohne <paramref name="Braucht"/> kann
    /// <paramref name="Recht"/> nicht greifen – gedacht für Validierung beim Vergeben.
    /// </summary>
    /// <param name="Recht">Das Recht, das eine Abhängigkeit hat.</param>
    /// <param name="Braucht">Das Recht, das dazu nötig ist.</param>
    /// <param name="Folge">Kurze Erklärung, was dann nicht passiert.</param>
    public sealed record Abhaengigkeit(Recht Recht, Recht Braucht, string Folge);

    /// <summary>
    /// Kurzer Hinweis zu einem Recht: was es tut und was ohne andere dazu fehlt.
    /// Gedacht für kleine UI-Hinweise, nicht als Handbuch.
    /// </summary>
    /// <param name="Text">Knapper Hinweis.</param>
    /// <param name="Rat">Optional: was noch dazu nötig ist, sonst leer.</param>
    public sealed record Rechtehinweis(string Text, string Rat);
}
