namespace Pelderia.Shared.Panel
{
    /// <summary>What the layout needs of one entry: its section, its key and its sort order.</summary>
    public struct LayoutInput
    {
        public string Section;
        public string Key;
        /// <summary>
        /// Sort position handed to PanelLayout along with Section and Key.
        /// </summary>
        public int Order;
    }
}
