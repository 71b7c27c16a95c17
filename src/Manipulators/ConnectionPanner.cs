using Opsive.GraphDesigner.Editor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Manipulators
{
    /// <summary>
    /// Manipulator which handles panning while a connection is active.
    /// </summary>
    public class ConnectionPanner : GraphPanner
    {
        protected override bool CanPan { get => true; }
        /// <summary>
        /// Activates on the first mouse move without a press, so edge scrolling works while a
        /// connection is drawn.
        /// </summary>
        protected override bool RequireMouseDown { get => false; }

        /// <summary>
        /// ConnectionPanner constructor.
        /// </summary>
        /// <param name="graphView">The graph view that the manipulator belongs to.</param>
        public ConnectionPanner(GraphView graphView) : base(graphView) { }
    }
}
