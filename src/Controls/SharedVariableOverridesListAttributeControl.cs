using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.UIElements.Controls.Attributes;
using Opsive.Shared.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Controls
{
    /// <summary>
    /// Control for the SharedVariableOverridesList Attribute.
    /// </summary>
    [ControlType(typeof(SharedVariableOverridesListAttribute))]
    public class SharedVariableOverridesListAttributeControl : AttributeControlBase
    {
        /// <summary>
        /// The list draws its own "Overridden Variables" header, so the inspector's field label
        /// would duplicate it.
        /// </summary>
        public override bool UseLabel => false;

        /// <summary>
        /// Replaces the control that would otherwise be drawn for the field's list type.
        /// </summary>
        public override bool OverrideTypeControl => true;

        /// <summary>
        /// Returns the control to the base inspector functionality attribtue.
        /// </summary>
        protected override VisualElement GetControl(AttributeControlInput input)
        {
            // Rejects any field that cannot be treated as a list of overrides; returning null
            // leaves the field without a control.
            if (!typeof(IList<SharedVariableOverride>).IsAssignableFrom(input.Field.FieldType)) {
                UnityEngine.Debug.LogError("Error: The SharedVariableOverridesList attribute can only be used on lists of SharedVariableOverride.");
                return null;
            }

            // Target is cast with "as", so a target that is not an ILogicNode gives the element a
            // null node.
            return new SharedVariableOverrideElement(GraphWindow.Instance, input.UnityObject, input.Target as ILogicNode, input.Field, input.Value);
        }

        /// <summary>
        /// The root Element for the overridden Variables list.
        /// </summary>
        public class SharedVariableOverrideElement : VisualElement
        {
            private DynamicReorderableList m_ReorderableList = null;
            private ILogicNode m_Node                        = null;
            private FieldInfo m_Field                        = null;

            /// <summary>
            /// SharedVariableOverrideElement constructor.
            /// </summary>
            public SharedVariableOverrideElement(GraphWindow graphWindow, Object unityObject, ILogicNode node, FieldInfo field, object value)
            {
                m_Node = node;
                m_Field = field;

                // The bind callback can run while the constructor is still building the list,
                // before m_ReorderableList is assigned, so it falls back to the original value.
                m_ReorderableList = new DynamicReorderableList(null, unityObject, value as IList,
                    (parent,index) => { 
                        // Add Element template.
                        parent.Add(new SharedVariableOverrideListElement(graphWindow, unityObject as IGraph, node, this, field));
                    }, 
                    (parent, index) =>{
                        // Bind Element to entry in the list.
                        var listElement = parent.ElementAt(0) as SharedVariableOverrideListElement;
                        // After construction the list's current ItemsSource is used, so binding
                        // follows any list passed to Refresh.
                        var list = m_ReorderableList == null ? value as IList : m_ReorderableList.ItemsSource;
                        listElement.BindToVariable(index, (SharedVariableOverride)list[index]);
                    },
                    (parent) => {
                        parent.Add(new Label("Overridden Variables"));
                    },
                    null,
                    null,
                    null,
                    null,
                    null
                );

                Add(m_ReorderableList);

                // Subscriptions are made on attach and removed on detach so a detached inspector
                // holds no graph event handler.
                RegisterCallback<AttachToPanelEvent>((c) =>
                {
                    m_ReorderableList.RegisterCallback<FocusOutEvent>(OnFocusOut);

                    GraphEventHandler.RegisterEvent<IGraph>(GraphEventType.GraphSerialized, OnGraphSerialized);
                });
                RegisterCallback<DetachFromPanelEvent>((c) =>
                {
                    m_ReorderableList.UnregisterCallback<FocusOutEvent>(OnFocusOut);

                    GraphEventHandler.UnregisterEvent<IGraph>(GraphEventType.GraphSerialized, OnGraphSerialized);

                    // Refreshing on detach leaves the list showing current data if the element is
                    // attached again.
                    Refresh();
                });
            }

            /// <summary>
            /// The focus is out so refresh the graph to pull up to date information.
            /// </summary>
            private void OnFocusOut(FocusOutEvent evt)
            {
                Refresh();
            }

            /// <summary>
            /// Re-initialize after the graph has been serialized to pull information.
            /// </summary>
            private void OnGraphSerialized(IGraph graph)
            {
                // The node's field is read again because serialization may have replaced the list
                // instance the view was built with.
                var list = m_Field.GetValue(m_Node) as IList;
                m_ReorderableList.Refresh(list);
            }

            /// <summary>
            /// Refreshes the variable dropdown to reflect the new list. 
            /// </summary>
            public void RefreshVariables(IList variables)
            {
                m_ReorderableList.Refresh(variables);
            }

            /// <summary>
            /// Call to refreshes the element list UI.
            /// </summary>
            public void Refresh()
            {
                m_ReorderableList.Refresh();
            }
        }


        /// <summary>
        /// Template for an overridden shared variable element.
        /// </summary>
        private class SharedVariableOverrideListElement : VisualElement
        {
            /// <summary>
            /// Each template element is reused by the reorderable list and rebound to a new index
            /// on each BindToVariable.
            /// </summary>
            private GraphWindow m_GraphWindow;
            private IGraph m_Graph;
            private ILogicNode m_Node;
            private SharedVariableOverrideElement m_ParentElement = null;
            private FieldInfo m_Field                             = null;
            private int m_Index                                   = 0;
   

            /// <summary>
            /// Initializes the SharedVariableOverrideListElement field values.
            /// </summary>
            public SharedVariableOverrideListElement(GraphWindow graphWindow, IGraph graph, ILogicNode node, SharedVariableOverrideElement parentElement, FieldInfo field)
            {
                m_GraphWindow = graphWindow;
                m_Graph = graph;
                m_Node = node;
                m_ParentElement = parentElement;
                m_Field = field;
            }

            /// <summary>
            /// Initializes the Text and Variable Value fields for the specific index.
            /// </summary>
            public void BindToVariable(int index, SharedVariableOverride value)
            {
                // Initialization.
                Clear();

                // The change callback writes back at m_Index, so the index must be set before any
                // edit can fire.
                m_Index = index;

                // Bind the value to an override.
                FieldInspectorView.AddFields(m_Graph as Object, value, MemberVisibility.Public, this, (v) =>
                {
                    var overrideValue = (SharedVariableOverride)v;
                    // A new override starts as a fresh instance of the source variable's type with
                    // shared scope, so it matches the source's type.
                    if(overrideValue.Override == null)
                    {
                        var overrideVariable = System.Activator.CreateInstance(overrideValue.Source.GetType()) as SharedVariable;
                        overrideVariable.Scope = SharedVariable.SharingScope.Shared;
                        overrideValue.Override = overrideVariable;
                    }
                    // The whole list is fetched, patched and set back so the field is updated even
                    // when it holds a copied list.
                    var list  = m_Field.GetValue(m_Node) as IList;
                    list[m_Index] = overrideValue;
                    m_Field.SetValue(m_Node, list);

                    // Always serialize the graph to ensure that the patched changes will be reflected in the editor.
                    m_GraphWindow.SerializeGraph(false, false);
                }, null, null, false, null, LabelControl.WidthAdjustment.Default, null, value);
            }
        }
    }
}
