using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Utility;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.UIElements.Controls.Attributes;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Controls
{
    /// <summary>
    /// Attribute control for the InspectNode attribute. Inspect the node at edit time.
    /// </summary>
    [ControlType(typeof(InspectNodeAttribute))]
    public class InspectNodeAttributeControl : AttributeControlBase
    {
        /// <summary>
        /// Does the control attribute override the default type control?
        /// </summary>
        public override bool OverrideTypeControl { get => true; }

        /// <summary>
        /// Does the control use the label?
        /// </summary>
        public override bool UseLabel { get => false; }

        /// <summary>
        /// Returns the attribute control which will represent the value.
        /// </summary>
        /// <param name="input">Container for all of the AttributeControl data.</param>
        /// <returns>The represented value.</returns>
        protected override VisualElement GetControl(AttributeControlInput input)
        {
            // Returns a custom element because this attribute replaces the default type control.
            return new InspectNodeElement(input.UnityObject, input.Target, input.Field, input.Value, input.Container, input.OnChangeEvent);
        }

        /// <summary>
        /// Simple UI element which exposes the InspectNode fields.
        /// </summary>
        private class InspectNodeElement : VisualElement
        {
            private UnityEngine.Object m_UnityObject;
            private object m_Value;
            private Func<object, bool> m_OnChangeEvent;
            private VisualElement m_Container;
            private FilterWindowPopupField m_PopupField;

            /// <summary>
            /// InspectNodeElement constructor.
            /// </summary>
            /// <param name="unityObject">The object that the inspector data belongs to.</param>
            /// <param name="target">The target of the InspectNode object.</param>
            /// <param name="field">The field that is being inspected.</param>
            /// <param name="value">The object that is being inspected.</param>
            /// <param name="container">The element that contains the field.</param>
            /// <param name="onChangeEvent">A delegate to invoke when a value has been changed on the object.</param>
            public InspectNodeElement(UnityEngine.Object unityObject, object target, FieldInfo field, object value, VisualElement container, Func<object, bool> onChangeEvent)
            {
                m_UnityObject = unityObject;
                m_Value = value;
                m_OnChangeEvent = onChangeEvent;

                // An options field for each type.
                m_PopupField = new FilterWindowPopupField(new List<string> { value == null ? "Select" : value.ToString() }, field.FieldType, FilterWindow.FilterType.IgnoreName, "Select Node",
                                                            false, value, SelectNode, null);
                // The inherited tooltip lookup lets attributes declared on base fields still
                // supply help text.
                var tooltip = field.GetCustomAttribute<TooltipAttribute>(true);
                Add(new LabelControl(ObjectNames.NicifyVariableName(field.Name), tooltip?.tooltip, m_PopupField));
                m_Container = new VisualElement();
                Add(m_Container);

                // Draws the initial value's fields; without this the container stays empty until a
                // node is picked.
                ShowSelectedNodeFields();
            }

            /// <summary>
            /// Invoked when a node is selected.
            /// </summary>
            /// <param name="type">The node that was selected.</param>
            private void SelectNode(object type)
            {
                // A null type means the selection was cleared, so the value and its fields are
                // removed.
                if (type == null) {
                    m_Value = null;
                    m_PopupField.SetValueWithoutNotify("Select");
                } else {
                    // The chosen type must have a parameterless constructor; a fresh instance
                    // replaces the old value and drops its settings.
                    m_Value = Activator.CreateInstance((Type)type);
                    m_PopupField.SetValueWithoutNotify(m_Value.ToString());
                    if (m_Value is ILogicNode) {
                        (m_Value as ILogicNode).Reset();
                    }
                }
                // The change is reported before the fields are rebuilt so the owner stores the new
                // instance first.
                m_OnChangeEvent(m_Value);
                ShowSelectedNodeFields();
            }

            /// <summary>
            /// Shows the selected node fields.
            /// </summary>
            private void ShowSelectedNodeFields()
            {
                // Old fields are cleared every time so an earlier node's controls never remain.
                m_Container.Clear();
                if (m_Value == null) {
                    return;
                }

                // Any edit to a nested field reports the whole node value, not just the edited
                // member.
                FieldInspectorView.AddFields(m_UnityObject, m_Value, Shared.Utility.MemberVisibility.Public, m_Container, obj => { m_OnChangeEvent(m_Value); });
            }
        }
    }
}
