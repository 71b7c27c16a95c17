/*
 * Builds a side panel of the graph window that holds one or two PanelInspector views, each under a
 * toolbar with buttons to move it. The panel's width, and the split between two stacked
 * inspectors, are saved in EditorPrefs under keys for the left or right side, and read back when
 * the panel or its second inspector is built. AddInspector must be called once per inspector, in
 * order: the first call's vertical button swaps down and the second call's swaps up, and only the
 * second toolbar gets a drag handle that trades height between the two. RemoveAllInspectors clears
 * the contents and the saved heights.
 */
using Opsive.GraphDesigner.Editor.Manipulators;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Utility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Elements
{
	/// <summary>
	/// A child element which contains inspectors which can then be added to a panel.
	/// </summary>
	public class Panel : VisualElement
    {
        /// <summary>
        /// Minimum toolbar height, so the bar stays visible when the label is empty.
        /// </summary>
        private const int c_ToolbarHeight = 21;
        /// <summary>
        /// Prefix of the EditorPrefs keys; "Left" or "Right" is appended, and "Inspector0" or
        /// "Inspector1" after that for the stacked heights.
        /// </summary>
        private const string c_PanelSizeKey = "Opsive.GraphDesigner.PanelSize.";
        /// <summary>
        /// Asset GUIDs of the swap button icons, one dark-skin and one light-skin texture per
        /// button.
        /// </summary>
        private const string c_DarkPanelHorizontalSwitchIcon = "028a6f307f961ba418986f24288148bb";
        private const string c_LightPanelHorizontalSwitchIcon = "40c4374a6a4a2ca418a6cae02820cc83";
        private const string c_DarkPanelVerticalSwitchIcon = "0cc46a4b3807bb24885a8296adeca4fa";
        private const string c_LightPanelVerticalSwitchIcon = "cc40f97fdd3300141b12a3bc201be3ee";

        private GraphWindow m_GraphWindow;
        private bool m_LeftPanel;
        /// <summary>
        /// Inspectors in the order they were added; index 0 is the upper one and index 1 the lower
        /// one when stacked.
        /// </summary>
        private List<PanelInspector> m_Inspectors;
        private string m_PanelSizeKey;

        /// <summary>
        /// Initializes the panel with default values.
        /// </summary>
        /// <param name="graphWindow">A reference to the graph used in the editor.</param>
        /// <param name="leftPanel">Is this the left panel?</param>
        public Panel(GraphWindow graphWindow, bool leftPanel)
        {
            m_Inspectors = new List<PanelInspector>();
            m_GraphWindow = graphWindow;
            m_LeftPanel = leftPanel;

            name = "panel";
            AddToClassList(EditorGUIUtility.isProSkin ? "background-dark" : "background-light");

            // Left and right panels use separate keys, so each side keeps its own width.
            m_PanelSizeKey = c_PanelSizeKey + (leftPanel ? "Left" : "Right");

            RegisterCallback<AttachToPanelEvent>((AttachToPanelEvent c) => {
                RegisterCallback<MouseDownEvent>(OnMouseDown);
                RegisterCallback<WheelEvent>(OnWheel);
            });
            RegisterCallback<DetachFromPanelEvent>((DetachFromPanelEvent c) => {
                UnregisterCallback<MouseDownEvent>(OnMouseDown);
                UnregisterCallback<WheelEvent>(OnWheel);
            });

            // GetInt returns 0 when no width was saved, and the check then leaves the stylesheet
            // width in place.
            var panelSize = EditorPrefs.GetInt(m_PanelSizeKey);
            if (panelSize > 0) {
                style.width = panelSize;
            }
        }

        /// <summary>
        /// Adds the inspector to the panel.
        /// </summary>
        /// <param name="inspector">The inspector that should be added.</param>
        /// <param name="verticalPanels">Are the panels stacked vertically?</param>
        public void AddInspector(PanelInspector inspector, bool verticalPanels)
        {
            var toolbar = new UnityEditor.UIElements.Toolbar();
            var label = new Label(inspector.GetPanelName());
            toolbar.Add(label);
            toolbar.style.minHeight = c_ToolbarHeight;
            Add(toolbar);

			var toolbarArranger = new VisualElement();
			toolbarArranger.AddToClassList("horizontal-layout");
            toolbarArranger.AddToClassList("flex-grow");
            toolbarArranger.AddToClassList("right-justified-content");
            toolbar.Add(toolbarArranger);

            if (verticalPanels) {
                var verticalSwitch = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkPanelVerticalSwitchIcon), EditorUtility.LoadAsset<Texture>(c_LightPanelVerticalSwitchIcon), IconButton.ButtonStyle.NoBorder);
                verticalSwitch.tooltip = "Swaps the panels vertically.";
                // Captured when the button is built: the first inspector's button moves it down,
                // and any later inspector's button moves it up.
                var swapDown = m_Inspectors.Count == 0;
                verticalSwitch.clickable.clicked += () => {
                    m_GraphWindow.AdjustPanelArrangement(inspector, swapDown ? GraphWindow.PanelDirection.Down : GraphWindow.PanelDirection.Up);
                };
                label.AddToClassList("vertical-resize");
                toolbarArranger.AddToClassList("vertical-resize");
                toolbarArranger.Add(verticalSwitch);

                // The panels can be resized once all of the inspectors have been added.
                if (m_Inspectors.Count > 0) {
                    toolbar.AddToClassList("vertical-resize");
                    // The handle trades height between the two rows without changing their total;
                    // with rows of 300 and 200, a delta of -50 makes them 250 and 250.
                    toolbar.AddManipulator(new Resizer(target: toolbar, parent: this, cursorDirection: Resizer.Direction.HorizontalCenter, onResize: (float verticalDelta) => {
                        // A negative delta shrinks the upper row and a positive one shrinks the
                        // lower row; a move that would push the shrinking row below its
                        // inspector's minimum height is ignored.
                        if (verticalDelta < 0) {
                            var upHeight = m_Inspectors[0].parent.layout.height + verticalDelta;
                            if (upHeight < m_Inspectors[0].resolvedStyle.minHeight.value) {
                                return;
                            }
                        } else if (verticalDelta > 0) {
                            var downHeight = m_Inspectors[1].parent.layout.height - verticalDelta;
                            if (downHeight < m_Inspectors[1].resolvedStyle.minHeight.value) {
                                return;
                            }
                        }
                        m_Inspectors[0].parent.style.height = m_Inspectors[0].parent.layout.height + verticalDelta;
                        m_Inspectors[1].parent.style.height = m_Inspectors[1].parent.layout.height - verticalDelta;

                        // Both heights are saved after each accepted move, and AddInspector reads
                        // them back when a second inspector is added.
                        EditorPrefs.SetInt(m_PanelSizeKey + "Inspector0", (int)m_Inspectors[0].parent.style.height.value.value);
                        EditorPrefs.SetInt(m_PanelSizeKey + "Inspector1", (int)m_Inspectors[1].parent.style.height.value.value);
                    }));
                }
            }

            var horizontalSwitch = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkPanelHorizontalSwitchIcon), EditorUtility.LoadAsset<Texture>(c_LightPanelHorizontalSwitchIcon), IconButton.ButtonStyle.NoBorder);
            horizontalSwitch.tooltip = "Moves the panel to the other side of the graph.";
            horizontalSwitch.clickable.clicked += () => {
                m_GraphWindow.AdjustPanelArrangement(inspector, (m_LeftPanel ? GraphWindow.PanelDirection.Right : GraphWindow.PanelDirection.Left));
            };
            toolbarArranger.Add(horizontalSwitch);

            var horizontalResizer = new VisualElement();
            horizontalResizer.AddToClassList("horizontal-resize");
            // The handle sits on the edge facing the graph: the right edge of a left panel, the
            // left edge of a right panel.
            horizontalResizer.AddManipulator(new Resizer(target: horizontalResizer, parent: this, cursorDirection: m_LeftPanel ? Resizer.Direction.Right : Resizer.Direction.Left, onResize: (float horizontalDelta) => {
                // A min or max width of 0 counts as no limit; the width is saved only while it is
                // within the limits that are set.
                if (resolvedStyle.minWidth.value != 0 && style.width.value.value < resolvedStyle.minWidth.value) {
                    return;
                }
                if (resolvedStyle.maxWidth.value != 0 && style.width.value.value > resolvedStyle.maxWidth.value) {
                    return;
                }
                EditorPrefs.SetInt(m_PanelSizeKey, (int)style.width.value.value);
            }));

            var panels = new VisualElement();
            panels.AddToClassList("horizontal-layout");
            panels.AddToClassList("flex-grow");
            if (m_LeftPanel) {
                panels.Add(inspector);
                // The negative margin pulls the handle 5 pixels over the inspector's right edge.
                horizontalResizer.style.marginLeft = -5;
                panels.Add(horizontalResizer);
            } else {
                panels.Add(horizontalResizer);
                panels.Add(inspector);                
            }
            Add(panels);

            // Adding the inspector after its row is built makes its parent that row, so the height
            // code above resizes the whole row.
            m_Inspectors.Add(inspector);

            // Load the panel sizes if it's the second child.
            if (m_Inspectors.Count > 1) {
                var panelHeight = EditorPrefs.GetInt(m_PanelSizeKey + "Inspector0");
                if (panelHeight > 0) {
                    m_Inspectors[0].parent.style.height = panelHeight;
                    panelHeight = EditorPrefs.GetInt(m_PanelSizeKey + "Inspector1");
                    if (panelHeight > 0) {
                        m_Inspectors[1].parent.style.height = panelHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all of the children from the panel.
        /// </summary>
        public void RemoveAllInspectors()
        {
            // An empty panel returns at once, so its saved heights are kept.
            if (m_Inspectors.Count == 0) {
                return;
            }
            Clear();
            m_Inspectors.Clear();
            // Only the stacked heights are cleared; the saved panel width is kept.
            EditorPrefs.DeleteKey(m_PanelSizeKey + "Inspector0");
            EditorPrefs.DeleteKey(m_PanelSizeKey + "Inspector1");
        }

        /// <summary>
        /// Stop propagating the mouse-down event so the EditorWindow does not steal focus from other EditorWindows.
        /// </summary>
        /// <param name="evt">The input event.</param>
        private void OnMouseDown(MouseDownEvent evt)
		{
            evt.StopPropagation();
		}

        /// <summary>
        /// Stop propagating the wheel event so the GraphView doesn't zoom during scrolling.
        /// </summary>
        /// <param name="evt">The input event.</param>
        private void OnWheel(WheelEvent evt)
		{
            evt.StopPropagation();
		}
    }
}
