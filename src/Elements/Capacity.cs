namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Possible connection capacity.
    /// </summary>
    public enum Capacity
    {
        /// <summary>
        /// Single slots hold at most one connection at a time.
        /// </summary>
        Single, // Slot can have 1 connection
        Multi, // Slot can have multiple connections
    }
}
