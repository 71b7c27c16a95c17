using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Runtime;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// EditorWindow which displays all errors within a graph.
    /// </summary>
    public class ErrorWindow : EditorWindow
    {
        /// <summary>
        /// Asset GUID of the error icon texture, loaded through the shared editor utility rather
        /// than by path, so the icon still resolves if the asset is moved.
        /// </summary>
        private const string c_ErrorIcon = "ab49f94fad9f0de4993b7c6bf2ea6566";

        private GraphWindow m_GraphWindow;
        private ListView m_ErrorList;
        private Label m_NoErrorsLabel;
        private List<GraphError> m_Errors;

        public static string ErrorIcon { get => c_ErrorIcon; }

        // Element that represents a single list element.
        private class ListElement : VisualElement
        {
            private GraphWindow m_GraphWindow;
            private Button m_Description;
            private GraphError m_GraphError;

            public ListElement(GraphWindow graphWindow)
            {
                m_GraphWindow = graphWindow;

                VisualElement container = new VisualElement();
                container.AddToClassList("horizontal-layout");
                container.AddToClassList("link-cursor");
                Add(container);

                // Both the icon and the description call IdentifyTarget, so a click anywhere on
                // the row highlights the node.
                IconButton button = new IconButton(EditorUtility.LoadAsset<Texture>(ErrorWindow.c_ErrorIcon), IconButton.ButtonStyle.NoBorder);
                button.AddToClassList("link-cursor");
                button.Image.AddToClassList("link-cursor");
                button.style.marginLeft = 5;
                button.style.justifyContent = Justify.Center;
                button.style.cursor = default;
                button.clicked += IdentifyTarget;

                container.Add(button);

                m_Description = new Button();
                m_Description.name = "no-border-button";
                m_Description.AddToClassList("link-cursor");
                m_Description.style.marginLeft = -3;
                m_Description.style.unityTextAlign = TextAnchor.MiddleLeft;
                m_Description.clicked += IdentifyTarget;

                container.Add(m_Description);
            }

            /// <summary>
            /// Binds this element to an error.
            /// </summary>
            /// <param name="graphError">The error that the element should display.</param>
            public void BindToError(GraphError graphError)
            {
                m_GraphError = graphError;
                m_Description.text = m_GraphError.Description;
            }

            /// <summary>
            /// Identifies the target related error.
            /// </summary>
            private void IdentifyTarget()
            {
                if (m_GraphWindow == null) {
                    return;
                }

                // ushort.MaxValue is the sentinel for a target that is no longer in the graph; the
                // click then does nothing instead of indexing out of range.
                ushort index = m_GraphWindow.GraphEditor.GetNodeIndex(m_GraphError.Target);
                if (index == ushort.MaxValue) {
                    return;
                }

                EditorNode node;
                // Logic nodes are looked up directly by node index, while any other target uses
                // the index into the event node properties and is resolved through its GUID
                // string.
                if (m_GraphError.Target is ILogicNode) {
                    node = m_GraphWindow.GraphView.NodeByNodeIndex[index];
                } else {
                    NodeProperties nodeProperties = m_GraphWindow.Graph.EventNodeProperties[index];
                    node = m_GraphWindow.GraphView.NodeByGuid[nodeProperties.GuidString];
                }

                node.SetColorState(ColorState.Identify, 0f, null);
                // Flash the node: it switches to the identify color at once, then after 1000 ms
                // fades back to default over 0.3 seconds.
                node.schedule.Execute(() => { node.SetColorState(ColorState.Default, 0.3f, null); }).ExecuteLater(1000);
            }
        }

        /// <summary>
        /// Shows the error window.
        /// </summary>
        public static ErrorWindow ShowWindow()
        {
            var window = GetWindow<ErrorWindow>(false, "Error Window");
            window.wantsMouseMove = true;
            window.minSize = new Vector2(700, 200);

            return window;
        }

        /// <summary>
        /// Creates the error list content.
        /// </summary>
        public void OnEnable()
        {
            rootVisualElement.styleSheets.Add(Shared.Editor.Utility.EditorUtility.LoadAsset<StyleSheet>("e70f56fae2d84394b861a2013cb384d0"));
            rootVisualElement.styleSheets.Add(Shared.Editor.Utility.EditorUtility.LoadAsset<StyleSheet>("dde60a90d31dc9d44be74c339427d85f"));

            // Create the list. Instantiate new list elements and bind them to the errors.
            m_ErrorList = new ListView();
            // The fixed height of 35 lets the ListView virtualize rows without measuring them.
            m_ErrorList.fixedItemHeight = 35;
            m_ErrorList.makeItem = () => {

                // Each element captures m_GraphWindow when it is created, so rows made before the
                // graph window changes keep the earlier reference.
                return new ListElement(m_GraphWindow);
            };
            m_ErrorList.bindItem = (element, index) =>
            {
                ListElement listElement = element as ListElement;
                // Relies on m_Errors being the list that was assigned as itemsSource; otherwise
                // the index could fall outside it.
                listElement.BindToError(m_Errors[index]);
            };
            m_ErrorList.AddToClassList("flex-list");
            // Selection is disabled because clicking a row only highlights the node in the graph.
            m_ErrorList.selectionType = SelectionType.None;
            rootVisualElement.Add(m_ErrorList);

            m_NoErrorsLabel = new Label();
            m_NoErrorsLabel.style.marginTop = 15;
            m_NoErrorsLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
            rootVisualElement.Add(m_NoErrorsLabel);

            // Registering for WindowOpen lets this window attach to a graph window that is opened
            // after it.
            GraphEventHandler.RegisterEvent<GraphWindow>(GraphEventType.WindowOpen, UpdateGraphWindow);

            // Graph window instance may be null here, in which case the "open a graph" message is
            // shown.
            UpdateGraphWindow(GraphWindow.Instance);
        }

        /// <summary>
        /// Updates the graph window for this instance.
        /// </summary>
        /// <param name="window">Reference to the graph window.</param>
        private void UpdateGraphWindow(GraphWindow window)
        {
            // The previous graph window no longer calls back into this one.
            if (m_GraphWindow != null) {
                GraphWindowClosed();
            }
            m_GraphWindow = window;
            // The list is cleared first so errors from the previous window never remain on screen.
            ClearErrors();

            if (m_GraphWindow != null) {
                m_GraphWindow.OnGraphChange += this.SelectGraph;
                m_GraphWindow.OnWindowClose += this.GraphWindowClosed;

                // Errors are shown at once instead of waiting for the next graph change.
                SelectGraph(m_GraphWindow.Graph);
            }
        }

        /// <summary>
        /// Selects displaying of graph errors.
        /// </summary>
        /// <param name="graph">Reference to the graph for which to show errors.</param>
        private void SelectGraph(IGraph graph)
        {
            // A null graph leaves the list cleared and the label showing the prompt to open a
            // graph.
            ClearErrors();
            if (graph == null) {
                return;
            }

            // Errors are fetched again on every graph change instead of being cached.
            m_Errors = m_GraphWindow.GraphEditor.GetErrors();

            // Rebuild is needed after itemsSource changes so that existing rows are bound again.
            m_ErrorList.itemsSource = m_Errors;
            m_ErrorList.Rebuild();

            ShowErrorList(m_Errors != null && m_Errors.Count > 0);
        }

        /// <summary>
        /// Shows or hides the list or the 'no errors' label.
        /// </summary>
        /// <param name="show">True if errors should be shown.</param>
        private void ShowErrorList(bool show)
        {
            m_ErrorList.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
            m_NoErrorsLabel.style.display = show ? DisplayStyle.None : DisplayStyle.Flex;
            if (!show)
            {
                // The message differs depending on whether a graph is loaded, so an empty list is
                // not mistaken for no graph being open.
                m_NoErrorsLabel.text = (m_GraphWindow != null && m_GraphWindow.Graph != null) ? "The graph does not contain any errors that can be detected by the editor." : "Open a graph to evaluate the errors.";
            }
        }

        /// <summary>
        /// Clears the error list. 
        /// </summary>
        private void ClearErrors()
        {
            m_ErrorList.Clear();
            if (m_Errors != null)
            {
                m_Errors.Clear();
            }
            ShowErrorList(false);
        }

        /// <summary>
        /// Clears the graph from this instance and cleans up event handling.
        /// </summary>
        private void GraphWindowClosed()
        {
            // Unsubscribing before the reference is nulled keeps a closed graph window from
            // calling back into this one.
            m_GraphWindow.OnGraphChange -= this.SelectGraph;
            m_GraphWindow.OnWindowClose -= this.GraphWindowClosed;
            m_GraphWindow = null;
            // The list is cleared once the window is gone, so it asks for a graph to be opened.
            ClearErrors();
        }

        /// <summary>
        /// Stops listening to the graph windows while this window is disabled; OnEnable listens again.
        /// </summary>
        public void OnDisable()
        {
            if (m_GraphWindow != null) {
                GraphWindowClosed();
            }
            GraphEventHandler.UnregisterEvent<GraphWindow>(GraphEventType.WindowOpen, UpdateGraphWindow);
        }
    }
}
