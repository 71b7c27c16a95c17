namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// The layers of the graph view's content, from back to front. A graph element is added to the layer of its index.
    /// </summary>
    public enum Layer
    {
        Group,      // Node groups stay behind everything else.
        Connection, // Connections are drawn above the groups.
        Node        // Nodes are drawn in front.
    }
}
