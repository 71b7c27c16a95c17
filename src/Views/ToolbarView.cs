/*
 * Builds and keeps current the toolbar above a graph window: history navigation, dropdowns for
 * picking the object that holds a graph and the graph on it, export, a find overlay, and a lock
 * toggle. The constructor creates every control, fills the parent list, and registers the window
 * and graph-event callbacks. From then on, window focus, component and selection changes go
 * through OnComponentChanged, which rescans the graph parents and calls SelectGraph to refresh
 * labels, enabled states, variable choices and the lock icon. The four shared-variable events
 * rebuild the find popup's choices. OnDestroy, triggered when the window closes, removes every
 * registration the constructor made.
 */
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Opsive.GraphDesigner.Editor.Controls;
using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using Object = UnityEngine.Object;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Views
{
    /// <summary>
    /// Draws the graph toolbar.
    /// </summary>
    public class ToolbarView : Toolbar
    {
        private const string c_DarkPreviousIcon = "533ce97136699fa409a2906bc0204800";
        private const string c_LightPreviousIcon = "87701d7b435f9a24ea6f393719ec45ee";
        private const string c_DarkNextIcon = "56818a24504a79b4dbc92e2014bd6cb3";
        private const string c_LightNextIcon = "8425025dea93a794ebdedd5e35a82980";
        private const string c_DarkLockIcon = "5f4076abd276a85469bdf0777b3dca59";
        private const string c_LightLockIcon = "aa5bbe92028ead14f8958fec6ed0160a";
        private const string c_DarkUnlockIcon = "834058ea0154edc47b716fc26a2d1b2f";
        private const string c_LightUnlockIcon = "312e008da96f6e14da1e81af6a0792a1";
        private const float c_LockButtonBackgroundAlpha = 0.15f;

        /// <summary>
        /// Owning window; every control reads its graph, editor data, graph editor and graph view
        /// through this reference.
        /// </summary>
        private GraphWindow m_GraphWindow;
        private ToolbarDropdown m_ParentsDropdown;
        private ToolbarDropdown m_GraphDropdown;
        private IconButton m_PreviousGraphButton;
        private IconButton m_NextGraphButton;
        private Button m_ExportButton;
        private Button m_FindButton;
        private VisualElement m_FindOverlay;
        private TextField m_NodeSearch;
        private PopupField<string> m_VariableSearch;
        private IconButton m_LockButton;
        private VisualElement m_DynamicVariableContainer;
        private SharedVariable<string> m_DynamicVariable;
        /// <summary>
        /// Distinct objects that hold at least one graph, sorted by name; rebuilt by FindAllGraphs
        /// and read when the parents dropdown opens.
        /// </summary>
        private List<Object> m_AllGraphParents = new List<Object>();
        /// <summary>
        /// The graph seen by the last OnComponentChanged call; a difference from the window's
        /// current graph is what triggers ResetFind.
        /// </summary>
        private IGraph m_LastSelectedGraph;
        /// <summary>
        /// Replaced by a fresh menu each time a dropdown is clicked, so items from an earlier click
        /// never carry over.
        /// </summary>
        private GenericMenu m_ContextMenu = new GenericMenu();

        /// <summary>
        /// Draws the graph toolbar.
        /// </summary>
        /// <param name="graphWindow">The graph window that contains the toolbar.</param>
        public ToolbarView(GraphWindow graphWindow)
        {
            // The toolbar is added to the window's vertical layout first, so that parent is set
            // when the find overlay is added to it further down.
            m_GraphWindow = graphWindow;
            m_GraphWindow.VerticalLayout.Add(this);

            // Previous Graph.
            m_PreviousGraphButton = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkPreviousIcon), EditorUtility.LoadAsset<Texture>(c_LightPreviousIcon), IconButton.ButtonStyle.NoBorder);
            m_PreviousGraphButton.tooltip = "Laods the previous graph from the graph history.";
            m_PreviousGraphButton.style.borderLeftWidth = 1f;
            m_PreviousGraphButton.style.borderTopLeftRadius = m_PreviousGraphButton.style.borderBottomLeftRadius = 0;
            m_PreviousGraphButton.style.marginRight = 0;
            // Stepping back also makes the graph's parent both the active object and the editor
            // selection; the step only happens when the returned graph is a live Unity object with
            // a parent.
            m_PreviousGraphButton.clicked += () => {
                var prevGraph = m_GraphWindow.EditorData.NavigateGraphHistory(false);
                if (prevGraph as Object != null && prevGraph.Parent != null) {
                    m_GraphWindow.LoadGraph(prevGraph, false, true);
                    m_GraphWindow.EditorData.ActiveObject = Selection.activeObject = prevGraph.Parent;
                }
            };
            // Initial enabled state only; SelectGraph re-evaluates both history buttons whenever
            // the graph changes.
            m_PreviousGraphButton.SetEnabled(m_GraphWindow.EditorData.CanNavigateGraphHistory(false));
            Add(m_PreviousGraphButton);

            // Next Graph.
            m_NextGraphButton = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkNextIcon), EditorUtility.LoadAsset<Texture>(c_LightNextIcon), IconButton.ButtonStyle.NoBorder);
            m_NextGraphButton.tooltip = "Laods the next graph from the graph history.";
            m_NextGraphButton.style.borderRightWidth = 1f;
            m_NextGraphButton.style.borderTopRightRadius = m_NextGraphButton.style.borderBottomRightRadius = 0;
            m_NextGraphButton.style.marginLeft = 0;
            // Stepping forward loads the graph without touching the selection or the active
            // object.
            m_NextGraphButton.clicked += () => {
                var nextGraph = m_GraphWindow.EditorData.NavigateGraphHistory(true);
                if (nextGraph as Object != null) {
                    m_GraphWindow.LoadGraph(nextGraph, false, true);
                }
            };
            m_NextGraphButton.SetEnabled(m_GraphWindow.EditorData.CanNavigateGraphHistory(true));
            Add(m_NextGraphButton);

            // The name of the object that contains the graph.
            m_ParentsDropdown = new ToolbarDropdown();
            // Lists every known graph parent, with " (Prefab)" added for objects that have an
            // asset path; picking one only changes the editor selection, and the selection-change
            // handler then loads its graph.
            m_ParentsDropdown.clicked += () => {
                if (m_AllGraphParents == null || m_AllGraphParents.Count == 0) {
                    return;
                }

                // Add a context menu for selecting the graph.
                m_ContextMenu = new GenericMenu();
                var names = new List<string>();
                for (int i = 0; i < m_AllGraphParents.Count; ++i) {
                    var name = m_AllGraphParents[i].name + (string.IsNullOrEmpty(AssetDatabase.GetAssetPath(m_AllGraphParents[i])) ? string.Empty : " (Prefab)");
                    // Names are made distinct from those already listed, so two objects with the
                    // same name still get separate menu entries.
                    name = ObjectNames.GetUniqueName(names.ToArray(), name);
                    names.Add(name);
                    // The entry for the currently selected object is shown checked; the object
                    // itself travels as userData to the callback.
                    m_ContextMenu.AddItem(new GUIContent(name), m_AllGraphParents[i] == Selection.activeObject, (object userData) => {
                        Selection.activeObject = userData as Object;
                    }, m_AllGraphParents[i]);
                }
                m_ContextMenu.ShowAsContext();
            };
            Add(m_ParentsDropdown);

            // The name of the graph being selected.
            m_GraphDropdown = new ToolbarDropdown();
            // Offers every graph component on the selected GameObject, sorted by its ToString
            // text, and loads the picked one into the window.
            m_GraphDropdown.clicked += () => {
                if (Selection.activeGameObject == null) {
                    return;
                }

                // Add a context menu for selecting the graph.
                var graphs = Selection.activeGameObject.GetComponents<IGraph>();
                if (graphs == null || graphs.Length == 0) {
                    return;
                }
                m_ContextMenu = new GenericMenu();
                Array.Sort(graphs, new IGraphComparer());
                var names = new List<string>();
                for (int i = 0; i < graphs.Length; ++i) {
                    var name = ObjectNames.GetUniqueName(names.ToArray(), graphs[i].ToString());
                    names.Add(name);
                    // The graph already open in the window is shown checked.
                    m_ContextMenu.AddItem(new GUIContent(name), graphs[i] == m_GraphWindow.Graph, (object userData) => {
                        m_GraphWindow.LoadGraph(userData as IGraph, false, false);
                    }, graphs[i]);
                }
                m_ContextMenu.ShowAsContext();
            };
            m_GraphDropdown.SetEnabled(m_GraphWindow.Graph != null);
            Add(m_GraphDropdown);

            // Export Graph.
            m_ExportButton = new Button();
            m_ExportButton.name = "toolbar-button";
            m_ExportButton.text = "Export";
            m_ExportButton.focusable = false;
            m_ExportButton.SetEnabled(m_GraphWindow.Graph != null);
            m_ExportButton.clicked += () => { ExportGraph(); };
            Add(m_ExportButton);

            // Graph Find.
            m_FindButton = new Button();
            m_FindButton.name = "toolbar-button";
            m_FindButton.text = "Find";
            m_FindButton.focusable = false;
            m_FindButton.SetEnabled(m_GraphWindow.Graph != null);
            m_FindButton.clicked += () => {
                // Toggles the overlay; hiding it also clears the search text and removes any find
                // highlighting through ResetFind.
                m_FindOverlay.style.display = m_FindOverlay.style.display == DisplayStyle.None ? DisplayStyle.Flex : DisplayStyle.None;
                // Deselect the search.
                if (m_FindOverlay.style.display == DisplayStyle.None) {
                    ResetFind();
                }
            };
            Add(m_FindButton);

            // Find overlay.
            m_FindOverlay = new VisualElement();
            m_FindOverlay.name = "find-overlay";
            // Skin-dependent classes give the overlay a background matching the editor's dark or
            // light theme.
            m_FindOverlay.AddToClassList(EditorGUIUtility.isProSkin ? "background-dark" : "background-light");
            m_FindOverlay.AddToClassList(EditorGUIUtility.isProSkin ? "find-overlay-dark" : "find-overlay-light");
            m_FindOverlay.style.display = DisplayStyle.None;
            m_NodeSearch = new TextField();
            // The label shows the graph editor's node type name, so it reads as a search over that
            // kind of node.
            m_NodeSearch.label = m_GraphWindow.GraphEditor.NodeType.Name;
            m_NodeSearch.SetEnabled(m_GraphWindow.Graph != null);
            m_NodeSearch.RegisterValueChangedCallback((ChangeEvent<string> c) => {
                // Node text searches reuse whatever variable is currently chosen in the popup, or the dynamic variable.
                var variable = m_VariableSearch.value == SharedVariableControl.DynamicVariableName ? m_DynamicVariable : SharedVariableControl.GetSharedVariable(m_GraphWindow.Graph, m_VariableSearch.value);
                m_GraphWindow.GraphView.Find(c.newValue, variable);
            });
            m_FindOverlay.Add(m_NodeSearch);
            m_DynamicVariableContainer = new VisualElement();
            m_DynamicVariableContainer.AddToClassList("horizontal-layout");
            m_DynamicVariableContainer.style.display = DisplayStyle.None;
            m_FindOverlay.Add(m_DynamicVariableContainer);
            // Text field for the dynamic variable's name; it is shown, in place of the popup, only
            // after the dynamic entry has been chosen.
            var dynamicVariableSearch = new TextField();
            dynamicVariableSearch.label = "Variable";
            dynamicVariableSearch.style.flexGrow = 1;
            // m_DynamicVariable is created when the dynamic entry is picked, which happens before
            // this field becomes visible and editable.
            dynamicVariableSearch.RegisterValueChangedCallback((ChangeEvent<string> c) => {
                m_DynamicVariable.Name = c.newValue;
                m_GraphWindow.GraphView.Find(m_NodeSearch.value, m_DynamicVariable);
            });
            m_DynamicVariableContainer.Add(dynamicVariableSearch);
            var backButton = new Button();
            backButton.text = "X";
            // Leaves dynamic mode: brings the popup back on its first choice and reruns the
            // current node text search with no variable filter.
            backButton.clicked += () => {
                m_VariableSearch.style.display = DisplayStyle.Flex;
                m_DynamicVariableContainer.style.display = DisplayStyle.None;
                m_VariableSearch.SetValueWithoutNotify(m_VariableSearch.choices[0]);
                m_GraphWindow.GraphView.Find(m_NodeSearch.value, null);
            };
            m_DynamicVariableContainer.Add(backButton);
            var selectedIndex = 0;
            // Choices are the graph's shared variable names with the dynamic entry appended last,
            // so the dynamic entry is always the final item.
            var choices = SharedVariableControl.GetAllSharedVariables(graphWindow.Graph, null, ref selectedIndex);
            choices.Add(SharedVariableControl.DynamicVariableName);
            m_VariableSearch = new PopupField<string>(choices, selectedIndex);
            m_VariableSearch.label = dynamicVariableSearch.label;
            m_VariableSearch.SetEnabled(m_GraphWindow.Graph != null);
            // Choosing a graph variable reruns the search at once with it; choosing the dynamic
            // entry swaps in the text field and starts from an empty name.
            m_VariableSearch.RegisterValueChangedCallback((ChangeEvent<string> c) =>
            {
                SharedVariable variable;
                // The dynamic variable creates a new variable that doesn't exist within the graph. This means it can search any name.
                if (c.newValue == SharedVariableControl.DynamicVariableName) {
                    m_DynamicVariable = new SharedVariable<string>();
                    // Scope All marks this as a variable that can match across every sharing
                    // scope, not only the graph's own.
                    m_DynamicVariable.Scope = SharedVariable.SharingScope.All;
                    variable = m_DynamicVariable;
                    m_VariableSearch.style.display = DisplayStyle.None;
                    m_DynamicVariableContainer.style.display = DisplayStyle.Flex;
                    // Set without notifying so clearing the box does not trigger a search with the
                    // empty name.
                    dynamicVariableSearch.SetValueWithoutNotify(string.Empty);
                    dynamicVariableSearch.Focus();
                } else {
                    variable = SharedVariableControl.GetSharedVariable(m_GraphWindow.Graph, c.newValue);
                }
                m_GraphWindow.GraphView.Find(m_NodeSearch.value, variable);
            });
            m_FindOverlay.Add(m_VariableSearch);
            // parent is the window's vertical layout here, because the toolbar was added to it at
            // the start; the overlay floats over the graph as a sibling of the toolbar.
            parent.Add(m_FindOverlay);

            // Lock Graph.
            var lockIconGUID = EditorGUIUtility.isProSkin ? c_DarkLockIcon : c_LightLockIcon;
            var unlockIconGUID = EditorGUIUtility.isProSkin ? c_DarkUnlockIcon : c_LightUnlockIcon;
            // A LockInstanceID of zero means nothing is locked; a missing EditorData is also
            // treated as unlocked.
            m_LockButton = new IconButton(EditorUtility.LoadAsset<Texture>((m_GraphWindow.EditorData == null || m_GraphWindow.EditorData.LockInstanceID == 0) ? unlockIconGUID : lockIconGUID), IconButton.ButtonStyle.NoBorder);
            m_LockButton.name = "lock-button";
            m_LockButton.tooltip = "Locks the current graph which ignores the currently selected object.";
            m_LockButton.focusable = false;
            // A click either unlocks and reloads whatever is selected now, or locks onto the
            // active object; only a GameObject or an instance of the subgraph type can be locked,
            // and anything else shows a dialog.
            m_LockButton.clicked += () => {
                if (m_GraphWindow.EditorData.LockInstanceID != 0) {
                    m_GraphWindow.EditorData.LockInstanceID = 0;
                    m_GraphWindow.LoadActiveObject(false);
                    m_LockButton.Image.image = EditorUtility.LoadAsset<Texture>(unlockIconGUID);
                } else if (m_GraphWindow.EditorData.ActiveObject != null && (m_GraphWindow.EditorData.ActiveObject is GameObject || m_GraphWindow.GraphEditor.SubgraphType.IsAssignableFrom(m_GraphWindow.EditorData.ActiveObject.GetType()))) {
                    m_GraphWindow.EditorData.LockInstanceID = m_GraphWindow.EditorData.ActiveObject.GetInstanceID();
                    m_LockButton.Image.image = EditorUtility.LoadAsset<Texture>(lockIconGUID);
                } else {
                    UnityEditor.EditorUtility.DisplayDialog("Unable to Lock Object", "No GameObject or Subgraph is selected.", "OK");
                }
            };
            Add(m_LockButton);

            // The parents list must be filled before SelectGraph runs so the toolbar starts with
            // current labels.
            FindAllGraphs();
            // Starts with no graph, showing placeholder texts; the window's graph-change event
            // supplies the real graph later.
            SelectGraph(null);

            // Each registration here has a matching unregistration in OnDestroy; keep the type
            // arguments identical in both places.
            GraphEventHandler.RegisterEvent<SharedVariable, int, ISharedVariableContainer>(GraphEventType.SharedVariableAdd, OnVariableAdd);
            GraphEventHandler.RegisterEvent<SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRemove, OnVariableRemove);
            GraphEventHandler.RegisterEvent<string, SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRename, OnVariableRename);
            GraphEventHandler.RegisterEvent<ISharedVariableContainer>(GraphEventType.SharedVariableReorder, OnVariableReorder);

            // Focus, component and selection changes all lead to the same full refresh through
            // OnComponentChanged.
            m_GraphWindow.OnWindowFocus += OnComponentChanged;
            m_GraphWindow.OnComponentChange += OnComponentChanged;
            m_GraphWindow.OnSelectionChange += OnSelectionChanged;
            m_GraphWindow.OnGraphChange += SelectGraph;
            m_GraphWindow.OnWindowClose += OnDestroy;

            // The overlay can only be placed once the Find button has a laid-out position, which
            // first exists when the geometry event fires.
            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        /// <summary>
        /// Called when the geometry of an element changes. It occurs after the size of the component has changed.
        /// </summary>
        /// <param name="c">The geometry event.</param>
        private void OnGeometryChanged(GeometryChangedEvent c)
        {
            // Placed just under the Find button, e.g. a button at x 120, y 0 with height 20 puts
            // the overlay at left 120, top 20.
            m_FindOverlay.BringToFront();
            var newPos = m_FindButton.layout.position;
            m_FindOverlay.style.left = newPos.x;
            m_FindOverlay.style.top = newPos.y + m_FindButton.layout.height;
            // Removing the callback makes the placement happen only once, on the first layout
            // pass.
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        /// <summary>
        /// Finds all of the graphs within the project.
        /// </summary>
        private void FindAllGraphs()
        {
            // Resources.FindObjectsOfTypeAll also returns GameObjects in prefab assets and
            // inactive ones, so parents from both scenes and assets are found.
            var gameObjects = Resources.FindObjectsOfTypeAll<GameObject>();
            m_AllGraphParents.Clear();
            for (int i = 0; i < gameObjects.Length; ++i) {
                // The true argument includes inactive children; a graph on a child is found again
                // through each ancestor, so parents are skipped if already listed.
                var graphs = gameObjects[i].GetComponentsInChildren<IGraph>(true);
                if (graphs == null || graphs.Length == 0) {
                    continue;
                }
                for (int j = 0; j < graphs.Length; ++j) {
                    if (m_AllGraphParents.Contains(graphs[j].Parent)) {
                        continue;
                    }
                    m_AllGraphParents.Add(graphs[j].Parent);
                }
            }
            // Sorting by name gives the parents dropdown a stable order across rescans.
            m_AllGraphParents.Sort(new UnityObjectComparer());
        }

        /// <summary>
        /// Internal comparer which will sort graphs based on their name.
        /// </summary>
        private class IGraphComparer : IComparer<IGraph>
        {
            /// <summary>
            /// Compares the graphs' ToString texts, which are also the texts shown in the graph
            /// dropdown.
            /// </summary>
            public int Compare(IGraph x, IGraph y) { return NumericComparer.Compare(x.ToString(), y.ToString()); }
        }

        /// <summary>
        /// Internal comparer which will sort based on the path name.
        /// </summary>
        private class UnityObjectComparer : IComparer<Object>
        {
            /// <summary>
            /// Compares the objects' names.
            /// </summary>
            public int Compare(Object x, Object y) { return NumericComparer.Compare(x.name.ToString(), y.name.ToString()); }
        }

        /// <summary>
        /// Selects the graph within the dropdown.
        /// </summary>
        /// <param name="graph">The graph that has been selected.</param>
        private void SelectGraph(IGraph graph)
        {
            // History buttons are refreshed on every graph change because loading a graph can
            // change what history is available.
            m_PreviousGraphButton.SetEnabled(m_GraphWindow.EditorData.CanNavigateGraphHistory(false));
            m_NextGraphButton.SetEnabled(m_GraphWindow.EditorData.CanNavigateGraphHistory(true));
            m_GraphDropdown.text = graph == null ? "(Select Graph)" : graph.ToString();
            m_GraphDropdown.SetEnabled(graph != null);
            // With no graph or no parent, the parent dropdown shows the selected GameObject's name
            // or a placeholder. The lock icon tells whether a lock is kept.
            if (graph == null || graph.Parent == null) {
                m_ParentsDropdown.text = Selection.activeGameObject != null ? Selection.activeGameObject.name : "(Select GameObject)";
            } else {
                m_ParentsDropdown.text = graph.Parent.name;
            }
            var selectedIndex = 0;
            // The popup's choice list is rebuilt against the window's graph; the index returned
            // through ref is not applied to the current value here.
            m_VariableSearch.SetPopupFieldChoices(VariableChoices(ref selectedIndex));
            var locked = m_GraphWindow.EditorData.LockInstanceID != 0;
            // The icon is recomputed from the stored lock state, so it stays correct even if the
            // lock changed outside the button.
            m_LockButton.Image.image = EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? (locked ? c_DarkLockIcon : c_DarkUnlockIcon) : (locked ? c_LightLockIcon : c_LightUnlockIcon));
        }

        /// <summary>
        /// The component value has changed.
        /// </summary>
        private void OnComponentChanged()
        {
            // Find text and highlighting are cleared only when the window's graph differs from the
            // one last seen, so a plain refresh keeps the user's search.
            if (m_GraphWindow == null || m_GraphWindow.Graph != m_LastSelectedGraph){
                ResetFind();
                m_LastSelectedGraph = m_GraphWindow.Graph;
            }
            m_ExportButton.SetEnabled(m_GraphWindow.Graph != null);
            m_FindButton.SetEnabled(m_GraphWindow.Graph != null);

            // Rescanning the parents on each call keeps the parents dropdown in step with objects
            // that were added or removed.
            FindAllGraphs();
            SelectGraph(m_GraphWindow.Graph);
        }

        /// <summary>
        /// Resets the find elements.
        /// </summary>
        private void ResetFind()
        {
            m_NodeSearch.SetValueWithoutNotify(string.Empty);
            // Returns the popup to its first choice and puts it back in place of the dynamic
            // variable field.
            m_VariableSearch.SetValueWithoutNotify(m_VariableSearch.choices[0]);
            m_VariableSearch.style.display = DisplayStyle.Flex;
            m_DynamicVariableContainer.style.display = DisplayStyle.None;
            m_NodeSearch.SetEnabled(m_GraphWindow.Graph != null);
            m_VariableSearch.SetEnabled(m_GraphWindow.Graph != null);
            if (m_GraphWindow.Graph != null) {
                // Clearing the search through the graph view is done only when a graph exists to
                // search.
                m_GraphWindow.GraphView.Find(string.Empty, null);
            }
        }

        /// <summary>
        /// The selected object has changed.
        /// </summary>
        private void OnSelectionChanged(Object obj)
        {
            // The selected object is not used; any selection change triggers the same full
            // refresh.
            OnComponentChanged();
        }

        /// <summary>
        /// Export the graph.
        /// </summary>
        private void ExportGraph()
        {
            if (m_GraphWindow.Graph == null) {
                return;
            }

            // Export the Graph as either a Prefab or a ScriptableObject.
            if (m_GraphWindow.GraphEditor.SubgraphType.IsAssignableFrom(m_GraphWindow.Graph.GetType())) {
                // The default file name drops spaces from the graph name, e.g. "Enemy AI" becomes
                // "EnemyAI.prefab".
                var fileName = UnityEditor.EditorUtility.SaveFilePanel("Save Prefab", "Assets", m_GraphWindow.Graph.Name.Replace(" ", "") + ".prefab", "prefab");
                // A cancelled panel returns an empty string, which is skipped here. Otherwise the
                // chosen path must lie within the data path before the substring below is taken.
                if (fileName.Length > 0 && fileName.StartsWith(Application.dataPath + "/")) {
                    var prefabInstance = new GameObject();
                    // A temporary GameObject receives a new graph component that is filled by
                    // cloning the open graph.
                    var graph = prefabInstance.AddComponent(m_GraphWindow.GraphEditor.GraphType) as IGraph;
                    graph.Name = m_GraphWindow.Graph.Name;
                    graph.Clone(m_GraphWindow.Graph);
                    // Turns the absolute path into a project path, e.g. dataPath "/Proj/Assets"
                    // and "/Proj/Assets/AI/Tree.prefab" give "Assets/AI/Tree.prefab".
                    fileName = string.Format("Assets/{0}", fileName.Substring(Application.dataPath.Length + 1));
                    // Deleting first lets the export replace an asset already at that path.
                    AssetDatabase.DeleteAsset(fileName);
                    var prefab = PrefabUtility.SaveAsPrefabAsset(prefabInstance, fileName);
                    // The temporary scene object is only needed until the prefab asset has been
                    // written, so it is destroyed right after saving.
                    Object.DestroyImmediate(prefabInstance, true);
                    AssetDatabase.ImportAsset(fileName);
                    Selection.activeObject = prefab;
                } else if (Path.GetExtension(fileName).Equals(".prefab")) {
                    Debug.LogError("Error: Unable to save prefab. The save location must be within the Asset directory.");
                }
            } else {
                var fileName = UnityEditor.EditorUtility.SaveFilePanel("Save Subgraph", "Assets", m_GraphWindow.Graph.Name.Replace(" ", "") + ".asset", "asset");
                if (fileName.Length > 0 && fileName.StartsWith(Application.dataPath + "/")) {
                    // A new subgraph ScriptableObject is created in memory, then filled by cloning
                    // the open graph before it is written as an asset.
                    var graph = ScriptableObject.CreateInstance(m_GraphWindow.GraphEditor.SubgraphType) as IGraph;
                    graph.Name = m_GraphWindow.Graph.Name;
                    graph.Clone(m_GraphWindow.Graph);
                    // Same conversion to a project-relative path as for prefabs, so the asset
                    // lands under Assets.
                    fileName = string.Format("Assets/{0}", fileName.Substring(Application.dataPath.Length + 1));
                    AssetDatabase.DeleteAsset(fileName);
                    AssetDatabase.CreateAsset(graph as ScriptableObject, fileName);
                    AssetDatabase.ImportAsset(fileName);
                    // The new asset is selected, which brings it into focus for the user.
                    Selection.activeObject = graph as ScriptableObject;
                } else if (Path.GetExtension(fileName).Equals(".asset")) {
                    Debug.LogError("Error: Unable to export the graph. The save location must be within the Asset directory.");
                }
            }
        }

        /// <summary>
        /// A variable has been added to the graph.
        /// </summary>
        /// <param name="newVariable">The variable that has been added to the graph.</param>
        /// <param name="index">The index of the added variable.</param>
        /// <param name="sharedVariableContainer">The container that the variable has been added to.</param>
        private void OnVariableAdd(SharedVariable newVariable, int index, ISharedVariableContainer sharedVariableContainer)
        {
            // The current index is passed in so GetAllSharedVariables can report a position for
            // the rebuilt list.
            var selectedIndex = m_VariableSearch.index;
            m_VariableSearch.SetPopupFieldChoices(VariableChoices(ref selectedIndex));
        }

        /// <summary>
        /// The find choices: the variables of the graph, then the dynamic entry.
        /// </summary>
        private List<string> VariableChoices(ref int selectedIndex)
        {
            // Null is passed as the second argument, and the dynamic entry is appended after the
            // graph's variables.
            var choices = SharedVariableControl.GetAllSharedVariables(m_GraphWindow.Graph, null, ref selectedIndex);
            choices.Add(SharedVariableControl.DynamicVariableName);
            return choices;
        }

        /// <summary>
        /// A variable has been removed from the graph.
        /// </summary>
        /// <param name="removedVariable">The variable that has been removed to the graph.</param>
        /// <param name="sharedVariableContainer">The container that the variable has been removed to.</param>
        private void OnVariableRemove(SharedVariable removedVariable, ISharedVariableContainer sharedVariableContainer)
        {
            // Choices are rebuilt first; if the popup was showing the removed variable's name, it
            // is then moved to the first choice without rerunning the search.
            var selectedIndex = m_VariableSearch.index;
            m_VariableSearch.SetPopupFieldChoices(VariableChoices(ref selectedIndex));
            // Reset the search if the removed variable was being searched.
            if (string.IsNullOrEmpty(m_VariableSearch.value) || m_VariableSearch.value != removedVariable.Name) {
                return;
            }
            m_VariableSearch.SetValueWithoutNotify(m_VariableSearch.choices[0]);
        }

        /// <summary>
        /// A variable has been renamed within the graph.
        /// </summary>
        /// <param name="prevName">The name of the variable previously.</param>
        /// <param name="updatedVariable">The variable that has been changed.</param>
        /// <param name="sharedVariableContainer">The container that the variable has been changed.</param>
        private void OnVariableRename(string prevName, SharedVariable updatedVariable, ISharedVariableContainer sharedVariableContainer)
        {
            // The value is taken by index after the rebuild, so a renamed variable at index 2
            // shows its new name at index 2 instead of the stale old name.
            var selectedIndex = m_VariableSearch.index;
            var choices = VariableChoices(ref selectedIndex);
            m_VariableSearch.SetPopupFieldChoices(choices);
            m_VariableSearch.SetValueWithoutNotify(choices[selectedIndex]);
        }

        /// <summary>
        /// Variables have been reordered within the inspector.
        /// </summary>
        /// <param name="sharedVariableContainer">The variables that have been reordered.</param>
        private void OnVariableReorder(ISharedVariableContainer sharedVariableContainer)
        {
            // As with renames, the value is reset from the rebuilt list at the kept index, which
            // may be adjusted through ref by GetAllSharedVariables.
            var selectedIndex = m_VariableSearch.index;
            var choices = VariableChoices(ref selectedIndex);
            m_VariableSearch.SetPopupFieldChoices(choices);
            m_VariableSearch.SetValueWithoutNotify(choices[selectedIndex]);
        }

        /// <summary>
        /// The view has been destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // Undoes the constructor's graph-event registrations; without this, the handlers would
            // keep running against a toolbar whose window has closed.
            GraphEventHandler.UnregisterEvent<SharedVariable, int, ISharedVariableContainer>(GraphEventType.SharedVariableAdd, OnVariableAdd);
            GraphEventHandler.UnregisterEvent<SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRemove, OnVariableRemove);
            GraphEventHandler.UnregisterEvent<string, SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRename, OnVariableRename);
            GraphEventHandler.UnregisterEvent<ISharedVariableContainer>(GraphEventType.SharedVariableReorder, OnVariableReorder);

            m_GraphWindow.OnWindowFocus -= OnComponentChanged;
            m_GraphWindow.OnComponentChange -= OnComponentChanged;
            m_GraphWindow.OnSelectionChange -= OnSelectionChanged;
            m_GraphWindow.OnGraphChange -= SelectGraph;
            // OnDestroy also unsubscribes itself from window close, so each of the five window
            // events is cleared.
            m_GraphWindow.OnWindowClose -= OnDestroy;
        }
    }
}
