namespace Pelderia.Shared.Panel
{
    /// <summary>A loaded mod that carries the panel: its GUID and the panel version it carries.</summary>
    public struct PanelCandidate
    {
        public string Guid;
        /// <summary>
        /// The panel version carried by the mod with this Guid.
        /// </summary>
        public int Version;
    }
}
