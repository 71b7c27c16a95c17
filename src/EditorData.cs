using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEditor;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Runtime;
using Object = UnityEngine.Object;

namespace Opsive.GraphDesigner.Editor
{
	/// <summary>
	/// Contains data specific to the Graph Designer editor.
	/// </summary>
	public class EditorData : ScriptableObject
	{
		[Tooltip("The history of graphs loaded.")]
		[SerializeField] private List<IGraph> m_LoadHistory;
		[Tooltip("The current index of the graph within the graph history.")]
		[SerializeField] private int m_HistoryIndex;
		[Tooltip("The unique ID of the graph.")]
		[SerializeField] private int m_GraphID;
		[Tooltip("A reference to the last loaded object.")]
		[SerializeField] private Object m_ActiveObject;
		[Tooltip("A reference to the scene that the active object belongs to.")]
		[SerializeField] private Scene? m_ActiveScene;
		[Tooltip("The position of the graph.")]
		[SerializeField] private Vector3 m_GraphPosition;
		[Tooltip("The scale of the graph.")]
		[SerializeField] private float m_GraphScale = 1;
		[Tooltip("The nodes that are selected within the graph.")]
		[SerializeField] private List<string> m_SelectedNodes;
		[Tooltip("The transitions that are selected within the graph.")]
		[SerializeField] private List<NodeTransition> m_SelectedTransitions;
		[Tooltip("The node groups that are selected within the graph.")]
		[SerializeField] private List<string> m_SelectedNodeGroups;
		[Tooltip("The inspector node GUID.")]
		[SerializeField] private List<string> m_ElementInspectorGuid;
		[Tooltip("The inspector data for the node.")]
		[SerializeField] private List<int> m_ElementInspectorData;
		[Tooltip("The selected shared variable inspector tab.")]
		[SerializeField] private int m_SelectedSharedVariableTab;
		[Tooltip("The instance ID of the locked object.")]
		[SerializeField] private int m_LockInstanceID;
		
		private Dictionary<string, int> m_InspectorDataByGuid;
		public int GraphID { get { return m_GraphID; } }
		public Object ActiveObject { 
			get { return m_ActiveObject; } 
			set {
				m_ActiveObject = value;
				if (m_ActiveObject != null && m_ActiveObject is GameObject activeGameObject) {
					m_ActiveScene = activeGameObject.scene;
				} else {
					m_ActiveScene = null;
				}
			}
		}
		public Scene? ActiveScene { get { return m_ActiveScene; } }
		public Vector3 GraphPosition { get { return m_GraphPosition; } set { m_GraphPosition = value; } }
		public float GraphScale { get { return m_GraphScale; } set { m_GraphScale = value; } }
		public List<string> SelectedNodes { get { return m_SelectedNodes; } }
		public List<NodeTransition> SelectedTransitions { get { return m_SelectedTransitions; } }
		public List<string> SelectedNodeGroups { get { return m_SelectedNodeGroups; } }
		public int SelectedSharedVariableTab { get { return m_SelectedSharedVariableTab; } set { m_SelectedSharedVariableTab = value; } }
		public int LockInstanceID { get { return m_LockInstanceID; } set { m_LockInstanceID = value; } }

		public int GraphUniqueID { get; set; }
		public bool InPlayMode { get; set; }

		/// <summary>
		/// Initializes the new EditorData instance.
		/// </summary>
		public void Initialize()
		{
			GraphEventHandler.RegisterEvent<IGraph>(GraphEventType.GraphSerialized, OnGraphSerialized);
		}

		/// <summary>
		/// The graph has been loaded.
		/// </summary>
		/// <param name="graph">The graph that was loaded.</param>
		public void GraphLoaded(IGraph graph)
		{
			GraphUniqueID = graph != null ? graph.UniqueID : 0;
			InPlayMode = Application.isPlaying;

			if (graph == null) {
				return;
			}

			m_GraphID = graph.GetHashCode();

			// Do not add anything to the history if the graph is loaded because the play mode has changed to ensure the nodes are still selected.
			#if UNITY_EDITOR
			if (EditorApplication.isPlayingOrWillChangePlaymode) {
				return;
			}
			#endif

			if (m_LoadHistory == null) {
				m_LoadHistory = new List<IGraph>();
			}
			var addGraph = true;
			if (m_LoadHistory != null && m_HistoryIndex < m_LoadHistory.Count && m_LoadHistory[m_HistoryIndex] == graph) {
				// Don't add to the history if the selected graph is being navigated.
				addGraph = false;
			}

			if (addGraph) {
				// If it is not the latest graph then remove all of the graphs after the selected index because the user is going down a separate path.
				if (m_HistoryIndex < m_LoadHistory.Count - 1) {
					m_LoadHistory.RemoveRange(m_HistoryIndex + 1, m_LoadHistory.Count - m_HistoryIndex - 1);
				}
				m_LoadHistory.Add(graph);
				m_HistoryIndex = m_LoadHistory.Count - 1;
			}
		}

