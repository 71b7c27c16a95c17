using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.UIElements.Controls.Types;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using System;
using System.Collections;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Controls
{
    /// <summary>
    /// Node type controls for ILogicNodes and IList<ILogicNode> fields.
    /// </summary>
    [ControlType(typeof(ILogicNode))]
    [ControlType(typeof(ILogicNode[]))]
    [ControlType(typeof(IInspectorSelectableNode))]
    [ControlType(typeof(IInspectorSelectableNode[]))]
    public class NodeTypeControl : TypeControlBase
    {
        private const string c_DarkIdentifyIcon = "e3dd7165ff2ab494e9b11d88c64e2255";
        private const string c_LightIdentifyIcon = "9bd54e2c55410bc4b9a189d8cfee42d8";
        private const string c_DarkRemoveIcon = "936417eacfb2dee4f878b37c90ea8f94";
        private const string c_LightRemoveIcon = "b725c10f732ca284abb8cb593a459ae8";

        /// <summary>
        /// The element draws its own label beside the Select button.
        /// </summary>
        public override bool UseLabel => false;

        /// <summary>
        /// Returns the type control which will represent the value.
        /// </summary>
        /// <param name="input">Container for all of the TypeControl data.</param>
        /// <returns>The represented value.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            return new NodeElement(input.Target, input.Field, input.Value, input.UserData, input.OnChangeEvent);
        }

        /// <summary>
        /// Contains a variable and object reference field.
        /// </summary>
        private class NodeElement : VisualElement
        {
            private object m_Target;
            private FieldInfo m_Field;
            private object m_Value;
            private ILogicNode m_Node;

            private Func<object, bool> m_OnChangeEvent;
            private GraphWindow m_GraphWindow;
            private Button m_Button;
            private VisualElement m_Container;
            private bool m_SelectingNode;

            /// <summary>
            /// NodeElement constructor.
            /// </summary>
            /// <param name="target">The target object.</param>
            /// <param name="field">The field that is being inspected.</param>
            /// <param name="value">The value of the field.</param>
            public NodeElement(object target, FieldInfo field, object value, object userData, Func<object, bool> onChangeEvent)
            {
                m_Target = target;
                m_Field = field;
                m_Value = value;
                // A node's own fields exclude that node from selection; otherwise the owning node
                // comes from the user data.
                m_Node = target is ILogicNode ? target as ILogicNode : userData as ILogicNode;
                m_OnChangeEvent = onChangeEvent;

                var container = new VisualElement();
                container.AddToClassList("horizontal-layout");
                Add(container);

                var labelElement = new Label();
                labelElement.text = ObjectNames.NicifyVariableName(field.Name);
                var tooltip = field.GetCustomAttribute<TooltipAttribute>();
                if (tooltip != null) {
                    labelElement.tooltip = tooltip.tooltip;
                }
                
                labelElement.style.flexGrow = 1;
                container.Add(labelElement);

                m_Button = new Button();
                m_Button.style.alignSelf = Align.FlexStart;
                m_Button.text = "Select";
                m_Button.clicked += () =>
                {
                    ChangeSelection(!m_SelectingNode);
                };
                // Assignment is disabled in play mode.
                m_Button.SetEnabled(!Application.isPlaying);
                container.Add(m_Button);

                m_Container = new VisualElement();
                Add(m_Container);

                // Graph window listeners are added on attach and removed on detach so a closed
                // inspector leaves none behind.
                RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
                RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            }

            /// <summary>
            /// Registers the callback listeners.
            /// </summary>
            /// <param name="evt">The AttachToPanelEvent.</param>
            private void OnAttachToPanel(AttachToPanelEvent evt)
            {
                // The element can sit in the element inspector or directly in the graph view; one
                // of them must be an ancestor or the fallback throws.
                var elementInspector = GetFirstAncestorOfType<Elements.ElementInspector>();
                if (elementInspector != null) {
                    m_GraphWindow = elementInspector.GraphWindow;
                } else {
                    var graphView = GetFirstAncestorOfType<GraphView>();
                    m_GraphWindow = graphView.GraphWindow;
                }
                // Clicks are caught at the window root so clicking any node in the graph can
                // assign it.
                m_GraphWindow.rootVisualElement.RegisterCallback<MouseDownEvent>(OnMouseDown);
                m_GraphWindow.rootVisualElement.RegisterCallback<KeyDownEvent>(OnKeyDown);

                ShowCurrentNodes();
            }

            /// <summary>
            /// Shows the list of currently selected nodes.
            /// </summary>
            private void ShowCurrentNodes()
            {
                m_Container.Clear();
                // List and array fields show one row per entry; a single-node field shows one row
                // with index -1.
                if (typeof(IList).IsAssignableFrom(m_Field.FieldType)) {
                    var fieldValues = (IList)m_Value;
                    if (fieldValues == null) {
                        return;
                    }
                    for (int i = 0; i < fieldValues.Count; ++i) {
                        // A null entry is removed; RemoveNode shows the remaining entries again, so
                        // this pass over the old collection ends.
                        if (fieldValues[i] == null) {
                            RemoveNode(i);
                            return;
                        }
                        ShowNode(fieldValues[i], i);
                    }
                } else {
                    var fieldValue = m_Value;
                    if (fieldValue == null) {
                        return;
                    }
                    ShowNode(fieldValue, -1);
                }
            }

            /// <summary>
            /// Adds the node to the UI.
            /// </summary>
            /// <param name="node">The node to show.</param>
            /// <param name="index">The index within the node collection (if applicable).</param>
            private void ShowNode(object node, int index)
            {
                var container = new VisualElement();
                container.AddToClassList("horizontal-layout");

                // The type name is shown because nodes carry no display name here.
                var nodeLabel = new Label(" • " + ObjectNames.NicifyVariableName(node.GetType().Name));
                nodeLabel.tooltip = node.GetType().FullName;
                nodeLabel.style.flexGrow = 1;
                container.Add(nodeLabel);

                var identifyButton = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkIdentifyIcon), EditorUtility.LoadAsset<Texture>(c_LightIdentifyIcon), IconButton.ButtonStyle.NoBackground);
                identifyButton.style.height = identifyButton.style.width = 18f;
                identifyButton.clicked += () =>
                {
                    Identify(node);
                };
                identifyButton.SetEnabled(!Application.isPlaying);
                container.Add(identifyButton);

                var removeButton = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkRemoveIcon), EditorUtility.LoadAsset<Texture>(c_LightRemoveIcon), IconButton.ButtonStyle.NoBackground);
                removeButton.style.height = removeButton.style.width = 18f;
                removeButton.clicked += () =>
                {
                    // The index is fixed when the row is built; rows are rebuilt after every
                    // removal so it stays current.
                    RemoveNode(index);
                };
                removeButton.SetEnabled(!Application.isPlaying);
                container.Add(removeButton);

                m_Container.Add(container);
            }

            /// <summary>
            /// Identifies the specified node.
            /// </summary>
            /// <param name="node">The node to identify.</param>
            private void Identify(object node)
            {
                // A node nested inside a container has no editor node of its own, so its container
                // is highlighted.
                ILogicNode logicNode = null;
                // The object could be a child or the object itself.
                if (node is ILogicNode) {
                    logicNode = node as ILogicNode;
                } else { // Find the parent. Should always be inside another node.
                    var nodes = m_GraphWindow.Graph.LogicNodes;
                    if (nodes == null) {
                        return;
                    }
                    var foundParentNode = false;
                    for (int i = 0; i < nodes.Length; ++i) {
                        if (!(nodes[i] is IContainerNode)) {
                            continue;
                        }
                        var containerNode = nodes[i] as IContainerNode;
                        if (containerNode.Nodes == null) {
                            continue;
                        }
                        for (int j = 0; j < containerNode.Nodes.Length;++j) {
                            if (containerNode.Nodes[j] != node) {
                                continue;
                            }
                            logicNode = nodes[i];
                            foundParentNode = true;
                            break;
                        }
                        // Return once the parent is found.
                        if (foundParentNode) {
                            break;
                        }
                    }
                    // A node found in no container is left without a highlight.
                    if (!foundParentNode) {
                        return;
                    }
                }

                // Identify the node.
                var editorNode = m_GraphWindow.GraphView.NodeByNodeIndex[logicNode.Index];
                // The highlight fades back to the default colour over 0.3 seconds after one
                // second.
                editorNode.SetColorState(ColorState.Identify, 0, null);
                editorNode.schedule.Execute(() => {
                    editorNode.SetColorState(ColorState.Default, 0.3f, null);
                }).ExecuteLater(1000);
            }

            /// <summary>
            /// Removes the node at the specified index (or entire value if index is not valid).
            /// </summary>
            /// <param name="index"></param>
            private void RemoveNode(int index)
            {
                // Multiple nodes can be selected within a list. Otherwise a single node can be selected.
                if (typeof(IList).IsAssignableFrom(m_Field.FieldType)) {
                    var fieldValues = (IList)m_Value;
                    // Arrays cannot shrink in place, so a new shorter array replaces the stored
                    // value.
                    if (m_Field.FieldType.IsArray) {
                        var values = new ArrayList(fieldValues);
                        values.RemoveAt(index);
                        m_Value = values.ToArray(fieldValues.GetType().GetElementType());
                    } else {
                        fieldValues.RemoveAt(index);
                        m_Value = fieldValues;
                    }
                } else {
                    m_Value = null;
                }
                // The field is written directly as well as through the change event so the target
                // object holds the value at once.
                m_Field.SetValue(m_Target, m_Value);
                m_OnChangeEvent(m_Value);

                // Leaving selection mode also clears the window's exclusive selection.
                ChangeSelection(false);

                ShowCurrentNodes();
            }

            /// <summary>
            /// Changes the selection of node selection.
            /// </summary>
            /// <param name="select">Should the element enter node selection mode?</param>
            private void ChangeSelection(bool select)
            {
                m_SelectingNode = select;
                m_Button.text = m_SelectingNode ? "Deselect" : "Select";
                // Exclusive selection tells the graph window that clicks are used for assignment
                // while this mode is active.
                m_GraphWindow.ExclusiveSelection = m_SelectingNode;
            }

            /// <summary>
            /// Assigns the clicked node while the element is in node selection mode.
            /// </summary>
            /// <param name="evt">The MouseDownEvent.</param>
            private void OnMouseDown(MouseDownEvent evt)
            {
                // Cancel if anything is other than the left button. Exit node selection.
                if (evt.button != (int)MouseButton.LeftMouse) {
                    // Any button other than the left one cancels selection mode, even when the
                    // element is not selecting.
                    ChangeSelection(false);
                    return;
                }

                // Cancel if no node is to be assigned.
                if (!m_SelectingNode) {
                    return;
                }

                // Check if the target is a valid node.
                if (!(evt.target is VisualElement)) {
                    ChangeSelection(false);
                    return;
                }

                // Only nodes are supported.
                var target = evt.target as VisualElement;
                var parentNode = target.GetFirstAncestorOfType<LogicNode>();
                // Clicks off a node, or on the node owning this field, end selection without
                // changes.
                if (parentNode == null || parentNode.Node == m_Node) {
                    ChangeSelection(false);
                    return;
                }

                // The click is consumed so the graph view does not also select or drag the node.
                evt.StopPropagation();

                // The node being assigned must match the field's element type.
                var selectedType = parentNode.Node.GetType();
                var elementType = Serializer.GetElementType(m_Field.FieldType, false);
                // For list fields the element type is checked; for a single field it is the field
                // type itself.
                if (!elementType.IsAssignableFrom(selectedType)) {
                    ChangeSelection(false);
                    return;
                }

                // Assign the child.
                AddNode(parentNode.Node);
            }

            /// <summary>
            /// Adds the specified node to the collection.
            /// </summary>
            /// <param name="node">The node to add.</param>
            private void AddNode(ILogicNode node)
            {
                // Multiple nodes can be selected within a list. Otherwise a single node can be selected.
                if (typeof(IList).IsAssignableFrom(m_Field.FieldType)) {
                    var fieldValues = (IList)m_Value;
                    if (m_Field.FieldType.IsArray) {
                        var values = fieldValues as ILogicNode[];
                        if (values == null) {
                            // An empty array field gets a one-element array of the declared
                            // element type, so derived-type arrays keep their type.
                            values = Array.CreateInstance(Serializer.GetElementType(m_Field.FieldType, false), 1) as ILogicNode[];
                        } else {
                            // Assignment appends; the same node can be added more than once.
                            var grown = Array.CreateInstance(values.GetType().GetElementType(), values.Length + 1) as ILogicNode[];
                            values.CopyTo(grown, 0);
                            values = grown;
                        }
                        values[values.Length - 1] = node;
                        m_Value = values;
                    } else {
                        if (fieldValues == null) {
                            if (m_Field.FieldType.IsGenericType) {
                                // Generic list fields get a List of the element type; other list
                                // types need a parameterless constructor.
                                fieldValues = Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(Serializer.GetElementType(m_Field.FieldType, false))) as IList;
                            } else {
                                fieldValues = Activator.CreateInstance(m_Field.FieldType) as IList;
                            }
                        }
                        fieldValues.Add(node);
                        m_Value = fieldValues;
                    }
                } else {
                    m_Value = node;
                }
                m_Field.SetValue(m_Target, m_Value);
                m_OnChangeEvent(m_Value);

                // The new node is highlighted to confirm which node was assigned.
                Identify(node);

                ChangeSelection(false);

                ShowCurrentNodes();
            }

            /// <summary>
            /// Ends the node selection.
            /// </summary>
            private void OnKeyDown(KeyDownEvent evt)
            {
                // Any key press ends selection mode.
                ChangeSelection(false);
            }

            /// <summary>
            /// Unregister various callback listeners.
            /// </summary>
            /// <param name="evt">The DetachFromPanelEvent.</param>
            private void OnDetachFromPanel(DetachFromPanelEvent evt)
            {
                // Selection mode is ended on detach so the graph window is never left in exclusive
                // selection.
                ChangeSelection(false);
                m_GraphWindow.rootVisualElement.UnregisterCallback<MouseDownEvent>(OnMouseDown);
                m_GraphWindow.rootVisualElement.UnregisterCallback<KeyDownEvent>(OnKeyDown);
            }
        }
    }
}
