namespace TallaTro
{
    /// <summary>Which language the chest speaks: Valheim's own, or one chosen outright.</summary>
    public enum ModLanguage
    {
        /// <summary>
        /// Game follows the game's own language; the others are fixed.
        /// </summary>
        Game,
        English,
        Deutsch,
    }
}
