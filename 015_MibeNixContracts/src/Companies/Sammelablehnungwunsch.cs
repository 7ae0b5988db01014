/*
 * Bundles several application ids with one category and one shared rejection text, so that a batch
 * of applications can be rejected in one request. The list is stored as given, with no check for
 * empty or duplicate ids.
 */
using System.Collections.Generic;

namespace MibeNix.Contracts.Companies
{
    public sealed record Sammelablehnungwunsch
    {
        public Sammelablehnungwunsch(IReadOnlyList<int> BewerbungIds, string Kategorie, string Text)
        {
            this.BewerbungIds = BewerbungIds;
            this.Kategorie = Kategorie;
            this.Text = Text;
        }

        public IReadOnlyList<int> BewerbungIds { get; init; }

        public string Kategorie { get; init; }

        // ein gemeinsamer Ablehnungstext für alle
        public string Text { get; init; }

        public void Deconstruct(out IReadOnlyList<int> BewerbungIds, out string Kategorie, out string Text)
        {
            BewerbungIds = this.BewerbungIds;
            Kategorie = this.Kategorie;
            Text = this.Text;
        }
    }
}
