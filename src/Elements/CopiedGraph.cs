/*
 * Holds a snapshot of selected graph elements as serialized data so they can be rebuilt later in a
 * graph window. Copy clears every stored collection, then records each selected logic node, event
 * node, connection and group. References from one logic node to another are saved as ushort
 * indexes rather than as node objects. Paste rebuilds the nodes first and records in
 * m_GuidByCopiedGuid which new GUID replaced each copied GUID. It then uses that map to rebuild
 * connections, adds offset groups, serializes the graph and selects everything it created, so Copy
 * must run before Paste gives any result.
 */
using Opsive.GraphDesigner.Editor.Controls.WatchedFields;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Utility;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Stores the copied graph elements so they can be pasted.
    /// </summary>
    public class CopiedGraph : ScriptableObject
    {
        /// <summary>
        /// Entry i pairs with m_NodeProperties[i]; both are added in the same Copy branch, and
        /// Paste relies on that index pairing to give each rebuilt node its properties.
        /// </summary>
        [SerializeField] private ResizableArray<Serialization> m_Nodes = new ResizableArray<Serialization>();
        [SerializeField] private ResizableArray<LogicNodeProperties> m_NodeProperties = new ResizableArray<LogicNodeProperties>();
        /// <summary>
        /// Paired by index with m_EventNodeProperties in the same way as m_Nodes and
        /// m_NodeProperties.
        /// </summary>
        [SerializeField] private ResizableArray<Serialization> m_EventNodes = new ResizableArray<Serialization>();
        [SerializeField] private ResizableArray<NodeProperties> m_EventNodeProperties = new ResizableArray<NodeProperties>();
        /// <summary>
        /// Each entry is an output/input pair of copied node GUIDs; Paste translates them through
        /// m_GuidByCopiedGuid.
        /// </summary>
        [SerializeField] private ResizableArray<EditorData.NodeTransition> m_NodeConnections = new ResizableArray<EditorData.NodeTransition>();
        [SerializeField] private ResizableArray<GroupProperties> m_NodeGroups = new ResizableArray<GroupProperties>();
        /// <summary>
        /// Holds the GUID strings of nodes that were disabled when copied, so Paste can disable the
        /// matching new nodes.
        /// </summary>
        [SerializeField] private HashSet<string> m_DisabledNodes = new HashSet<string>();

        /// <summary>
        /// Maps each copied node GUID to the GUID of the node created for it by the current Paste;
        /// it is cleared at the start of each Paste.
        /// </summary>
        private Dictionary<string, string> m_GuidByCopiedGuid = new Dictionary<string, string>();

        /// <summary>
        /// Copies a list of selected graph elements.
        /// </summary>
        /// <param name="graphWindow">The graph window that is displaying the graph.</param>
        /// <param name="elements">The elements that should be copied.</param>
        public void Copy(GraphWindow graphWindow, List<ISelectable> elements)
        {
            // Every collection is cleared first, so each Copy replaces the stored contents rather
            // than appending to them.
            m_Nodes.Clear();
            m_NodeProperties.Clear();
            m_EventNodes.Clear();
            m_EventNodeProperties.Clear();
            m_DisabledNodes.Clear();
            m_NodeConnections.Clear();
            m_NodeGroups.Clear();
            foreach (var element in elements) {
                if (element is LogicNode) {
                    var logicNode = element as LogicNode;
                    // The callback decides how each field is stored: a field holding a logic node,
                    // or a list of them, without InspectNodeAttribute is stored by node index. For
                    // example, a children list holding the nodes at indexes 3 and 7 is saved as
                    // ushort[] {3, 7}.
                    m_Nodes.Add(Opsive.Shared.Utility.Serialization.Serialize(logicNode.Node, ((type, field, value) =>
                    {
                        if (typeof(IList).IsAssignableFrom(type)) {
                            // This returns true for all lists, not just ILogicNode lists so more checking must be made.
                            var elementType = Serializer.GetElementType(type, false);
                            if (typeof(ILogicNode).IsAssignableFrom(elementType)) {
                                // A field marked with InspectNodeAttribute keeps its node objects,
                                // and a null FieldInfo is treated as unmarked.
                                if (field == null || field.GetCustomAttribute<InspectNodeAttribute>() == null) {
                                    var valueList = value as IList;
                                    // A null list has no elements to convert, so it is stored as
                                    // is.
                                    if (valueList == null) {
                                        return new Shared.Utility.Serialization.ValidatedObject() { Type = field.FieldType, Obj = value };
                                    }
                                    var array = new ushort[valueList.Count];
                                    for (int i = 0; i < array.Length; ++i) {
                                        array[i] = ((ILogicNode)valueList[i]).Index;
                                    }
                                    return new Shared.Utility.Serialization.ValidatedObject() { Type = typeof(ushort[]), Obj = array };
                                } else {
                                    return new Shared.Utility.Serialization.ValidatedObject() { Type = field.FieldType, Obj = value };
                                }
                            }
                        } else if (typeof(ILogicNode).IsAssignableFrom(type)) {
                            // The null-conditional Index lets a null node reference be saved as a
                            // null value instead of throwing.
                            if (field == null || field.GetCustomAttribute<InspectNodeAttribute>() == null) {
                                return new Shared.Utility.Serialization.ValidatedObject() { Type = typeof(ushort), Obj = ((ILogicNode)value)?.Index };
                            } else {
                                return new Shared.Utility.Serialization.ValidatedObject() { Type = field.FieldType, Obj = value };
                            }
                        }
                        // General case - save it.
                        return new Shared.Utility.Serialization.ValidatedObject() { Type = field.FieldType, Obj = value };
                    })));
                    // Properties are read at the node's Index in the graph, so each
                    // m_NodeProperties entry lines up with the node serialized just before it.
                    m_NodeProperties.Add(graphWindow.Graph.LogicNodeProperties[logicNode.Node.Index]);
                    if (!graphWindow.Graph.IsNodeEnabled(true, logicNode.Node.Index)) {
                        // The disabled state is keyed by the GUID of the properties entry that was
                        // just added.
                        m_DisabledNodes.Add(m_NodeProperties[m_NodeProperties.Count - 1].GuidString);
                    }
                } else if (element is EventNode) {
                    var eventNode = element as EventNode;
                    // Event nodes are serialized without a callback, so none of their fields are
                    // converted to indexes.
                    m_EventNodes.Add(Opsive.Shared.Utility.Serialization.Serialize(eventNode.Node));
                    // An event node's position in the graph comes from the graph editor rather
                    // than from a field on the node.
                    var index = graphWindow.GraphEditor.GetNodeIndex(eventNode.Node);
                    m_EventNodeProperties.Add(graphWindow.Graph.EventNodeProperties[index]);
                    if (!graphWindow.Graph.IsNodeEnabled(false, index)) {
                        m_DisabledNodes.Add(m_EventNodeProperties[m_EventNodeProperties.Count - 1].GuidString);
                    }
                    // An attached event node has no connection element: its link is kept as one.
                    if (!graphWindow.GraphEditor.IsTree && eventNode.Node.ConnectedIndex != ushort.MaxValue) {
                        // ushort.MaxValue marks an unattached event node. Otherwise the event
                        // node's GUID is stored as the output and the GUID of the logic node at
                        // ConnectedIndex as the input.
                        m_NodeConnections.Add(new EditorData.NodeTransition(eventNode.Guid.ToString(), graphWindow.Graph.LogicNodeProperties[eventNode.Node.ConnectedIndex].GuidString));
                    }
                } else if (element is Connection) {
                    var connection = element as Connection;
                    // Stored as output then input GUID, matching the order Paste reads back.
                    m_NodeConnections.Add(new EditorData.NodeTransition(connection.Output.EditorNode.Guid.ToString(), connection.Input.EditorNode.Guid.ToString()));
                } else if (element is NodeGroup) {
                    var nodeGroup = element as NodeGroup;
                    // A new GroupProperties is built from the group's properties, and Paste later
                    // builds yet another one from it.
                    m_NodeGroups.Add(new GroupProperties(nodeGroup.GroupProperties));
                }
            }
        }

        /// <summary>
        /// Paste the graph elements into the graph.
        /// </summary>
        /// <param name="graphWindow">The graph window that is displaying the graph.</param>
        public void Paste(GraphWindow graphWindow)
        {
            LogicNode inputNode;
            // Each paste creates nodes with new GUIDs, so mappings left from a previous paste must
            // not carry over.
            m_GuidByCopiedGuid.Clear();
            var selectedElements = new List<ISelectable>();
            // Create the nodes.
            for (int i = 0; i < m_Nodes.Count; ++i) {
                // Two callbacks are used. The first maps each declared field type to the type Copy
                // wrote, and the second turns stored indexes back into nodes. Indexes are looked
                // up in the current graph's LogicNodes, so a reference resolves to whichever node
                // holds that index when this node is added.
                var node = graphWindow.GraphView.AddCopiedNode(m_Nodes[i].DeserializeFields(MemberVisibility.Public, (type, field) =>
                {
                    // Uses the same rules as the Copy callback, so ushort and ushort[] data is
                    // read with the type it was written with.
                    if (typeof(IList).IsAssignableFrom(type)) {
                        // This returns true for all lists, not just ILogicNode lists so more checking must be made.
                        var elementType = Serializer.GetElementType(type, false);
                        if (typeof(ILogicNode).IsAssignableFrom(elementType) && (field == null || field.GetCustomAttribute<InspectNodeAttribute>() == null)) {
                            return typeof(ushort[]);
                        }
                    } else if (typeof(ILogicNode).IsAssignableFrom(type) && (field == null || field.GetCustomAttribute<InspectNodeAttribute>() == null)) {
                        return typeof(ushort);
                    }
                    return type;
                },
                (fieldInfoObj, task, value) =>
                {
                    // Null values, including lists that were stored as null, are returned
                    // unchanged.
                    if (value == null) {
                        return value;
                    }

                    var fieldInfo = fieldInfoObj as FieldInfo;
                    var fieldType = fieldInfo.FieldType;
                    if (typeof(IList).IsAssignableFrom(fieldType)) {
                        // This returns true for all lists, not just ILogicNode lists so more checking must be made.
                        var elementType = Serializer.GetElementType(fieldType, false);
                        if (typeof(ILogicNode).IsAssignableFrom(elementType)) {
                            var children = value as IList;
                            if (typeof(ILogicNode).IsAssignableFrom(elementType)) {
                                // For an array field, a typed array is built, and indexes outside
                                // the current graph leave null slots. For example, stored {3, 12}
                                // in a 10-node graph gives [node 3, null].
                                if (fieldType.IsArray) {
                                    var newChildren = Array.CreateInstance(Serializer.GetElementType(fieldType, false), children.Count) as ILogicNode[];
                                    for (int j = 0; j < newChildren.Length; ++j) {
                                        var childIndex = (ushort)children[j];
                                        if (graphWindow.Graph.LogicNodes != null && childIndex < graphWindow.Graph.LogicNodes.Length) {
                                            newChildren[j] = graphWindow.Graph.LogicNodes[childIndex];
                                        }
                                    }
                                    return newChildren;
                                } else {
                                    // Generic lists are rebuilt as List<T> of the element type,
                                    // and other lists come from the field type's own constructor.
                                    // Unlike the array case, out-of-range indexes are skipped, so
                                    // the list can be shorter than stored.
                                    IList newChildren;
                                    if (fieldType.IsGenericType) {
                                        newChildren = Activator.CreateInstance(typeof(List<>).MakeGenericType(Serializer.GetElementType(fieldType, false))) as IList;
                                    } else {
                                        newChildren = Activator.CreateInstance(fieldType) as IList;
                                    }
                                    for (int j = 0; j < children.Count; ++j) {
                                        var childIndex = (ushort)children[j];
                                        if (graphWindow.Graph.LogicNodes != null && childIndex < graphWindow.Graph.LogicNodes.Length) {
                                            newChildren.Add(graphWindow.Graph.LogicNodes[childIndex]);
                                        }
                                    }
                                    return newChildren;
                                }
                            }
                        }
                    } else if (typeof(ILogicNode).IsAssignableFrom(fieldType)) {
                        // A single node reference out of range for the current graph is left null,
                        // as in the list cases above.
                        return graphWindow.Graph.LogicNodes != null && (ushort)value < graphWindow.Graph.LogicNodes.Length ? graphWindow.Graph.LogicNodes[(ushort)value] : null;
                    }
                    // General case - set the value.
                    return value;
                }) as ILogicNode, new LogicNodeProperties(m_NodeProperties[i]));
                // Dictionary.Add throws if the same copied GUID is added twice.
                m_GuidByCopiedGuid.Add(m_NodeProperties[i].GuidString, node.Guid.ToString());
                if (m_DisabledNodes.Contains(m_NodeProperties[i].GuidString)) {
                    // Restores the disabled state the source node had when it was copied.
                    EditorNode.EnableDisableNodeHierarchy(graphWindow, node, node.Node, node.Node.Index, false);
                }
                selectedElements.Add(node);
            }

            // Create the events nodes.
            for (int i = 0; i < m_EventNodes.Count; ++i) {
                var eventNodeObject = m_EventNodes[i].DeserializeFields(MemberVisibility.Public) as IEventNode;
                var addNode = true;
                // Unless the type carries AllowMultipleTypes, the event node is skipped when the
                // graph already holds an event node of the same type or a base type.
                if (eventNodeObject.GetType().GetCustomAttribute<AllowMultipleTypes>() == null && graphWindow.Graph.EventNodes != null) {
                    for (int j = 0; j < graphWindow.Graph.EventNodes.Length; ++j) {
                        if (graphWindow.Graph.EventNodes[j].GetType().IsAssignableFrom(eventNodeObject.GetType())) {
                            addNode = false;
                            break;
                        }
                    }
                }
                // A skipped event node gets no GUID mapping, so the connection branch below never
                // attaches it.
                if (!addNode) {
                    continue;
                }
                // The event node should initially be disconnected.
                eventNodeObject.ConnectedIndex = ushort.MaxValue;
                var node = graphWindow.GraphView.AddCopiedNode(eventNodeObject, new NodeProperties(m_EventNodeProperties[i]));
                m_GuidByCopiedGuid.Add(m_EventNodeProperties[i].GuidString, node.Guid.ToString());
                if (m_DisabledNodes.Contains(m_EventNodeProperties[i].GuidString)) {
                    EditorNode.EnableDisableNodeHierarchy(graphWindow, node, node.Node, graphWindow.GraphEditor.GetNodeIndex(node.Node), false);
                }
                selectedElements.Add(node);
            }

            // Create the connections.
            for (int i = 0; i < m_NodeConnections.Count; ++i) {
                string inputNodeGuid;
                // Connections whose input node was not pasted are dropped.
                if (!m_GuidByCopiedGuid.TryGetValue(m_NodeConnections[i].InputNodeGuid, out inputNodeGuid)) {
                    continue;
                }
                // The input end must be a logic node present in the view; any other element is
                // skipped.
                if (!(graphWindow.GraphView.NodeByGuid.TryGetValue(inputNodeGuid, out var inputEditorNode) && (inputNode = inputEditorNode as LogicNode) != null)) {
                    continue;
                }
                // An unmapped output GUID falls back to the copied GUID, so a pasted node can
                // attach to a node still in the graph.
                if (!m_GuidByCopiedGuid.TryGetValue(m_NodeConnections[i].OutputNodeGuid, out var outputNodeGuid)) {
                    outputNodeGuid = m_NodeConnections[i].OutputNodeGuid; // The output node may be connecting to a hierarchy node that is not being pasted.
                }
                // The output node may no longer exist in the view, in which case the connection is
                // skipped.
                if (!graphWindow.GraphView.NodeByGuid.TryGetValue(outputNodeGuid, out var outputEditorNode)) {
                    continue;
                }

                var connected = false;
                if (outputEditorNode is LogicNode outputNode) {
                    // The input's index is saved before Connect because connecting can move the
                    // node to a new index.
                    var originalIndex = inputNode.Node.Index;
                    var addToHierarchy = false;
                    if (graphWindow.GraphEditor.Connect(outputNode.Node, inputNode.Node, ref addToHierarchy)) {
                        connected = true;
                        // The nodes being added can change the indexes of other nodes. Update the indexes accordingly.
                        if (originalIndex > inputNode.Node.Index) {
                            // Event nodes pointing into the range the input moved over are shifted
                            // by the moved distance plus the input's child count. For example,
                            // input moved from 8 to 3 with 2 children gives 7, so an event
                            // attached at 5 becomes 12.
                            var childCount = originalIndex - inputNode.Node.Index + graphWindow.GraphEditor.GetChildCount(inputNode.Node);
                            if (graphWindow.Graph.EventNodes != null) {
                                for (int j = 0; j < graphWindow.Graph.EventNodes.Length; ++j) {
                                    var eventNode = graphWindow.Graph.EventNodes[j];
                                    if (eventNode.ConnectedIndex < originalIndex && eventNode.ConnectedIndex >= inputNode.Node.Index) {
                                        eventNode.ConnectedIndex = (ushort)(eventNode.ConnectedIndex + childCount);
                                        graphWindow.Graph.EventNodes[j] = eventNode;
                                    }
                                }
                            }
                        }
                    }
                } else if (outputNodeGuid != m_NodeConnections[i].OutputNodeGuid) {
                    // Only a pasted event node is connected; an event node that was not pasted keeps its node.
                    var eventNode = (outputEditorNode as EventNode);
                    // Event links are attached only in non-tree graphs, matching Copy, which
                    // records them only for non-tree graphs.
                    eventNode.Node.ConnectedIndex = inputNode.Node.Index;
                    if (!graphWindow.GraphEditor.IsTree) {
                        eventNode.AttachNode(inputNode.Node.Index);
                    }
                    connected = true;
                }

                if (connected) {
                    // The connection element is drawn only after the graph-level link succeeded; a
                    // null result is simply not selected.
                    var connection = graphWindow.GraphView.CreateConnection(outputEditorNode, inputEditorNode);
                    if (connection != null) {
                        selectedElements.Add(connection);
                    }
                }
            }

            // Create the groups.
            for (int i = 0; i < m_NodeGroups.Count; ++i) {
                var nodeGroup = new GroupProperties(m_NodeGroups[i]);
                var rect = nodeGroup.Rect;
                // Offset by 10 units on each axis so the pasted group does not sit exactly over
                // the copied one.
                rect.position += new Vector2(10, 10);
                nodeGroup.Rect = rect;
                var group = graphWindow.GraphView.CreateNodeGroup(nodeGroup, true);
                selectedElements.Add(group);
            }

            // The graph is serialized once, after every node, connection and group has been added.
            graphWindow.SerializeGraph(true, true);

            // Initially select all of the created items.
            for (int i = 0; i < selectedElements.Count; ++i) {
                graphWindow.GraphView.AddToSelection(selectedElements[i]);
            }
        }
    }
}