		/// <summary>
		/// The graph has been serialized.
		/// </summary>
		/// <param name="graph">The graph that was serialized.</param>
		private void OnGraphSerialized(IGraph graph)
		{
			// Only the loaded graph's ids are kept; other windows serialize their own graphs.
			if (graph.GetHashCode() != m_GraphID) {
				return;
			}
			GraphUniqueID = graph.UniqueID;
			m_GraphID = graph.GetHashCode();
		}

		/// <summary>
		/// Determines whether the graph can be navigated forwards or backwards.
		/// </summary>
		/// <param name="next">Is the next graph relative to the current graph being determined?</param>
		/// <returns>True if the graph can be navigated.</returns>
		public bool CanNavigateGraphHistory(bool next)
		{
			if (m_LoadHistory == null) {
				return false;
			}
			if (next && m_HistoryIndex + 1 < m_LoadHistory.Count) {
				return true;
			} else if (!next && m_HistoryIndex - 1 >= 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the graph that was loaded before or after the currently loaded graph.
		/// </summary>
		/// <param name="next">Is the next graph relative to the current graph being selected?</param>
		/// <returns>The graph.</returns>
		public IGraph NavigateGraphHistory(bool next)
		{
			if (m_LoadHistory == null) {
				return null;
			}

			var newIndex = m_HistoryIndex + (next ? 1 : -1);
			if (newIndex < 0 || newIndex >= m_LoadHistory.Count) {
				return null;
			}
			m_HistoryIndex = newIndex;
			return m_LoadHistory[newIndex];
		}

		/// <summary>
		/// Adds the specified guid to the list of selected nodes.
		/// </summary>
		/// <param name="guid">The GUID to keep track of.</param>
		public void AddSelectedNode(Guid guid)
		{
			if (m_SelectedNodes == null) {
				m_SelectedNodes = new List<string>();
			}
			var guidString = guid.ToString();
			if (m_SelectedNodes.Contains(guidString)) {
				return;
			}
			m_SelectedNodes.Add(guidString);
		}

		/// <summary>
		/// Adds the specified guid to the list of selected transitions.
		/// </summary>
		/// <param name="outputNodeGuid">The output GUID of the transition.</param>
		/// <param name="inputNodeGuid">The input GUID of the transition.</param>
		public void AddSelectedTransition(Guid outputNodeGuid, Guid inputNodeGuid)
		{
			if (m_SelectedTransitions == null) {
				m_SelectedTransitions = new List<NodeTransition>();
			}


			var transition = new NodeTransition(outputNodeGuid.ToString(), inputNodeGuid.ToString());
			if (m_SelectedTransitions.Contains(transition)) {
				return;
			}
			m_SelectedTransitions.Add(transition);
		}

		/// <summary>
		/// Adds the specified guid to the list of selected node groups.
		/// </summary>
		/// <param name="guid">The GUID to keep track of.</param>
		public void AddSelectedNodeGroup(Guid guid)
		{
			if (m_SelectedNodeGroups == null) {
				m_SelectedNodeGroups = new List<string>();
			}
			var guidString = guid.ToString();
			if (m_SelectedNodeGroups.Contains(guidString)) {
				return;
			}
			m_SelectedNodeGroups.Add(guidString);
		}

		/// <summary>
		/// Removes the specified GUID to the list of selected nodes.
		/// </summary>
		/// <param name="guid">The GUID to remove.</param>
		/// <returns>True if the GUID was removed.</returns>
		public bool RemoveSelectedNode(Guid guid)
		{
			if (m_SelectedNodes == null) {
				return false;
			}
			return m_SelectedNodes.Remove(guid.ToString());
		}

		/// <summary>
		/// Removes the specified GUID to the transition list of selected nodes.
		/// </summary>
		/// <param name="outputNodeGuid">The output GUID of the transition to remove.</param>
		/// <param name="inputNodeGuid">The input GUID of the transition to remove.</param>
		/// <returns>True if the GUID was removed.</returns>
		public bool RemoveSelectedTransition(Guid outputNodeGuid, Guid inputNodeGuid)
		{
			if (m_SelectedTransitions == null) {
				return false;
			}
			var transition = new NodeTransition(outputNodeGuid.ToString(), inputNodeGuid.ToString());
			return m_SelectedTransitions.Remove(transition);
		}

		/// <summary>
		/// Removes the specified GUID to the list of selected node groups.
		/// </summary>
		/// <param name="guid">The GUID to remove.</param>
		/// <returns>True if the GUID was removed.</returns>
		public bool RemoveSelectedNodeGroup(Guid guid)
		{
			if (m_SelectedNodeGroups == null) {
				return false;
			}
			return m_SelectedNodeGroups.Remove(guid.ToString());
		}

		/// <summary>
		/// Clears the selected nodes and groups.
		/// </summary>
		public void ClearSelection()
		{
			if (m_SelectedNodes != null) {
				m_SelectedNodes.Clear();
			}
			if (m_SelectedTransitions != null) {
				m_SelectedTransitions.Clear();
			}
			if (m_SelectedNodeGroups != null) {
				m_SelectedNodeGroups.Clear();
			}
		}

		/// <summary>
		/// Returns the inspector data for the specified GUID.
		/// </summary>
		/// <param name="guid">The GUID of the node or element.</param>
		/// <returns>The inspector data.</returns>
		public int GetInspectorData(string guid)
		{
			if (m_InspectorDataByGuid == null && m_ElementInspectorGuid != null && m_ElementInspectorGuid.Count > 0) {
				m_InspectorDataByGuid = new Dictionary<string, int>();
				for (int i = 0; i < m_ElementInspectorGuid.Count; ++i) {
					m_InspectorDataByGuid.Add(m_ElementInspectorGuid[i], m_ElementInspectorData[i]);
				}
			}

			if (m_InspectorDataByGuid != null && m_InspectorDataByGuid.TryGetValue(guid, out var data)) {
				return data;
			}
			return -1;
		}

		/// <summary>
		/// Sets the inspector data for the specified GUID.
		/// </summary>
		/// <param name="guid">The GUID of the node or element.</param>
		/// <param name="data">The inspector data to set.</param>
		public void SetInspectorData(string guid, int data)
		{
			// Reads in the stored data first so that it is kept.
			GetInspectorData(guid);
			if (m_InspectorDataByGuid == null) {
				m_InspectorDataByGuid = new Dictionary<string, int>();
				m_ElementInspectorGuid = new List<string>();
				m_ElementInspectorData = new List<int>();
			}

			if (m_InspectorDataByGuid.ContainsKey(guid)) {
				m_InspectorDataByGuid[guid] = data;
				var index = m_ElementInspectorGuid.IndexOf(guid);
				m_ElementInspectorData[index] = data;
			} else {
				m_InspectorDataByGuid.Add(guid, data);
				m_ElementInspectorGuid.Add(guid);
				m_ElementInspectorData.Add(data);
			}
		}

		/// <summary>
		/// Closes the Editor Data instance.
		/// </summary>
		public void Close()
		{
			GraphEventHandler.UnregisterEvent<IGraph>(GraphEventType.GraphSerialized, OnGraphSerialized);
		}

		/// <summary>
		/// Serializable struct containing the Guid of the input and output node.
		/// </summary>
		[Serializable]
		public struct NodeTransition : IEquatable<NodeTransition>
		{
			[Tooltip("The Guid of the output node.")]
			public string OutputNodeGuid;
			[Tooltip("The Guid of the input node.")]
			public string InputNodeGuid;

			/// <summary>
			/// Initializes the Node Transition struct.
			/// </summary>
			/// <param name="outputGuid">The Guid of the output node.</param>
			/// <param name="inputGuid">The Guid of the input node.</param>
			public NodeTransition(string outputGuid, string inputGuid)
			{
				OutputNodeGuid = outputGuid;
				InputNodeGuid = inputGuid;
			}

			/// <summary>
			/// Determines if the transitions are equal by comparing the output and input node Guids.
			/// </summary>
			public bool Equals(NodeTransition other)
			{
				return OutputNodeGuid == other.OutputNodeGuid && InputNodeGuid == other.InputNodeGuid;
			}
		}
	}
}
