/*
 * Draws a resizable, colorable rectangle behind graph nodes and keeps its stored GroupProperties
 * in step with edits to its title, description, size and color. Each edit records an undo step on
 * the graph, updates m_GroupProperties and calls SerializeGraph. Setup finishes in
 * OnGeometryChanged, which runs once to add the drag and context-menu manipulators. While the
 * group is dragged, the drag's start captures every logic or event node overlapping the group's
 * rect into ContainedNodes, and the drag's end clears that list.
 */
using Opsive.GraphDesigner.Editor.Manipulators;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.Utility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// A visual group of nodes.
    /// </summary>
    public class NodeGroup : GraphElement
    {
        /// <summary>
        /// Smallest size OnValidate accepts while resizing; any smaller width or height is refused.
        /// </summary>
        private const float c_MinWidth = 100f;
        private const float c_MinHeight = 50f;

        private GraphWindow m_GraphWindow;

        /// <summary>
        /// Filled only between a drag's start and end by CaptureContainedNodes, and empty at all
        /// other times.
        /// </summary>
        private List<EditorNode> m_ContainedNodes = new List<EditorNode>();

        public GroupProperties GroupProperties
        {
            get { return m_GroupProperties; }
        }

        /// <summary>
        /// Working copy of the group's data; SetGroupColor writes it back into the graph's
        /// GroupProperties array.
        /// </summary>
        private GroupProperties m_GroupProperties;
        private LabelTextFieldControl m_Title;
        private LabelTextFieldControl m_Description;

        private VisualElement m_SelectionContainer;
        private VisualElement m_GroupContainer;
        private VisualElement m_HeaderContainer;

        public List<EditorNode> ContainedNodes
        {
            get { return m_ContainedNodes; }
        }

        /// <summary>
        /// Initializes the group with default values.
        /// </summary>
        /// <param name="graphWindow">A reference to the graph used in the editor.</param>
        /// <param name="groupData">The group data to initialize with.</param>
        public NodeGroup(GraphWindow graphWindow, GroupProperties groupData) : base(graphWindow.GraphView)
		{
            m_GraphWindow = graphWindow;
            m_GroupProperties = groupData;

            // Tells UI Toolkit the transform changes often, since the group is moved by dragging
            // and snapping.
            usageHints = UsageHints.DynamicTransform;

            // Zero margins keep the element's laid-out box the same size as the stored Rect.
            style.marginLeft = style.marginRight = style.marginTop = style.marginBottom = 0;

            // Applies the stored size before any children exist, so a reopened graph shows the
            // group at its saved rect.
            SetRect(m_GroupProperties.Rect);

            m_SelectionContainer = new VisualElement()
            {
                name = "selection-container"
            };
            Add(m_SelectionContainer);

            m_GroupContainer = new VisualElement()
            {
                name = "group-container"
            };
            m_SelectionContainer.Add(m_GroupContainer);

            m_HeaderContainer = new VisualElement()
            {
                name = "header-container"
            };
            m_GroupContainer.Add(m_HeaderContainer);

            // Undo is recorded before the title changes, so undoing restores the old text; the
            // graph is then serialized to store the edit.
            m_Title = new LabelTextFieldControl(groupData.Title, null, null, (string value) => {
                EditorUtility.RecordUndoDirtyObject(m_GraphWindow.Graph as Object, "Change Title");
                m_GroupProperties.Title = value;
                m_GraphWindow.SerializeGraph();
            }, LabelControl.WidthAdjustment.FitInTextField)
            {
                name = "title"
            };
            // The light skin needs its own label class; the dark skin uses the stylesheet default.
            if (!EditorGUIUtility.isProSkin) {
                m_Title.Label.AddToClassList("title-label-light");
            }
            m_HeaderContainer.Add(m_Title);

            m_Description = new LabelTextFieldControl(groupData.Description, null, null, (string value) => {
                EditorUtility.RecordUndoDirtyObject(m_GraphWindow.Graph as Object, "Change Description");
                m_GroupProperties.Description = value;
                m_GraphWindow.SerializeGraph();
            }, LabelControl.WidthAdjustment.FitInTextField)
			{
                name = "description"
			};
            if (!EditorGUIUtility.isProSkin) {
                m_Description.Label.AddToClassList("description-light");
            }
            // Lets long descriptions wrap and fill the width instead of staying on one clipped
            // line.
            m_Description.Label.style.flexGrow = 1;
            m_Description.Label.style.whiteSpace = WhiteSpace.Normal;
            m_Description.TextField.style.flexGrow = 1;
            m_Description.TextField.style.whiteSpace = WhiteSpace.Normal;
            m_GroupContainer.Add(m_Description);

            ResolveStylesheet();

            // The resize handles call OnValidate to accept or refuse a size and OnResized to save
            // the final rect.
            Add(new ResizableElement(this, m_GraphView, OnValidate, OnResized));

            // Hover handlers are tied to the panel lifetime, so a detached group keeps no mouse
            // callbacks.
            RegisterCallback<AttachToPanelEvent>((AttachToPanelEvent evt) => {
                RegisterCallback<MouseEnterEvent>(OnMouseEnter);
                RegisterCallback<MouseLeaveEvent>(OnMouseExit);
            });
            RegisterCallback<DetachFromPanelEvent>((DetachFromPanelEvent evt) => {
                UnregisterCallback<MouseEnterEvent>(OnMouseEnter);
                UnregisterCallback<MouseLeaveEvent>(OnMouseExit);
            });

            // Layout is resolved only after the first geometry pass; OnGeometryChanged finishes
            // setup then.
            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

            // Goes through the override below, so the initial position is snapped to the grid as
            // well.
            SetPosition(GroupProperties.Rect.position);
            ApplyColor();
		}

        /// <summary>
        /// Resolves the stylesheet path.
        /// </summary>
        private bool ResolveStylesheet()
        {
            // Returns false and adds nothing when the asset cannot be loaded, leaving the group
            // without its stylesheet styles.
            var styleSheet = EditorUtility.LoadAsset<StyleSheet>("47473adfa44c37444b59bc44b0e4ed3a");
            if (styleSheet == null) {
                return false;
            }
            styleSheets.Add(styleSheet);
            return true;
        }

        /// <summary>
        /// Resolves the element's styles if it has been resized.
        /// </summary>
        /// <param name="c">The attached event.</param>
        private void OnGeometryChanged(GeometryChangedEvent c)
		{
            // Dragging the group starts with CaptureContainedNodes and ends with
            // ClearContainedNodes, so nodes over the group are known only while a drag is in
            // progress.
            var contentDragger = new ContentDragger(m_GraphWindow.GraphView, false);
            contentDragger.OnStart += CaptureContainedNodes;
            contentDragger.OnEnd += ClearContainedNodes;
            this.AddManipulator(contentDragger);

            this.AddManipulator(new ContextualMenuManipulator(BuildContextualMenu));

            // Sometimes panels won't load the style sheet. This fixes the problem.
            var styleSheet = EditorUtility.LoadAsset<StyleSheet>("47473adfa44c37444b59bc44b0e4ed3a");
            if (!styleSheets.Contains(styleSheet)) {
                ResolveStylesheet();
            }

            // Unregistering makes this a one-time step; later size changes would otherwise add
            // another set of manipulators each time.
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
		}

        /// <summary>
        /// Sets the position of the graph element.
        /// </summary>
        /// <param name="newPos"></param>
        public override void SetPosition(Vector3 newPos)
        {
            // Every position passes through the grid's snap, whether set by the constructor or by
            // a drag.
            base.SetPosition(m_GraphView.GridBackground.SnapPosition(newPos));
        }

        /// <summary>
        /// Sets the selected state of the element.
        /// </summary>
        /// <param name="select">Should the element be selected?</param>
        protected override void Select(bool select)
        {
            base.Select(select);
            // The class goes on the selection container, not the element itself, so stylesheet
            // selection rules target that inner box.
            if (m_Selected) {
                m_SelectionContainer.AddToClassList("selected");
            } else {
                m_SelectionContainer.RemoveFromClassList("selected");
            }
        }

        /// <summary>
        /// Sets the hover styles when the mouse has entered the object.
        /// </summary>
        /// <param name="evt">The input event.</param>
        private void OnMouseEnter(MouseEnterEvent evt)
        {
            // A selected group gets no hover class, so the selection style is not mixed with the
            // hover style.
            if (m_Selected) { return; }
            m_SelectionContainer.AddToClassList("hover");
        }
        /// <summary>
        /// Removes the hover styles when the mouse has left the object.
        /// </summary>
        /// <param name="evt">The input event.</param>
        private void OnMouseExit(MouseLeaveEvent evt)
        {
            m_SelectionContainer.RemoveFromClassList("hover");
        }

        /// <summary>
        /// Builds the right click contextual menu.
        /// </summary>
        /// <param name="evt">The input event.</param>
        private void BuildContextualMenu(ContextualMenuPopulateEvent evt)
        {
            evt.menu.AppendAction("Set Color", (DropdownMenuAction action) => {
                // An alpha of zero means no custom color, so the picker opens on white; otherwise
                // it opens on the current color made fully opaque.
                var color = m_GroupProperties.Color.a == 0 ? Color.white : m_GroupProperties.Color;
                color.a = 1;
                UIElementsUtility.ShowColorPicker(color, (Color c) => {
                    SetGroupColor(c);
                    m_GraphWindow.SerializeGraph();
                });
            }, DropdownMenuAction.Status.Normal);
            // The group's own entry comes first, followed by the graph view's usual menu entries.
            evt.menu.AppendSeparator();
            m_GraphWindow.GraphView.BuildContextualMenu(evt);
            // Stops other handlers from handling this right-click again after the graph view's
            // entries have been added here.
            evt.StopImmediatePropagation();
        }

        /// <summary>
        /// Changes the background color of the node.
        /// </summary>
        /// <param name="color">The new background color.</param>
        private void SetGroupColor(Color color)
		{
            EditorUtility.RecordUndoDirtyObject(m_GraphWindow.Graph as Object, "Set Group Color");
            m_GroupProperties.Color = color;
            // Finds the graph's entry for this group by GUID; for example, with three groups and a
            // match at index 2, that slot is overwritten with the new properties.
            var index = -1;
            for (int i = 0; i < m_GraphWindow.Graph.GroupProperties.Length; ++i) {
                if (m_GraphWindow.Graph.GroupProperties[i].GetGuid() == m_GroupProperties.GetGuid()) {
                    index = i;
                    break;
                }
            }
            if (index == -1) {
                // This should never happen.
                return;
            }
            m_GraphWindow.Graph.GroupProperties[index] = m_GroupProperties;
            m_GraphWindow.SerializeGraph();
            ApplyColor();
		}

        /// <summary>
        /// Updates the custom background color.
        /// </summary>
        private void ApplyColor()
        {
            // A color with alpha above zero is applied; otherwise the inline color is cleared so
            // the stylesheet background shows.
            if (m_GroupProperties.Color.a > 0) {
                m_GroupContainer.style.backgroundColor = m_GroupProperties.Color;
            } else {
                m_GroupContainer.style.backgroundColor = StyleKeyword.Null;
            }
        }

        /// <summary>
        /// Returns true if the group can be validated.
        /// </summary>
        /// <returns>True if the group can be validated.</returns>
        private bool OnValidate()
        {
            // Checks the inline width and height, so a group resized to 80 by 60 is refused
            // because 80 is below 100.
            if (style.width.value.value < c_MinWidth) { return false; }
            if (style.height.value.value < c_MinHeight) { return false; }
            return true;
        }

        /// <summary>
        /// The group has been resized.
        /// </summary>
        private void OnResized()
        {
            EditorUtility.RecordUndoDirtyObject(m_GraphWindow.Graph as Object, "Resize Group");
            // Builds the new rect from the current transform position and inline size, so a resize
            // from the left or top also stores the moved origin.
            m_GroupProperties.Rect = new Rect(transform.position.x, transform.position.y, style.width.value.value, style.height.value.value);
            m_GraphWindow.SerializeGraph();
        }

        /// <summary>
        /// Captures all the nodes that are within the group rect.
        /// </summary>
        private void CaptureContainedNodes()
		{
            m_ContainedNodes.Clear();
            // Uses the stored rect, not the live layout, so the capture matches the last saved
            // position and size.
            var groupRect = m_GroupProperties.Rect;
            var graphView = m_GraphWindow.GraphView;
            for (int i = 0; i < graphView.Nodes.Count; ++i) {
                var logicNode = graphView.Nodes[i];
                if (logicNode == null) {
                    continue;
                }
                // Overlaps is true for partial overlap, so a node only partly inside the group is
                // captured too; for a group at (0,0,200,100), a 50 by 30 node at (190,90) counts.
                if (groupRect.Overlaps(new Rect(logicNode.GetPosition(), logicNode.layout.size))) {
                    m_ContainedNodes.Add(logicNode);
                }
            }
            // Event nodes are kept in a separate list on the graph view and must be checked as
            // well.
            for (int i = 0; i < graphView.EventNodes.Count; ++i) {
                var eventNode = graphView.EventNodes[i];
                if (eventNode == null) {
                    continue;
                }
                if (groupRect.Overlaps(new Rect(eventNode.GetPosition(), eventNode.layout.size))) {
                    m_ContainedNodes.Add(eventNode);
                }
            }
        }

        /// <summary>
        /// The dragging is complete - clear the contained nodes.
        /// </summary>
        private void ClearContainedNodes()
		{
            m_ContainedNodes.Clear();
		}
    }
}
