using Opsive.Shared.Utility;
using System;
using System.Reflection;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// A variable whose value is a public instance property of a Unity object. The binding is "[type full name]/[property
    /// name]"; while it is empty or does not resolve, the variable keeps its own value.
    /// </summary>
    [Serializable]
    public class SharedVariableBinding<T> : SharedVariable<T>
    {
        [Tooltip("The object that has the bound property.")]
        [SerializeField] private UnityEngine.Object m_Object;
        [Tooltip("The bound property: the full name of its type and its name, separated by a slash.")]
        [SerializeField] private string m_Binding;

        [NonSerialized] private string m_ResolvedBinding;
        [NonSerialized] private PropertyInfo m_Property;

        /// <summary>
        /// The bound property as "[type full name]/[property name]" (empty when unbound).
        /// </summary>
        public string Binding => m_Binding;

        /// <summary>
        /// The value of the bound property, or the variable's own value when the variable is not bound.
        /// </summary>
        public override T Value
        {
            get {
                var property = GetBoundProperty(out var target);
                return property != null ? (T)property.GetValue(target) : m_Value;
            }
            set {
                var property = GetBoundProperty(out var target);
                if (property != null && property.CanWrite) {
                    property.SetValue(target, value);
                } else {
                    m_Value = value;
                }
                NotifyValueChange();
            }
        }

        /// <summary>
        /// Returns the bound property if the binding names a property of type T, and the object that has it: the bound
        /// object itself, or its GameObject or a component of that GameObject when the property belongs to one of those.
        /// </summary>
        private PropertyInfo GetBoundProperty(out object target)
        {
            target = null;
            if (m_ResolvedBinding != m_Binding) {
                m_ResolvedBinding = m_Binding;
                m_Property = null;
                var separator = string.IsNullOrEmpty(m_Binding) ? -1 : m_Binding.LastIndexOf('/');
                if (separator > 0) {
                    var type = TypeUtility.GetType(m_Binding.Substring(0, separator));
                    var property = type?.GetProperty(m_Binding.Substring(separator + 1), BindingFlags.Public | BindingFlags.Instance);
                    if (property != null && property.PropertyType == typeof(T) && property.CanRead && property.GetIndexParameters().Length == 0) {
                        m_Property = property;
                    }
                }
            }
            if (m_Property == null || m_Object == null) {
                return null;
            }
            var boundType = m_Property.ReflectedType;
            if (boundType.IsInstanceOfType(m_Object)) {
                target = m_Object;
            } else {
                var gameObject = m_Object is Component component ? component.gameObject : m_Object as GameObject;
                if (gameObject != null && boundType == typeof(GameObject)) {
                    target = gameObject;
                } else if (gameObject != null && typeof(Component).IsAssignableFrom(boundType)) {
                    var boundComponent = gameObject.GetComponent(boundType);
                    target = boundComponent == null ? null : boundComponent;
                }
            }
            return target == null ? null : m_Property;
        }
    }
}
