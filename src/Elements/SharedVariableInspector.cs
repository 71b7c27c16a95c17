/*
 * Shows the graph window's shared variables under four scope tabs and passes the chosen tab to a
 * SharedVariablesElement as a sharing scope. The chosen tab index is read from and written to the
 * window's EditorData. When the panel is built, and on each selection change, tab availability is
 * checked against the graph's parent: a ScriptableObject parent disables the GameObject and Scene
 * tabs, and a prefab parent disables the Scene tab. If the current tab becomes unavailable, the
 * Graph tab is selected.
 */
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using System;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
    public class SharedVariableInspector : PanelInspector
    {
        /// <summary>
        /// Holds the tab index from 0 to 3, not the SharingScope value. Convert it with the offset
        /// in the toolbar callback.
        /// </summary>
        private int m_Scope;
        private SharedVariablesElement m_SharedVariablesElement;
        private TabToolbar m_ScopeToolbar;

        public SharedVariableInspector (GraphWindow graphWindow) : base (graphWindow)
        {
            m_GraphWindow.OnSelectionChange += OnSelectionChange;

            if (m_GraphWindow.EditorData != null) {
                m_Scope = m_GraphWindow.EditorData.SelectedSharedVariableTab;
            }

            m_ScopeToolbar = new TabToolbar (new string[] { "Graph", "GameObject", "Scene", "Project" }, m_Scope,
                (int selection) => {
                    m_Scope = selection;
                    if (m_GraphWindow.EditorData != null) {
                        m_GraphWindow.EditorData.SelectedSharedVariableTab = m_Scope;
                    }
                    // Tab index 0..3 maps to SharingScope by adding 2, so tab 0 (Graph) is scope
                    // value 2 and tab 3 (Project) is 5. While the constructor runs the element does
                    // not exist yet and starts with m_Scope instead.
                    if (m_SharedVariablesElement != null) {
                        m_SharedVariablesElement.Scope = (SharedVariable.SharingScope)(m_Scope + 2);
                    }
                }, true);

            Add(m_ScopeToolbar);

            m_ScopeToolbar.Query<ToolbarButton>().ForEach((ToolbarButton toolbarButton) => {
                toolbarButton.style.borderTopWidth = 0;
            });

            // This runs before the element exists, and the callback's null check covers that. The
            // element is then built from whatever m_Scope holds.
            ValidateAndApplyScopeRestrictions();

            m_SharedVariablesElement = new SharedVariablesElement(graphWindow, 
                graphWindow.Graph as ISharedVariableContainer, (SharedVariable.SharingScope)(m_Scope + 2));
            Add(m_SharedVariablesElement);
        }

        public override string GetPanelName() { return "Shared Variables"; }

        public void Refresh()
        {
            m_SharedVariablesElement.Refresh (true);
        }

        public void ClearGraphVariables()
        {
            m_SharedVariablesElement.ClearGraphVariables ();
        }

        /// <summary>
        /// Tab 1 is GameObject and tab 2 is Scene. For example, with a prefab parent and m_Scope of
        /// 2, Scene is disabled and the selection moves to tab 0 (Graph).
        /// </summary>
        private void ValidateAndApplyScopeRestrictions()
        {
            // When there is no graph or no parent, the buttons keep whatever enabled state they
            // had before.
            if (m_GraphWindow.Graph == null || m_ScopeToolbar == null) {
                return;
            }

            var parent = m_GraphWindow.Graph.Parent;
            if (parent == null) {
                return;
            }

            bool selectGraph = false;
            if (parent is ScriptableObject) {
                m_ScopeToolbar.EnableButton (1, false);
                m_ScopeToolbar.EnableButton (2, false);

                if (m_Scope == 1 || m_Scope == 2) {
                    selectGraph = true;
                }
            } else if (PrefabUtility.IsPartOfAnyPrefab (parent)) {
                m_ScopeToolbar.EnableButton (2, false);
                m_ScopeToolbar.EnableButton (1, true);

                if (m_Scope == 2) {
                    selectGraph = true;
                }
            } else {
                m_ScopeToolbar.EnableButton (1, true);
                m_ScopeToolbar.EnableButton (2, true);
            }

            if (selectGraph) {
                m_ScopeToolbar.Selected = 0;
            }
        }

        private void OnSelectionChange (UnityEngine.Object selection)
        {
            // Restrictions are applied before the element updates, so any tab reset happens first.
            ValidateAndApplyScopeRestrictions ();
            m_SharedVariablesElement.UpdateSelection ();
        }

        /// <summary>
        /// Detaches the selection handler that the constructor attached.
        /// </summary>
        ~SharedVariableInspector()
        {
            m_GraphWindow.OnSelectionChange -= OnSelectionChange;
        }
    }
}
