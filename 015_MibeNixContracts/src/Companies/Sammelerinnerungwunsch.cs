/*
 * Carries the user ids for one batch reminder. The list is kept as given, including any empty or
 * duplicate entries.
 */
using System.Collections.Generic;

namespace MibeNix.Contracts.Companies
{
    public sealed record Sammelerinnerungwunsch
    {
        public Sammelerinnerungwunsch(IReadOnlyList<int> UserIds)
        {
            this.UserIds = UserIds;
        }

        public IReadOnlyList<int> UserIds { get; init; }

        public void Deconstruct(out IReadOnlyList<int> UserIds)
        {
            UserIds = this.UserIds;
        }
    }
}
