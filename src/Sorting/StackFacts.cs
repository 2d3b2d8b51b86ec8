namespace TallaTro.Sorting
{
    /// <summary>
    /// What the planner knows about one stack: which item it is (name, quality, world level),
    /// how many it holds and how many a stack of it can hold.
    /// </summary>
    public struct StackFacts
    {
        public string Name;
        public int Quality;
        public int WorldLevel;
        public int Stack;
        public int MaxStack;
    }
}
