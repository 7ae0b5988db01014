namespace MibeNix.Contracts.Companies
{
    /// <summary>
    /// Request to grant or remove the tester role.
    /// </summary>
    public sealed record Rolleanstosswunsch
    {
        public Rolleanstosswunsch(bool SollRolle)
        {
            this.SollRolle = SollRolle;
        }

        // true bringt die Rolle, false holt sie zurück
        public bool SollRolle { get; init; }

        public void Deconstruct(out bool SollRolle)
        {
            SollRolle = this.SollRolle;
        }
    }
}
