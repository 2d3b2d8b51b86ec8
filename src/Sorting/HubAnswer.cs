namespace TallaTro.Sorting
{
    /// <summary>What the sorting chest says when asked to keep a homeless thing itself.</summary>
    public enum HubAnswer
    {
        /// <summary>
        /// Takes is first, so it has the value 0 and default(HubAnswer) is Takes.
        /// </summary>
        Takes,
        SwitchedOff,
        Paused,
        InUse,
        NoRoom,
        Unusable,
    }
}
