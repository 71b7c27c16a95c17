namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// The color state of an editor element.
    /// </summary>
    public enum ColorState : byte
    {
        /// <summary>
        /// The byte backing keeps the state one byte wide.
        /// </summary>
        Default,
        Active,
        Identify,
        Disabled,
        None,
    }
}
