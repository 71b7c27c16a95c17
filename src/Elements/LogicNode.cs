using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using Opsive.GraphDesigner.Editor.Controls.WatchedFields;
using System;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
namespace Opsive.GraphDesigner.Editor.Elements
{
    public class LogicNode : EditorNode
    {
        public override bool VerticalIcon { get { return true; } }
        public override object RuntimeNode { get { return m_Node; } }

        private Runtime.ILogicNode m_Node;
        private IConnectionSlot m_InputSlot;
        private VisualElement m_WatchedContents;

        /// <summary>
        /// Node property getter.
        /// </summary>
        public Runtime.ILogicNode Node { get { return m_Node; } }

        /// <summary>
        /// InputSlot property getter.
        /// </summary>
        public IConnectionSlot InputSlot { get { return m_InputSlot; } }

        /// <summary>
        /// AttachedEventNode getter/setter.
        /// </summary>
        public EventNode AttachedEventNode { get; set; }

        /// <summary>
        /// Returns all of the slots for the node.
        /// </summary>
        public override IConnectionSlot[] Slots { get { return new IConnectionSlot[] { m_OutputSlot, m_InputSlot }; } }

        /// <summary>
        /// Creates an LogicNode instance with the specified node.
        /// </summary>
        /// <param name="node">The node that the logic node represents.</param>
        /// <param name="nodeProperties">The properties of the node.</param>
        /// <param name="newPosition">Is the node going to be a new position?</param>
        public LogicNode(GraphWindow graphWindow, Runtime.ILogicNode node, Runtime.NodeProperties nodeProperties, bool newPosition) : base(graphWindow, node)
        {
            m_Node = node;
            // The node's Guid comes from its stored properties rather than being newly made.
            m_Guid = nodeProperties.GetGuid();

            style.alignItems = Align.Center;
            if (!graphWindow.GraphEditor.IsTree) {
                m_TitleContainer.AddToClassList("graph-logic-title-container");
            }
            m_WatchedContents = new VisualElement();
            m_NodeContainer.Add(m_WatchedContents);

            // The input and output depend on the GraphEditor type. Trees only have one parent, whereas state systems have many incoming and outgoing states.
            m_InputSlot = (!graphWindow.GraphEditor.IsTree ? (IConnectionSlot)new HiddenSlot(m_GraphWindow.GraphView, this, Direction.Input, Capacity.Multi) :
                                                             new HorizontalSlot(m_GraphWindow.GraphView, this, Direction.Input, Capacity.Single));
            // In a tree the slots live inside the selection container; otherwise they are added to
            // the node itself.
            var container = (m_GraphWindow.GraphEditor.IsTree ? m_SelectionContainer : this);
            // A hidden slot is not a VisualElement and is only added to the graph view, so it is
            // skipped here.
            if (m_InputSlot is VisualElement) {
                container.Add(m_InputSlot as VisualElement);
            }

            // Returns can't have children.
            if (!m_GraphWindow.GraphEditor.IsTree || node is Runtime.IParentNode) {
                // In a tree only parent nodes get an output slot, and it is Multi only when more
                // than one child is allowed; outside a tree every node gets a Multi output.
                m_OutputSlot = (!graphWindow.GraphEditor.IsTree ? (IConnectionSlot)new DoubleVerticalSlot(m_GraphWindow.GraphView, this, Direction.Output, Capacity.Multi) :
                                                                  new HorizontalSlot(m_GraphWindow.GraphView, this, Direction.Output, (node as Runtime.IParentNode).MaxChildCount > 1 ?
                                                                                                                                      Capacity.Multi : Capacity.Single));
                container.Add(m_OutputSlot as VisualElement);
            }
            // The view and watched fields are built before the stored properties and position are
            // applied.
            UpdateNodeView();
            UpdateWatchedFields();
            UpdateNodeProperties(nodeProperties);
            SetColorState(graphWindow.GraphEditor.IsNodeHierarchyEnabled(node) ? ColorState.Default : ColorState.Disabled);
            // The position is set last, with the stored width, once all slots and contents exist.
            SetPosition(nodeProperties.Position, nodeProperties.Width);
        }

