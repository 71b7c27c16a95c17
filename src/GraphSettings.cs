/*
 * Stores editor settings as serialized fields on an abstract ScriptableObject, and exposes each
 * one through a read-write property. Two getters bound the stored value when it is read rather
 * than when it is written. Grid line spacing is clamped between 1 and 10000, and transparency
 * between 0 and 1. Out-of-range serialized data is therefore kept as written, but the properties
 * never return it.
 */
using UnityEngine;
using UnityEditor;

namespace Opsive.GraphDesigner.Editor
{
	/// <summary>
	/// Contains user settings about the GUI.
	/// </summary>
	public abstract class GraphSettings : ScriptableObject
	{
		/// <summary>
		/// Upper bound applied by the GridLineSpacing getter; the lower bound of 1 is written
		/// inline there.
		/// </summary>
		private const float c_MaxGridLineSpacing = 10000;

		[Tooltip("Should the asset icon be shown in the hierarchy window?")]
        [SerializeField] private bool m_ShowHierarchyIcon = true;
		[Tooltip("Should the graph be checked for errors?")]
		[SerializeField] private bool m_CheckForErrors = true;
		[Tooltip("Should the prefab be automatically saved?")]
		[SerializeField] private bool m_AutoSavePrefab = false;
		[Tooltip("Should the mouse wheel scroll the graph?")]
		[SerializeField] private bool m_MouseWheelScrollsGraph;
		[Tooltip("The distance between each grid line.")]
		[SerializeField] private float m_GridLineSpacing = 10;
		/// <summary>
		/// Values outside 0..1 survive serialization; only a read through the property clamps them.
		/// </summary>
		[Tooltip("The value to multiply the grid alpha color by.")]
		[SerializeField] private float m_GridLineTransparency = 1.0f;

		[Tooltip("Should the node icon be shown in the editor?")]
		[SerializeField] private bool m_ShowNodeIcon = true;
		[Tooltip("Should the node description be shown in the editor?")]
		[SerializeField] private bool m_ShowNodeDescription = true;
		[Tooltip("Should the nodes snap to the grid?")]
		[SerializeField] private bool m_SnapToGrid = true;
		[Tooltip("Should the node debug info be shown?")]
		[SerializeField] private bool m_ShowNodeDebugInfo;
		[Tooltip("The default color used for gizmos in the scene view.")]
		[SerializeField] private Color m_DefaultGizmosColor = new Color(0, 1, 0, 0.6f);

		public bool ShowHierarchyIcon { get => m_ShowHierarchyIcon; set => m_ShowHierarchyIcon = value; }
		public bool CheckForErrors { get => m_CheckForErrors; set => m_CheckForErrors = value; }
		public bool AutoSavePrefab { get => m_AutoSavePrefab; set => m_AutoSavePrefab = value; }
		public bool MouseWheelScrollsGraph { get => m_MouseWheelScrollsGraph; set => m_MouseWheelScrollsGraph = value; }
		/// <summary>
		/// The setter stores any value unchecked and the getter clamps it, so a stored 0.5 reads
		/// back as 1 and 20000 reads back as 10000.
		/// </summary>
		public float GridLineSpacing { get => Mathf.Clamp(m_GridLineSpacing, 1, c_MaxGridLineSpacing); set => m_GridLineSpacing = value; }
		/// <summary>
		/// Clamp01 bounds the value as it is read, so a stored 1.5 reads as 1 and -0.2 reads as 0.
		/// </summary>
		public float GridLineTransparency { get => Mathf.Clamp01(m_GridLineTransparency); set => m_GridLineTransparency = value; }

		public bool ShowNodeIcon { get => m_ShowNodeIcon; set => m_ShowNodeIcon = value; }
        public bool ShowNodeDescription { get => m_ShowNodeDescription; set => m_ShowNodeDescription = value; }
		public bool SnapToGrid { get => m_SnapToGrid; set => m_SnapToGrid = value; }
		public bool ShowNodeDebugInfo { get => m_ShowNodeDebugInfo; set => m_ShowNodeDebugInfo = value; }
		public Color DefaultGizmosColor { get => m_DefaultGizmosColor; set => m_DefaultGizmosColor = value; }
    }
}
