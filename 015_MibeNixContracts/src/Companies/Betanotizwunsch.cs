/*
 * Immutable record that carries one text value and can be deconstructed positionally into that
 * single property.
 */
namespace MibeNix.Contracts.Companies
{
    public sealed record Betanotizwunsch
    {
        public Betanotizwunsch(string Text)
        {
            this.Text = Text;
        }

        public string Text { get; init; }

        public void Deconstruct(out string Text)
        {
            Text = this.Text;
        }
    }
}