        /// <summary>
        /// Updates the fields that are watched.
        /// </summary>
        public void UpdateWatchedFields()
        {
            // Old contents are cleared first so repeated calls never stack duplicate fields.
            m_WatchedContents.Clear();
            // The properties array can be shorter than the node index, for example after being
            // cleared; in that case nothing is shown.
            if (m_GraphWindow.Graph.LogicNodeProperties == null || m_GraphWindow.Graph.LogicNodeProperties.Length <= m_Node.Index) {
                return;
            }
            var nodeProperties = m_GraphWindow.Graph.LogicNodeProperties[m_Node.Index];
            if (nodeProperties.WatchedElements == null || nodeProperties.WatchedElements.Length == 0) {
                return;
            }
            var watchedFieldControl = WatchedFieldUtility.FindWatchedFieldControl(m_Node.GetType( ), true);
            if (watchedFieldControl == null) {
                return;
            }
            var graphObject = m_GraphWindow.Graph as Object;
            for (int i = 0; i < nodeProperties.WatchedElements.Length; ++i) {
                // Watched elements whose parent object cannot be found are skipped instead of
                // stopping the loop.
                var watchedParent = watchedFieldControl.GetWatchedParent(m_Node, nodeProperties.WatchedElements[i].ObjectIndex);
                if (watchedParent == null) {
                    continue;
                }

                var watchedElement = nodeProperties.WatchedElements[i];
                var watchedObjectType = TypeUtility.GetType(watchedElement.ObjectType);
                var fieldInfo = watchedObjectType.GetField(watchedElement.FieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var label = ObjectNames.NicifyVariableName(watchedElement.DisplayName);
                var tooltip = Opsive.Shared.Editor.Utility.EditorUtility.GetTooltip(fieldInfo);
                FieldInspectorView.AddField(graphObject, watchedParent, fieldInfo, null, (VisualElement element, FieldInfo addField) =>
                {
                    m_WatchedContents.Add(element);
                    var labelControl = element.Q<LabelControl>( );
                    if (labelControl != null) {
                        // The label's flex grow is turned off so it keeps its size inside the
                        // narrow node instead of pushing the value aside.
                        labelControl.RemoveFromClassList("flex-grow");
                        labelControl.style.flexGrow = 0;
                        labelControl.Label.text = label;
                    }
                }, (value) =>
                {
                    // Any change to a watched field serializes the graph, so the node and stored
                    // data stay in step.
                    m_GraphWindow.SerializeGraph(false, true);
                }, null, m_WatchedContents, marginAdjustment: LabelControl.WidthAdjustment.SuperShortHalf, objectFilter: m_Node);
            }
        }

        /// <summary>
        /// Sets the width of the node.
        /// </summary>
        /// <param name="width">The node width.</param>
        protected override void SetWidth(float width)
        {
            // The width may not exist if the logic node properties have been cleared.
            if (m_GraphWindow.Graph.LogicNodeProperties == null || m_GraphWindow.Graph.LogicNodeProperties.Length <= m_Node.Index) {
                return; 
            }
            var nodeProperties = m_GraphWindow.Graph.LogicNodeProperties[m_Node.Index];
            // An unchanged width returns early, which avoids writing the properties and repainting
            // connections for nothing.
            var deltaWidth = width - nodeProperties.Width;
            if (deltaWidth == 0) {
                return;
            }

            nodeProperties.Width = width;
            // The properties are written back into the array because they are read out as a copy
            // here.
            m_GraphWindow.Graph.LogicNodeProperties[m_Node.Index] = nodeProperties;
            SetPosition(nodeProperties.Position, nodeProperties.Width);
            if (m_InputSlot.Connections != null) {
                for (int i = 0; i < m_InputSlot.Connections.Count; ++i) {
                    // Incoming connections are repainted because their end points follow the
                    // node's new bounds.
                    m_InputSlot.Connections[i].MarkDirtyRepaint();
                }
            }
            base.SetWidth(width);
        }

        /// <summary>
        /// Use when the node is to be moved to the new position and updates the NodeProperties position accordingly.
        /// </summary>
        /// <param name="newPos">The new position of the editor node.</param>
        public override void SetPosition(Vector3 newPos)
        {
            // Only the position changes; the stored width is kept. As in SetWidth, the properties
            // may have been cleared.
            if (m_GraphWindow.Graph.LogicNodeProperties == null || m_GraphWindow.Graph.LogicNodeProperties.Length <= m_Node.Index) {
                return;
            }
            var nodeProperties = m_GraphWindow.Graph.LogicNodeProperties[m_Node.Index];
            SetPosition(newPos, nodeProperties.Width);
        }

        /// <summary>
        /// Changes the color state of the node.
        /// </summary>
        /// <param name="colorState">The color state that the node should be set to.</param>
        /// <param name="transitionDuration">The duration that the color should transition for.</param>
        /// <param name="sourceNode">The node that initiated the color change.</param>
        /// <returns>True if the node is visible.</returns>
        public override bool SetColorState(ColorState colorState, float transitionDuration = 0f, object sourceNode = null)
        {
            // When the base reports the node is not visible, the input slot color is left as it
            // was.
            if (!base.SetColorState(colorState, transitionDuration, sourceNode)) {
                return false;
            }

            // The node's visible property checks to see if any active return nodes are located within the logic node hierarchy. A disconnected
            // hierarchy may be shown if it has an active return node somewhere in the hierarchy.
            if (m_InputSlot != null && m_InputSlot is Slot) {
                (m_InputSlot as Slot).SetColorState(colorState, transitionDuration, sourceNode);
            }
            return true;
        }
    }
}
