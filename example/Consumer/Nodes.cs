// The example consumer's event nodes, kept-by-value conditions and custom inline node view.
using Opsive.GraphDesigner.Editor;
using Opsive.GraphDesigner.Editor.Controls.NodeViews;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Utility;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Example
{
    // ---- Event nodes, used by both kinds of graph. ----

    /// <summary>
    /// Base of the event nodes: the node a graph run starts from.
    /// </summary>
    [Serializable]
    public abstract class GraphEvent : IEventNode
    {
        [HideInInspector] public ushort ConnectedIndex = ushort.MaxValue;
        ushort IEventNode.ConnectedIndex { get => ConnectedIndex; set => ConnectedIndex = value; }
    }

    /// <summary>
    /// Starts the graph when it begins to run.
    /// </summary>
    [NodeDescription("Starts the graph when it begins to run.")]
    public class Start : GraphEvent { }

    /// <summary>
    /// Starts a branch when the named message is received; a graph may hold several.
    /// </summary>
    [AllowMultipleTypes]
    public class OnMessage : GraphEvent
    {
        [Tooltip("The message that starts the branch.")]
        public string Message = "Hello";
    }

    /// <summary>
    /// Added with the node that waits for a signal, and removed with it.
    /// </summary>
    [HideInFilterWindow, AllowMultipleTypes]
    public class OnSignal : GraphEvent { }

    // ---- Objects kept by value inside nodes. ----

    /// <summary>
    /// A condition kept inside a node ([InspectNode] field).
    /// </summary>
    [Serializable]
    public abstract class Condition { }

    public class IsTrue : Condition
    {
        public bool Value = true;
        public override string ToString() { return "Is True"; }
    }

    public class CompareNumber : Condition
    {
        public float Value;
        public float Limit = 10;
        public override string ToString() { return "Compare Number"; }
    }

    // ---- The inline view of a node: a counter drawn inside the node with a button. ----

    /// <summary>
    /// Draws the count of a Counter node and a button that adds one.
    /// </summary>
    [ControlType(typeof(Counter))]
    public class CounterView : NodeViewBase
    {
        private Button m_Button;

        public override void AddNodeView(GraphWindow graphWindow, VisualElement parent, object node)
        {
            var counter = node as Counter;
            var label = new Label("Count: " + counter.Count) { name = "counter-label" };
            m_Button = new Button(() => {
                graphWindow.RecordUndo("Count");
                counter.Count++;
                label.text = "Count: " + counter.Count;
                graphWindow.SerializeGraph();
            }) { text = "+1", name = "counter-button" };
            parent.Add(label);
            parent.Add(m_Button);
        }

        public override void SetEnabled(bool enable)
        {
            m_Button?.SetEnabled(enable);
        }
    }
}
