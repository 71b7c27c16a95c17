using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.GraphDesigner.Runtime;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using System;

namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// The base class to display the GraphWindow.
    /// </summary>
    public abstract class GraphWindow : EditorWindow
    {
        /// <summary>
        /// The panel element has two sub panels. Which side is which inspector is used to describe how the graph should appear.
        /// </summary>
        public enum PanelArrangement
        {
            LeftNodeVariable,                       // The node inspector is in the left panel and the variable inspector is in the second sub-panel in the left panel.
            RightNodeVariable,                      // The node inspector is in the right panel and the variable inspector is in the second sub-panel in the right panel.
            LeftVariableNode,                       // The variable inspector is in the left panel and the node inspector is in the second sub-panel in the left panel.
            RightVariableNode,                      // The variable inspector is in the right panel and the node inspector is in the second sub-panel in the right panel.
            LeftNodeRightVariable,                  // The node inspector is in the left panel and the variable inspector is in the first sub-panel in the right panel.
            LeftVariableRightNode                   // The variable inspector is in the left panel and the node inspector is in the first sub-panel in the right panel.
        }

        /// <summary>
        /// The direction in which a panel can move within the window.
        /// </summary>
        public enum PanelDirection
        {
            Up,         // Up direction.
            Down,       // Down direction.
            Right,      // Right direction.
            Left        // Left direction.
        }

        private const string c_PanelArrangementKey = "Opsive.GraphDesigner.PanelArrangement";

        [SerializeField] private EditorData m_EditorData = null; // Ensure the editor data doesn't change when the scripts are reloaded.
        private static GraphWindow s_Instance; // Cache the instance of the window for easy retrieval.

        public static GraphWindow Instance { get => s_Instance; }

        private Panel m_LeftPanel;
        private Panel m_RightPanel;
        private VisualElement m_VerticalLayout;
        private GraphView m_GraphView;
        private ElementInspector m_ElementInspector;
        private SharedVariableInspector m_VariableInspector;

        public VisualElement VerticalLayout { get => m_VerticalLayout; }
        public IGraph Graph
        {
            get { return m_Graph; }
            private set
            {
                m_Graph = value;
                if (m_Graph == null) {
                    m_GraphUniqueID = 0;
                } else {
                    m_GraphUniqueID = m_Graph.UniqueID;
                }
            }
        }
        public GraphView GraphView { get => m_GraphView; }
        public ElementInspector ElementInspector { get => m_ElementInspector; }
        public SharedVariableInspector VariableInspector { get => m_VariableInspector; }
        public IGraphEditor GraphEditor { get => m_GraphEditor; }
        public EditorData EditorData { get => m_EditorData; }
        public bool ExclusiveSelection { get => m_ExclusiveSelection; set => m_ExclusiveSelection = value; }
        public Action OnWindowFocus { get => m_OnFocus; set => m_OnFocus = value; }
        public Action<UnityEngine.Object> OnSelectionChange { get => m_OnSelectionChange; set => m_OnSelectionChange = value; }
        public Action OnComponentChange { get => m_OnComponentChange; set => m_OnComponentChange = value; }
        public Action<IGraph> OnGraphChange { get => m_OnGraphChange; set => m_OnGraphChange = value; }
        public Action OnWindowClose { get => m_OnWindowClose; set => m_OnWindowClose = value; }

        private IGraph m_Graph;
        private int m_GraphUniqueID;
        private IGraphEditor m_GraphEditor;
        private PanelArrangement m_PanelArrangement;
        private bool m_ExclusiveSelection;

        private bool m_DirtyGraph; // Has the graph been changed since the last save?
        /// <summary>
        /// This is true only when auto save is off and there are unsaved edits. Every save point
        /// checks it, so with auto save on, those points never write.
        /// </summary>
        private bool ManualSerialization { get => !GraphEditor.Settings.AutoSavePrefab && m_DirtyGraph; }

        private Action m_OnFocus;
        private Action<UnityEngine.Object> m_OnSelectionChange;
        private Action m_OnComponentChange;
        private Action<IGraph> m_OnGraphChange;
        private Action m_OnWindowClose;

        public abstract IGraphEditor CreateGraphEditor();
        public abstract Type[] GetAddNodeTypes(bool parentTypes, bool fromTransition);
        public abstract string GetAddNodeName(bool plural);
        public abstract Type GetNodeTypeFromSelection(object selectedObject, Type baseType);
        public abstract Type GetPlaceholderNodeType(Type baseType, bool isLogicNode);

        /// <summary>
        /// Initializes the window.
        /// </summary>
        public void OnEnable()
        {
            // The OnEnable method may be called multiple times. Ensure only one instance of the window exists.
            s_Instance = this;

            m_GraphEditor = CreateGraphEditor();

            // The serialized editor data survives script reloads. It is created only for a new
            // window and is hidden and not saved with the scene.
            if (m_EditorData == null) {
                m_EditorData = ScriptableObject.CreateInstance<EditorData>();
                m_EditorData.hideFlags = HideFlags.HideAndDontSave;
            }
            m_EditorData.Initialize();

            var horizontalLayout = new VisualElement();
            horizontalLayout.AddToClassList("horizontal-layout");
            horizontalLayout.AddToClassList("flex-grow");
            rootVisualElement.Add(horizontalLayout);

            // Create the left panel which allows any of the panel children to reside in it.
            m_LeftPanel = new Panel(this, true);
            horizontalLayout.Add(m_LeftPanel);

            m_VerticalLayout = new VisualElement();
            m_VerticalLayout.AddToClassList("vertical-layout");
            horizontalLayout.Add(m_VerticalLayout);

            m_ElementInspector = new ElementInspector(this);
            m_VariableInspector = new SharedVariableInspector(this);
            var toolbar = new ToolbarView(this);
            m_GraphView = new GraphScroller(this).GraphView;
            var statusView = new StatusView(this);

            m_RightPanel = new Panel(this, false);
            horizontalLayout.Add(m_RightPanel);
            // The arrangement is restored from editor preferences and defaults to LeftNodeVariable
            // (0). Both panels must exist before this call.
            ArrangePanelElements((PanelArrangement)EditorPrefs.GetInt(c_PanelArrangementKey, 0));

            Undo.undoRedoPerformed += OnUndoRedo;
            Selection.selectionChanged += OnSelectionChanged;
            EditorApplication.playModeStateChanged += OnPlayModeStateChange;
            UnityEditor.SceneManagement.EditorSceneManager.activeSceneChangedInEditMode += OnSceneChange;

            // The object may have already been selected. Initialize the graph with this value.
            LoadActiveObject();

            // The stylesheet asset may not be loadable yet while the editor is starting. Loading
            // is then retried on the first geometry change.
            if (!ResolveStylesheet()) {
                rootVisualElement.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            }

            // Save the graph when the save keyboard shortcut is pressed.
            rootVisualElement.RegisterCallback<KeyDownEvent>((c) =>
            {
                // The modifiers must match exactly, so Ctrl+Shift+S does not trigger a save.
                if (!GraphEditor.Settings.AutoSavePrefab && c.keyCode == KeyCode.S && 
                    (c.modifiers == EventModifiers.Control || c.modifiers == EventModifiers.Command)) {
                    if (m_DirtyGraph) {
                        SerializeGraph(true);
                    }
                }
            });

            GraphEventHandler.Invoke(GraphEventType.WindowOpen, this);
        }

        /// <summary>
        /// Resolves the stylesheet.
        /// </summary>
        private bool ResolveStylesheet()
        {
            var graphStyleSheet = EditorUtility.LoadAsset<StyleSheet>("9c1d6fe000d116b47afa1cbd72114731");
            if (graphStyleSheet == null) {
                return false;
            }
            rootVisualElement.styleSheets.Add(graphStyleSheet);
            rootVisualElement.styleSheets.Add(EditorUtility.LoadAsset<StyleSheet>("e70f56fae2d84394b861a2013cb384d0"));
            rootVisualElement.styleSheets.Add(EditorUtility.LoadAsset<StyleSheet>("dde60a90d31dc9d44be74c339427d85f"));

            return true;
        }

        /// <summary>
        /// Called when the geometry of the window has changed.
        /// </summary>
        /// <param name="c">The event.</param>
        private void OnGeometryChanged(GeometryChangedEvent c)
        {
            // Resolve the stylesheet and ensure the window will repaint.
            ResolveStylesheet();
            // The callback is unregistered after one attempt, even if loading fails again.
            rootVisualElement.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            rootVisualElement.MarkDirtyRepaint();
        }

        /// <summary>
        /// The editor's play state has changed.
        /// </summary>
        /// <param name="change"></param>
        public void OnPlayModeStateChange(PlayModeStateChange change)
        {
            // A graph may be deserialized when the game objects are being activated.
            if (change == PlayModeStateChange.ExitingEditMode && ManualSerialization) {
                SerializeGraph(true);
            } else if (change == PlayModeStateChange.ExitingPlayMode || change == PlayModeStateChange.EnteredEditMode) { // Reload the object when exiting playmode.
                LoadActiveObject(true);
            }
        }

        /// <summary>
        /// The scene has changed.
        /// </summary>
        /// <param name="previousScene">The old scene.</param>
        /// <param name="activeScene">The new scene.</param>
        public void OnSceneChange(Scene previousScene, Scene activeScene)
        {
            // The graph has been locked.
            if (m_EditorData.LockInstanceID != 0) {
                return;
            }

            // The active scene has changed.
            if ((m_EditorData.ActiveScene == null || !m_EditorData.ActiveScene.Value.isLoaded || m_EditorData.ActiveScene.Value != activeScene)) {
                LoadActiveObject();
            }
        }

        /// <summary>
        /// The selection has changed.
        /// </summary>
        private void OnSelectionChanged()
        {
            // The graph has been locked.
            if (m_EditorData.LockInstanceID != 0) {
                return;
            }

            // Serialize the graph before loading a new selection if the graph has been dirtied.
            if (ManualSerialization) {
                SerializeGraph(true);
            }

            LoadActiveObject();
        }

        /// <summary>
        /// Loads the current active object. This object may contain an IGraph.
        /// </summary>
        /// <param name="force">Should the graph always be loaded?</param>
        public void LoadActiveObject(bool force = false)
        {
            // When the active game object changes the selected value also changes. Ensure the graph window doesn't change when loading a previously active game object.
            if (!EditorApplication.isPlaying && EditorApplication.isPlayingOrWillChangePlaymode) {
                Selection.activeObject = m_EditorData.ActiveObject;
            }

            // The active object is null if the graph ID wasn't stored.
            if (m_EditorData.LockInstanceID == 0) {
                m_EditorData.ActiveObject = Selection.activeObject;
            } else {
                // A locked window resolves its object from the lock instance ID and ignores the
                // current selection. If that object no longer exists, the lock is dropped and the
                // selection is used instead.
                m_EditorData.ActiveObject = UnityEditor.EditorUtility.InstanceIDToObject(m_EditorData.LockInstanceID);
                // The editor data should reset if the lock instance ID is null to allow the inspector to be locked when no graph is active.
                if (m_EditorData.ActiveObject == null) {
                    m_EditorData.LockInstanceID = 0;
                    m_EditorData.ActiveObject = Selection.activeObject;
                }
            }

            // An object needs to be active in order to load the graph.
            if (m_EditorData.ActiveObject == null) {
                // The view is cleared only when a graph was loaded, so repeated empty selections
                // do nothing. Listeners are still notified with a null object.
                if (m_Graph != null) {
                    Graph = null;
                    m_GraphView.ClearGraph();
                }
                // Listeners may need to listen for the window state within OnSelectionChange.
                m_OnSelectionChange?.Invoke(m_EditorData.ActiveObject);
                return;
            }

            // The graph should be associated with the locked object. No object is locked if all object's may be selected.
            IGraph active = null;
            if (m_EditorData.GraphID != 0 && m_EditorData.ActiveObject is GameObject) {
                var graphs = (m_EditorData.ActiveObject as GameObject).GetComponents<IGraph>();
                for (int i = 0; i < graphs.Length; ++i) {
                    // The stored GraphID is compared against GetHashCode of each component, so the
                    // previously viewed graph is found again when a game object holds more than
                    // one graph. When none match, the fallback below picks a graph.
                    if (graphs[i].GetHashCode() == m_EditorData.GraphID) {
                        active = graphs[i];
                        break;
                    }
                }
            }

            // The graph could be null if the graph was deleted since being loaded.
            if (active == null) {
                if (m_EditorData.ActiveObject is GameObject) {
                    var graphs = (m_EditorData.ActiveObject as GameObject).GetComponents<IGraph>();
                    if (graphs != null && graphs.Length > 0) {
                        // Selected the enabled graph if the game object is active.
                        int index = 0;
                        for (int i = 0; i < graphs.Length; ++i) {
                            // This cast assumes every IGraph on a game object is a MonoBehaviour.
                            // Any other component type would make the cast null and throw here.
                            if ((graphs[i] as MonoBehaviour).enabled) {
                                index = i;
                                break;
                            }
                        }
                        active = graphs[index];
                    }
                } else if (m_EditorData.ActiveObject is IGraph) {
                    active = m_EditorData.ActiveObject as IGraph;
                }
            }

            // The graph is force reloaded when its UniqueID differs from the one stored in the
            // editor data or when the play state has flipped since it was stored, so a graph that
            // was recreated or entered play mode is rebuilt even if the same component is
            // selected.
            LoadGraph(active, (force || (active != null && (m_EditorData.GraphUniqueID != active.UniqueID || m_EditorData.InPlayMode != Application.isPlaying))));
            m_OnSelectionChange?.Invoke(m_EditorData.ActiveObject);
        }

        /// <summary>
        /// Loads the specified graph.
        /// </summary>
        /// <param name="graph">The graph to load.</param>
        /// <param name="force">Should the force be force loaded?</param>
        /// <param name="updateActive">Should the active state of the graph's game object be updated?</param>
        public void LoadGraph(IGraph graph, bool force, bool updateActive = false)
        {
            // Do not reload the graph if it has already been loaded.
            if (m_GraphView == null || (!force && m_Graph == graph)) {
                return;
            }

            // The graph needs to be serialized before switching to another graph.
            if (ManualSerialization && m_Graph != graph) {
                SerializeGraph(true);
            }

            Graph = graph;
            if (m_Graph != null) {
                // Deserialization builds objects only outside play mode. In play mode the graph
                // already holds its runtime objects.
                m_Graph.Deserialize(!Application.isPlaying);

                // If the serialized object is out of sync with the compiled data. Forcing an out of sync serialization may fix the data.
                if (!Application.isPlaying) {
                    var serialize = false;

                    // Logic Node counts.
                    if (m_Graph.LogicNodes != null && m_Graph.LogicNodeProperties != null && m_Graph.LogicNodes.Length != m_Graph.LogicNodeProperties.Length) {
                        var nodeProperties = m_Graph.LogicNodeProperties;
                        Array.Resize(ref nodeProperties, m_Graph.LogicNodes.Length);
                        var arraySizeDifference = nodeProperties.Length - m_Graph.LogicNodeProperties.Length;
                        if (arraySizeDifference > 0) {
                            for (int i = nodeProperties.Length - arraySizeDifference; i < nodeProperties.Length; ++i) {
                                nodeProperties[i] = new LogicNodeProperties(System.Guid.NewGuid(), Vector2.zero, 0f,
                                                    new LogicNodeProperties.NodeData(), m_GraphEditor.DefaultNodeDisplayName, null);
                            }
                        }
                        m_Graph.LogicNodeProperties = nodeProperties;
                        serialize = true;
                    }
                    // Event Node counts.
                    if (m_Graph.EventNodes != null && m_Graph.EventNodeProperties != null && m_Graph.EventNodes.Length != m_Graph.EventNodeProperties.Length) {
                        var nodeProperties = m_Graph.EventNodeProperties;
                        Array.Resize(ref nodeProperties, m_Graph.EventNodes.Length);
                        var arraySizeDifference = nodeProperties.Length - m_Graph.EventNodeProperties.Length;
                        if (arraySizeDifference > 0) {
                            for (int i = nodeProperties.Length - arraySizeDifference; i < nodeProperties.Length; ++i) {
                                nodeProperties[i] = new NodeProperties(System.Guid.NewGuid(), Vector2.zero);
                            }
                        }
                        m_Graph.EventNodeProperties = nodeProperties;
                        serialize = true;
                    }

                    // The repaired arrays are written back before deserializing again. Reversing
                    // the order would rebuild the graph from the unrepaired data.
                    if (serialize) {
                        Debug.LogWarning($"Warning: The graph {m_Graph} was corrupted. The Graph Window attempted to fix the corruption. Please ensure the graph is valid.");
                        SerializeGraph(true);
                        // The graph may have been changed above. Reinitialize it with the correct data.
                        m_Graph.Deserialize(false);
                    }
                }
            }

            m_GraphView.LoadGraph();
            m_OnGraphChange?.Invoke(m_Graph);

            // Update the ative object to be the game object containing the graph if specified. This will show the game object within the inspector.
            if (updateActive && m_Graph != null) {
                // The assignment changes the selection, which raises OnSelectionChanged and calls
                // LoadActiveObject again. That nested call is a no-op because the same graph is
                // already loaded.
                Selection.activeObject = m_EditorData.ActiveObject = m_Graph.Parent;
            }
        }

        /// <summary>
        /// Called every frame that the window is opened.
        /// </summary>
        private void OnInspectorUpdate()
        {
            if (Graph == null) {
                return;
            }

            // Notify listeners if the graph was changed to a different graph.
            if (m_GraphUniqueID != Graph.UniqueID) {
                // The graph has just been created. Reload the graph in case the active state changed.
                if (Application.isPlaying) {
                    m_GraphView.ClearGraph();
                    m_GraphView.LoadGraph();
                }
                m_OnGraphChange?.Invoke(m_Graph);
                m_GraphUniqueID = Graph.UniqueID;
            }

            // Only update within play mode.
            if (!Application.isPlaying) {
                return;
            }

            GraphEventHandler.Invoke(GraphEventType.WindowUpdate);
        }

        /// <summary>
        /// Adjusts the panel arrangement for the specified inspector. Each inspector will switch positions if necessary.
        /// </summary>
        /// <param name="inspector">The inspector to switch panel order for.</param>
        /// <param name="direction">The direction to switch to.</param>
        public void AdjustPanelArrangement(PanelInspector inspector, PanelDirection direction)
        {
            if (direction == PanelDirection.Up) {
                if (inspector == m_ElementInspector) {
                    // The left or right panel need to be changed.
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftVariableNode ? PanelArrangement.LeftNodeVariable : PanelArrangement.RightNodeVariable);
                } else {
                    // The left or right panel need to be changed.
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftNodeVariable ? PanelArrangement.LeftVariableNode : PanelArrangement.RightVariableNode);
                }
            } else if (direction == PanelDirection.Down) {
                if (inspector == m_ElementInspector) {
                    // The left or right panel need to be changed.
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftNodeVariable ? PanelArrangement.LeftVariableNode : PanelArrangement.RightVariableNode);
                }
                else {
                    // The left or right panel need to be changed.
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftVariableNode ? PanelArrangement.LeftNodeVariable : PanelArrangement.RightNodeVariable);
                }
            } else if (direction == PanelDirection.Right) {
                if (inspector == m_ElementInspector) {
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftNodeRightVariable ? PanelArrangement.RightVariableNode : PanelArrangement.LeftVariableRightNode);
                } else {
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftVariableRightNode ? PanelArrangement.RightNodeVariable : PanelArrangement.LeftNodeRightVariable);
                }
            } else {
                if (inspector == m_ElementInspector) {
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftVariableRightNode ? PanelArrangement.LeftVariableNode : PanelArrangement.LeftNodeRightVariable);
                } else {
                    ArrangePanelElements(m_PanelArrangement == PanelArrangement.LeftNodeRightVariable ? PanelArrangement.LeftNodeVariable : PanelArrangement.LeftVariableRightNode);
                }
            }
        }

        /// <summary>
        /// Arranges the panel elements in a specified configuration.
        /// </summary>
        /// <param name="panelArrangement">The arrangement to apply to the panels.</param>
        private void ArrangePanelElements(PanelArrangement panelArrangement)
        {
            // Both panels are emptied before inspectors are added again, so an inspector is never
            // left in two panels. The second AddInspector argument is true only when the panel
            // holds both inspectors.
            m_LeftPanel.RemoveAllInspectors();
            m_RightPanel.RemoveAllInspectors();

            m_PanelArrangement = panelArrangement;
            if (panelArrangement == PanelArrangement.LeftNodeVariable || panelArrangement == PanelArrangement.LeftNodeRightVariable) {
                m_LeftPanel.AddInspector(m_ElementInspector, panelArrangement == PanelArrangement.LeftNodeVariable);
                if (panelArrangement == PanelArrangement.LeftNodeVariable) {
                    m_LeftPanel.AddInspector(m_VariableInspector, true);
                }
                m_LeftPanel.style.display = DisplayStyle.Flex;
            }
            else if (panelArrangement == PanelArrangement.LeftVariableNode || panelArrangement == PanelArrangement.LeftVariableRightNode) {
                m_LeftPanel.AddInspector(m_VariableInspector, panelArrangement == PanelArrangement.LeftVariableNode);
                if (panelArrangement == PanelArrangement.LeftVariableNode) {
                    m_LeftPanel.AddInspector(m_ElementInspector, true);
                }
                m_LeftPanel.style.display = DisplayStyle.Flex;
            }
            else {
                m_LeftPanel.style.display = DisplayStyle.None;
            }

            if (panelArrangement == PanelArrangement.RightNodeVariable || panelArrangement == PanelArrangement.LeftNodeRightVariable) {
                if (panelArrangement == PanelArrangement.RightNodeVariable) {
                    m_RightPanel.AddInspector(m_ElementInspector, true);
                }
                m_RightPanel.AddInspector(m_VariableInspector, panelArrangement == PanelArrangement.RightNodeVariable);
                m_RightPanel.style.display = DisplayStyle.Flex;
            }
            else if (panelArrangement == PanelArrangement.RightVariableNode || panelArrangement == PanelArrangement.LeftVariableRightNode) {
                if (panelArrangement == PanelArrangement.RightVariableNode) {
                    m_RightPanel.AddInspector(m_VariableInspector, true);
                }
                m_RightPanel.AddInspector(m_ElementInspector, panelArrangement == PanelArrangement.RightVariableNode);
                m_RightPanel.style.display = DisplayStyle.Flex;
            }
            else {
                m_RightPanel.style.display = DisplayStyle.None;
            }

            // The arrangement is saved to preferences every time, so it persists across sessions.
            EditorPrefs.SetInt(c_PanelArrangementKey, (int)m_PanelArrangement);
        }

        /// <summary>
        /// Called when the window has been focussed.
        /// </summary>
        public void OnFocus()
        {
            if (m_GraphView == null) {
                return;
            }

            // Reload the graph so the update values are available.
            LoadActiveObject();
            m_OnFocus?.Invoke();
        }

        /// <summary>
        /// Called when the window loses focus.
        /// </summary>
        public void OnLostFocus()
        {
            if (m_Graph == null) {
                return;
            }

            if (ManualSerialization) {
                SerializeGraph(true);
            }
        }

        /// <summary>
        /// Adds or removes the graph component from the selected object.
        /// </summary>
        /// <param name="add">True to add the graph component.</param>
        public void AddRemoveGraphComponent(bool add)
        {
            if (Selection.activeGameObject == null) {
                return;
            }

            if (add) {
                // Determine the index of the new graph.
                var graphComponents = Selection.activeGameObject.GetComponents(m_GraphEditor.GraphType);
                var graphComponent = Undo.AddComponent(Selection.activeGameObject, m_GraphEditor.GraphType) as IGraph;
                (graphComponent as IGraphComponent).Index = graphComponents.Length;

                // Switch graph to the newly created graph.
                LoadGraph(graphComponent, true);
            } else if (m_Graph != null) { // Remove the component.
                var typeName = ObjectNames.NicifyVariableName(m_GraphEditor.GraphType.Name);
                if (UnityEditor.EditorUtility.DisplayDialog("Remove " + typeName, "Are you aure you want to remove this " + typeName.ToLower() + "?", "Yes", "No")) {
                    Undo.DestroyObjectImmediate(m_Graph as Component);
                    // After removal the view moves to the next remaining graph component, or to
                    // none if GetComponent finds nothing.
                    var graphComponent = Selection.activeGameObject.GetComponent(m_GraphEditor.GraphType);
                    LoadGraph(graphComponent as IGraph, true);
                }
            }
            m_OnComponentChange?.Invoke();
        }

        /// <summary>
        /// Records the undo for the specified name.
        /// </summary>
        /// <param name="name">The name of the operation.</param>
        public void RecordUndo(string name)
        {
            if (m_Graph == null) {
                return;
            }
            Undo.RecordObject(m_Graph as UnityEngine.Object, name);
            var graphComponent = m_Graph as IGraphComponent;
            if (graphComponent != null && graphComponent.Subgraph != null) {
                Undo.RecordObject(graphComponent.Subgraph as UnityEngine.Object, name);
            }
        }

        /// <summary>
        /// Saves the graph. This will serialize all of the data into the IGraph class. The serialized IGraph object
        /// will then be serialized by Unity.
        /// </summary>
        /// <param name="force">If true the graph will save regardless of the AutoSavePrefab setting.</param>
        /// <param name="updateNodeProperties">Should the node properties be updated?</param>
        public void SerializeGraph(bool force = false, bool updateNodeProperties = true)
        {
            // Nothing is saved in play mode, so play mode changes never reach the serialized
            // graph.
            if (m_Graph == null || Application.isPlaying) {
                return;
            }

            // Update the logic node properties. Only the LogicNodeProperties are checked since the properties could have been
            // changed in ways the editor doesn't know about. The event node properties don't need to be updated because they only
            // store the position of the node which is updated after each move.
            if (updateNodeProperties) {
                // Logic node properties are rebuilt in LogicNodes order, indexed by each node's
                // Index. A null LogicNodes array clears the properties to null.
                var nodes = m_Graph.LogicNodes;
                LogicNodeProperties[] nodesData = null;
                if (nodes != null) {
                    var nodeProperties = new System.Collections.Generic.List<LogicNodeProperties>();
                    for (int i = 0; i < nodes.Length; ++i) {
                        AddNodeProperties(ref nodeProperties, nodes[i]);
                    }
                    nodesData = nodeProperties.ToArray();
                }
                m_Graph.LogicNodeProperties = nodesData;
            }

            m_Graph.Serialize();
            GraphEventHandler.Invoke(GraphEventType.GraphSerialized, m_Graph);

            // Nothing needs to serialize if GameObject is still part of the prefab.
            if (!force && !GraphEditor.Settings.AutoSavePrefab && PrefabUtility.IsPartOfAnyPrefab(m_Graph as UnityEngine.Object)) {
                m_DirtyGraph = true;
            } else {
                EditorUtility.SetDirty(m_Graph as UnityEngine.Object);
                var graphComponent = m_Graph as IGraphComponent;
                if (graphComponent != null && graphComponent.Subgraph != null) {
                    EditorUtility.SetDirty(graphComponent.Subgraph as UnityEngine.Object);
                }
                m_DirtyGraph = false;
            }
        }

        /// <summary>
        /// Add a LogicNodeData struct to the list of nodesData.
        /// </summary>
        /// <param name="nodesData">The list of logic nodes which stores their current values.</param>
        /// <param name="node">The node that contains values which should be serialized.</param>
        private void AddNodeProperties(ref System.Collections.Generic.List<LogicNodeProperties> nodesData, ILogicNode node)
        {
            // Return a copy of the node data instead of a direct reference to the data. This will allow the undo/redo to
            // operate correctly because the copied data won't be setting the same value by referenced as the original.
            var nodeData = Graph.LogicNodeProperties[node.Index];
            nodesData.Add(new LogicNodeProperties(nodeData, true));
        }

        /// <summary>
        /// Called during an undo/redo operation.
        /// </summary>
        private void OnUndoRedo()
        {
            // The dirty flag is cleared because the undo system has restored the serialized state.
            // The graph is then force reloaded from that state.
            m_DirtyGraph = false;
            LoadGraph(m_Graph, true);
        }

        /// <summary>
        /// Called when the window has been disabled.
        /// </summary>
        public void OnDisable()
        {
            if (ManualSerialization) {
                SerializeGraph(true);
            }
        }

        /// <summary>
        /// Called when the window has been destroyed.
        /// </summary>
        public void OnDestroy()
        {
            if (ManualSerialization) {
                SerializeGraph(true);
            }

            m_OnWindowClose?.Invoke();

            // Ensure the cached data is reset when the window closes.
            m_EditorData.Close();

            // These unsubscribe from the same events subscribed in OnEnable. OnDisable keeps the
            // subscriptions.
            Selection.selectionChanged -= OnSelectionChanged;
            Undo.undoRedoPerformed -= OnUndoRedo;
            EditorApplication.playModeStateChanged -= OnPlayModeStateChange;
            UnityEditor.SceneManagement.EditorSceneManager.activeSceneChangedInEditMode -= OnSceneChange;
        }
    }
}
