/*
 * Immutable record that holds a single reply text and can be deconstructed into that one value.
 */
namespace MibeNix.Contracts.Companies
{
    public sealed record Sternantwortwunsch
    {
        public Sternantwortwunsch(string Text)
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
