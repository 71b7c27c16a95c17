using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
	/// <summary>
	/// Derivied from the base type which can be added to a Panel.
	/// </summary>
	public abstract class PanelInspector : VisualElement
	{
		protected GraphWindow m_GraphWindow;

		/// <summary>
		/// Initializes the inspector with default values.
		/// </summary>
		/// <param name="graphWindow">A reference to the graph used in the editor.</param>
		public PanelInspector(GraphWindow graphWindow)
		{
			m_GraphWindow = graphWindow;

			// Every inspector gets this class so the panel stylesheet can style it.
			AddToClassList("panel-inspector");
		}

		/// <summary>
		/// Returns the display name for the panel.
		/// </summary>
		public abstract string GetPanelName();
	}
}
