namespace TallaTro.Sorting
{
    /// <summary>
    /// One step of a plan: carry Amount into chest ChestId, onto its stack StackIndex, or - at -1 -
    /// into one of its empty slots.
    /// </summary>
    public struct Move
    {
        public int ChestId;
        public int Amount;
        /// <summary>
        /// default(Move) has StackIndex 0, not -1, so a Move left unset points at stack 0.
        /// </summary>
        public int StackIndex;
    }
}
