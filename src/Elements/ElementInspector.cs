/*
 * Shows either a status prompt or a scrolling list of editable fields for a single selected graph
 * node or connection. UpdateInspector always calls ClearFields first, then builds the fields. For
 * a node, that means a header with a gear menu, name and comment fields, optional debug info and
 * the node's public fields found by reflection; for a connection, it means only its public fields.
 * Node edits look up the node's current index again, store the changed properties back into the
 * graph's LogicNodeProperties or EventNodeProperties at that index, refresh the node's view and
 * serialize the graph. The status label and the scroll view take turns being visible: ClearFields
 * shows the label and hides the view, and UpdateInspector swaps them only after it has built
 * fields.
 */
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
    using Object = UnityEngine.Object;
    using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

    /// <summary>
    /// ElementInspector which displays the properties of the nodes.
    /// </summary>
    public class ElementInspector : PanelInspector
    {
        /// <summary>
        /// Top padding in pixels, shared by the status label and the node header label.
        /// </summary>
        private const int c_TopLabelPadding = 2;
        /// <summary>
        /// Strings passed to EditorUtility.LoadAsset to get the two textures handed to the gear
        /// IconButton in ShowNodeFields.
        /// </summary>
        private static readonly string c_DarkGearIcon = "a6830915f96702642a40e27fac81aa6f";
        private static readonly string c_LightGearIcon = "d8f201654be27a241b5d6e2d557f9ef9";

        /// <summary>
        /// Visible whenever no single element is being inspected; its text depends on whether the
        /// graph is a tree.
        /// </summary>
        private Label m_StatusLabel;
        /// <summary>
        /// Holds every generated field; ClearFields empties and hides it, and UpdateInspector shows
        /// it again only after fields were added.
        /// </summary>
        private ScrollView m_ScrollView;
        /// <summary>
        /// Invoked by ClearFields only when it is called with notify set to true and fields were
        /// actually removed.
        /// </summary>
        private Action m_OnNodeCleared;

        public Action OnNodeCleared { get => m_OnNodeCleared; set => m_OnNodeCleared = value; }
        public GraphWindow GraphWindow { get => m_GraphWindow; }

        /// <summary>
        /// Initializes the ElementInspector.
        /// </summary>
        /// <param name="graphWindow">The GraphWindow this node is being displayed within.</param>
        public ElementInspector(GraphWindow graphWindow) : base(graphWindow)
        {
            m_StatusLabel = new Label();
            m_StatusLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
            m_StatusLabel.style.whiteSpace = WhiteSpace.Normal;
            m_StatusLabel.style.paddingTop = c_TopLabelPadding;
            Add(m_StatusLabel);

            m_ScrollView = new ScrollView(ScrollViewMode.Vertical);
            m_ScrollView.AddToClassList("vertical-layout");
            Add(m_ScrollView);

            // The scroll view is not hidden yet, so this call runs through to hiding it, leaving
            // only the status prompt visible without raising the cleared event.
            ClearFields(false);
        }

        /// <summary>
        /// Returns the name of the panel.
        /// </summary>
        /// <returns>The name of the panel.</returns>
        public override string GetPanelName()
        {
            return "Element Inspector";
        }

        /// <summary>
        /// Updates the inspector.
        /// </summary>
        /// <param name="selectionCount">The number of elements selected in the graph.</param>
        /// <param name="inspectedElement">The selected element that should be displayed.</param>
        public void UpdateInspector(int selectionCount, VisualElement inspectedElement)
        {
            // Every update starts from a cleared panel, so a selection count of zero leaves the
            // prompt showing. So does a lone element that is neither a node nor, in a non-tree
            // graph, a connection.
            ClearFields(false);

            // Show the connection or node fields.
            if (selectionCount == 1) {
                var foundInspect = false;
                if (inspectedElement is EditorNode editorNode) {
                    ShowNodeFields(editorNode);
                    foundInspect = true;
                } else if (!m_GraphWindow.GraphEditor.IsTree && inspectedElement is Connection connection) {
                    ShowConnectionFields(connection);
                    foundInspect = true;
                }

                // Only show the element fields when one node is selected.
                if (foundInspect) {
                    m_StatusLabel.style.display = DisplayStyle.None;
                    m_ScrollView.style.display = DisplayStyle.Flex;
                }
            } else if (selectionCount > 1) {
                // With several elements selected no fields are built; only the prompt text
                // changes.
                if (m_GraphWindow.GraphEditor.IsTree) {
                    m_StatusLabel.text = "Select a single node to display its properties.";
                } else {
                    m_StatusLabel.text = "Select a single node or connection to display its properties.";
                }
            }
        }

        /// <summary>
        /// Shows the properties of the specified node.
        /// </summary>
        /// <param name="node">The node that should be displayed.</param>
        private void ShowNodeFields(EditorNode node)
        {
            var runtimeNode = node.RuntimeNode;
            var nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(runtimeNode);
            // Logic nodes read their properties from LogicNodeProperties and all other nodes from
            // EventNodeProperties, both at the index returned by GetNodeIndex.
            var nodeProperties = node is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] : m_GraphWindow.Graph.EventNodeProperties[nodeIndex];
            var nodeType = runtimeNode.GetType();

            var headerElement = new VisualElement();
            headerElement.AddToClassList("horizontal-layout");
            m_ScrollView.contentContainer.Add(headerElement);

            // Show the name of the node in the inspector.
            var label = new Label();
            // Turns the runtime type name into a readable title, for example "MoveTowards" becomes
            // "Move Towards"; the tooltip keeps the full type name.
            label.text = ObjectNames.NicifyVariableName(nodeType.Name);
            label.tooltip = nodeType.ToString();
            label.style.unityTextAlign = TextAnchor.MiddleLeft;
            label.style.unityFontStyleAndWeight = FontStyle.Bold;
            label.style.paddingTop = c_TopLabelPadding;
            label.style.paddingBottom = 4;
            label.style.flexGrow = 1;
            label.style.overflow = Overflow.Hidden;
            headerElement.Add(label);

            // The intermediate nameField/commentField variables hold a reference to the fields so they can be updated within the DropdownMenu callbacks.
            var nameField = new TextField();
            var commentField = new TextField();

            var gearButton = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkGearIcon), EditorUtility.LoadAsset<Texture>(c_LightGearIcon), IconButton.ButtonStyle.NoBorder);
            // The negative margin pulls the button left over the end of the flex-growing label so
            // it sits at the header's edge.
            gearButton.style.marginLeft = -22;
            gearButton.clicked += () => {
                var menu = new GenericMenu();
                menu.AddItem(new GUIContent("Edit Script"), false, () => {
                    var monoScript = ElementInspector.GetMonoScript(runtimeNode);
                    if (monoScript != null) {
                        UnityEditor.AssetDatabase.OpenAsset(monoScript);
                    }
                });
                menu.AddItem(new GUIContent("Locate Script"), false, () => {
                    var monoScript = ElementInspector.GetMonoScript(runtimeNode);
                    if (monoScript != null) {
                        UnityEditor.Selection.activeObject = monoScript;
                    }
                });
                menu.AddItem(new GUIContent("Reset"), false, () => {
                    // The index and properties are looked up again because the graph may have
                    // changed between building the panel and clicking the menu item.
                    nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(runtimeNode);
                    nodeProperties = node is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] : m_GraphWindow.Graph.EventNodeProperties[nodeIndex];
                    nodeProperties.DisplayName = string.Empty;
                    nodeProperties.Comment = string.Empty;
                    // Fully transparent black, stored as the reset color.
                    nodeProperties.Color = new Color(0, 0, 0, 0);
                    // SetValueWithoutNotify keeps the value-changed callbacks below from firing
                    // and writing the cleared text back a second time.
                    nameField.SetValueWithoutNotify(string.Empty);
                    commentField.SetValueWithoutNotify(string.Empty);
                    if (node is LogicNode) {
                        // The edited properties must be stored back at the same index for the
                        // graph to keep them. Logic nodes also have their runtime node reset
                        // before the graph is serialized and the node view refreshed.
                        m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] = (LogicNodeProperties)nodeProperties;
                        ((ILogicNode)node.RuntimeNode).Reset();
                    } else {
                        m_GraphWindow.Graph.EventNodeProperties[nodeIndex] = nodeProperties;
                    }
                    m_GraphWindow.SerializeGraph(false);
                    node.UpdateNodeProperties(nodeProperties);
                });
                menu.ShowAsContext();
            };
            headerElement.Add(gearButton);

            nameField.label = "Name";
            nameField.tooltip = "The name of the node.";
            nameField.value = nodeProperties.DisplayName;
            nameField.RegisterValueChangedCallback((c) =>
            {
                // Each keystroke re-resolves the index and properties so the write goes to the
                // node's current slot.
                nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(runtimeNode);
                nodeProperties = node is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] : m_GraphWindow.Graph.EventNodeProperties[nodeIndex];
                nodeProperties.DisplayName = c.newValue;
                if (node is LogicNode) {
                    // An empty name on a logic node is stored as DefaultNodeDisplayName, while the
                    // field itself stays empty. Event nodes may keep an empty name.
                    if (string.IsNullOrEmpty(nodeProperties.DisplayName)) {
                        nodeProperties.DisplayName = m_GraphWindow.GraphEditor.DefaultNodeDisplayName;
                    }
                    m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] = (LogicNodeProperties)nodeProperties;
                } else {
                    m_GraphWindow.Graph.EventNodeProperties[nodeIndex] = nodeProperties;
                }
                // The node view updates live on every change, but undo and serialization wait for
                // focus to leave the field.
                node.UpdateNodeProperties(nodeProperties);
            });
            nameField.RegisterCallback<FocusOutEvent>(c =>
            {
                // Recording undo and serializing on focus out produces one undo step per edit
                // session instead of one per character.
                m_GraphWindow.RecordUndo("Change Node Name");
                m_GraphWindow.SerializeGraph(false);
            });
            m_ScrollView.contentContainer.Add(nameField);
            var commentLabel = new Label("Comment");
            commentLabel.style.marginLeft = 3;
            commentLabel.tooltip = "Describes more details about the node.";
            m_ScrollView.contentContainer.Add(commentLabel);
            commentField.multiline = true;
            commentField.style.height = 45;
            // The inner text input is resized as well so the multiline box matches the 45 pixel
            // field height; this is skipped if no such child is found.
            var commentInputVisualElement = commentField.Q("unity-text-input");
            if (commentInputVisualElement != null) {
                commentInputVisualElement.style.height = 45;
            }
            commentField.value = nodeProperties.Comment;
            commentField.RegisterValueChangedCallback((c) =>
            {
                nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(runtimeNode);
                nodeProperties = node is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] : m_GraphWindow.Graph.EventNodeProperties[nodeIndex];
                nodeProperties.Comment = c.newValue;
                if (node is LogicNode) {
                    m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] = (LogicNodeProperties)nodeProperties;
                } else {
                    m_GraphWindow.Graph.EventNodeProperties[nodeIndex] = nodeProperties;
                }
                node.UpdateNodeProperties(nodeProperties);    
            });
            commentField.RegisterCallback<FocusOutEvent>(c =>
            {
                m_GraphWindow.RecordUndo("Change Node Comment");
                m_GraphWindow.SerializeGraph(false);
            });
            m_ScrollView.contentContainer.Add(commentField);

            // Only show the indexes if the settings are enabled.
            if (m_GraphWindow.GraphEditor.Settings.ShowNodeDebugInfo) {
                var nodinfoFoldout = new Foldout();
                nodinfoFoldout.text = "Node Info";
                m_ScrollView.contentContainer.Add(nodinfoFoldout);
                nodinfoFoldout.Add(new Label() { text = "Hash: " + runtimeNode.GetHashCode() });
                nodinfoFoldout.Add(new Label() { text = "Index: " + nodeIndex });
                // Tree logic nodes list parent and sibling indexes, every logic node lists its
                // runtime index, and event nodes list their connected index.
                if (runtimeNode is ILogicNode logicNode) {
                    if (runtimeNode is ITreeLogicNode treeLogicNode) {
                        nodinfoFoldout.Add(new Label() { text = "Parent Index: " + treeLogicNode.ParentIndex });
                        nodinfoFoldout.Add(new Label() { text = "Sibling Index: " + treeLogicNode.SiblingIndex });
                    }
                    nodinfoFoldout.Add(new Label() { text = "Runtime Index: " + logicNode.RuntimeIndex });
                } else if (runtimeNode is IEventNode eventNode) {
                    nodinfoFoldout.Add(new Label() { text = "Connected Index: " + eventNode.ConnectedIndex });
                }
            }

            // Retrieve the additional fields.
            var exclusionFields = new HashSet<string>();
            exclusionFields.Add("Index");
            exclusionFields.Add("m_Index");
            exclusionFields.Add("index");
            exclusionFields.Add("ParentIndex");
            exclusionFields.Add("m_ParentIndex");
            exclusionFields.Add("parentIndex");
            exclusionFields.Add("SiblingIndex");
            exclusionFields.Add("m_SiblingIndex");
            exclusionFields.Add("siblingIndex");
            exclusionFields.Add("ConnectedIndex");
            exclusionFields.Add("m_ConnectedIndex");
            exclusionFields.Add("connectedIndex");

            // Show the additional properites.
            FieldInspectorView.AddFields(m_GraphWindow.Graph as Object, runtimeNode, MemberVisibility.Public, m_ScrollView.contentContainer, (VisualElement element, FieldInfo field) =>
            {
                // Members that produced no element are skipped.
                if (element == null) {
                    return;
                }

                var canWatchVariable = false;

                // Objects can't be watched.
                if (field != null && !typeof(ILogicNode).IsAssignableFrom(Serializer.GetElementType(field.FieldType))) {
                    // An element counts as watchable if any bindable descendant is something other
                    // than a Label, meaning it has an editable control.
                    element.Query<BindableElement>().ForEach((BindableElement bindableElement) =>
                    {
                        if (!(bindableElement is Label)) {
                            canWatchVariable = true;
                        }
                        return bindableElement;
                    });
                }
                // Watchable fields on logic nodes are wrapped in WatchedContent, and every other
                // element is added as it is.
                if (canWatchVariable && runtimeNode is ILogicNode) {
                    m_ScrollView.contentContainer.Add(new WatchedContent(runtimeNode as ILogicNode, -1, field, element, ""));
                } else {
                    m_ScrollView.contentContainer.Add(element);
                }
            }, (value) =>
            {
                m_GraphWindow.SerializeGraph(false);
            }, null, null, false, null, LabelControl.WidthAdjustment.LabelWidth, exclusionFields, null);
        }

        /// <summary>
        /// Shows the properties of the specified connection.
        /// </summary>
        /// <param name="connection">The connection that should be displayed.</param>
        private void ShowConnectionFields(Connection connection)
        {
            // Connections get only their public fields, with the graph serialized on each value
            // change.
            FieldInspectorView.AddFields(m_GraphWindow.Graph as Object, connection.RuntimeConnection, MemberVisibility.Public, m_ScrollView.contentContainer, (value) =>
            {
                m_GraphWindow.SerializeGraph(false);
            });
        }

        /// <summary>
        /// Clears the properites from the inspector.
        /// </summary>
        /// <param name="notify">Should the cleared event be notified.</param>
        public void ClearFields(bool notify)
        {
            // The prompt text is refreshed even when the panel is already clear, so it always
            // matches the graph type.
            if (m_GraphWindow.GraphEditor.IsTree) {
                m_StatusLabel.text = "Select a node to display its properties.";
            } else {
                m_StatusLabel.text = "Select a node or connection to display its properties.";
            }

            // The ElementInspector is already cleared.
            m_StatusLabel.style.display = DisplayStyle.Flex;
            // Returning here when the view is already hidden means nothing is removed and
            // OnNodeCleared is not raised. So repeated clears notify at most once until fields are
            // shown again.
            if (m_ScrollView.style.display == DisplayStyle.None) {
                return;
            }

            // Children are removed from last to first so each RemoveAt index stays valid as the
            // count shrinks.
            for (int i = m_ScrollView.contentContainer.childCount - 1; i >= 0; i--) {
                m_ScrollView.contentContainer.RemoveAt(i);
            }
            m_ScrollView.style.display = DisplayStyle.None;

            // The event may not be hooked up if the element inspector is currently in use.
            if (notify && m_OnNodeCleared != null) {
                m_OnNodeCleared();
            }
        }

        /// <summary>
        /// Returns the corresponding MonoScript for the given object.
        /// </summary>
        /// <param name="obj">The object to return the MonoScript of.</param>
        /// <returns>The MonoScript of the given object.</returns>
        public static UnityEditor.MonoScript GetMonoScript(object obj)
        {
            // A null object yields null, and so does an object with no matching script, in which
            // case the Edit and Locate menu items do nothing.
            if (obj == null) { return null; }
            var type = obj.GetType();
            // Scans every loaded MonoScript and returns the first whose class equals the object's
            // exact runtime type. A script declaring only a base class does not match.
            var list = Resources.FindObjectsOfTypeAll(typeof(UnityEditor.MonoScript));
            for (int i = 0; i < list.Length; i++) {
                if (list[i] != null && (list[i] as UnityEditor.MonoScript).GetClass() != null && (list[i] as UnityEditor.MonoScript).GetClass().Equals(type)) {
                    return list[i] as UnityEditor.MonoScript;
                }
            }
            return null;
        }
    }
}
