namespace TallaTro.Sorting
{
    /// <summary>
    /// How much of the sorting chest may be spent on homeless things: it always keeps
    /// more empty slots than the reserve.
    /// </summary>
    public static class Reserve
    {
        public static bool HasRoom(int emptySlots, int reserve)
        {
            if (reserve < 0) reserve = 0;
            // Strictly greater: 3 empty slots with a reserve of 3 gives no room. A negative
            // reserve counts as zero, so one empty slot is enough.
            return emptySlots > reserve;
        }
    }
}
