// Replacement for part of the maker's shared library: a popup-looking field that opens a filter window to pick a type or a property.
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Opsive.Shared.Editor.UIElements.Controls
{
    /// <summary>
    /// A popup field whose click opens a FilterWindow: the types assignable to the field's type or, for FilterType.Property, the
    /// properties of PropertiesObject of the field's type. Picking an entry remembers it as SelectedObject and calls the
    /// selection callback, which sets the shown value.
    /// </summary>
    public class FilterWindowPopupField : PopupField<string>
    {
        private readonly Type m_Type;
        private readonly FilterWindow.FilterType m_FilterType;
        private readonly string m_Title;
        private readonly bool m_AllowNull;
        private readonly Action<object> m_OnSelection;

        /// <summary>
        /// The object last picked (a Type, a PropertyInfo or null).
        /// </summary>
        public object SelectedObject { get; set; }

        /// <summary>
        /// The object whose properties are listed (FilterType.Property).
        /// </summary>
        public Object PropertiesObject { get; set; }

        /// <summary>
        /// FilterWindowPopupField constructor.
        /// </summary>
        /// <param name="choices">The choices; the first is shown.</param>
        /// <param name="type">The type the listed types are assignable to, or the type of the listed properties.</param>
        /// <param name="filterType">How the filter window lists the entries.</param>
        /// <param name="title">The filter window's title.</param>
        /// <param name="allowNull">Should the filter window offer a "(none)" entry?</param>
        /// <param name="selectedObject">The object currently selected.</param>
        /// <param name="onSelection">Called with the picked object (null for "(none)").</param>
        /// <param name="propertiesObject">The object whose properties are listed.</param>
        public FilterWindowPopupField(List<string> choices, Type type, FilterWindow.FilterType filterType, string title, bool allowNull, object selectedObject,
                                      Action<object> onSelection, Object propertiesObject) : base(choices, 0)
        {
            m_Type = type;
            m_FilterType = filterType;
            m_Title = title;
            m_AllowNull = allowNull;
            m_OnSelection = onSelection;
            SelectedObject = selectedObject;
            PropertiesObject = propertiesObject;
            RegisterCallback<MouseDownEvent>(OnMouseDown);
        }

        /// <summary>
        /// A left click opens the filter window below the field.
        /// </summary>
        private void OnMouseDown(MouseDownEvent evt)
        {
            if (evt.button != 0 || !enabledInHierarchy) {
                return;
            }
            evt.StopPropagation();
            var position = new UnityEngine.Vector2(worldBound.x, worldBound.yMax);
            if (m_FilterType == FilterWindow.FilterType.Property) {
                FilterWindow.ShowPropertyWindow(position, m_Type, m_Title, m_AllowNull, SelectedObject, PropertiesObject, OnSelection);
            } else {
                FilterWindow.ShowFilterWindow(null, new SearchWindowContext(position), new Type[] { m_Type }, m_FilterType, m_Title, m_AllowNull, SelectedObject,
                                              (obj, baseType, windowPosition) => OnSelection(obj));
            }
        }

        /// <summary>
        /// Remembers the picked object and calls the selection callback.
        /// </summary>
        private void OnSelection(object obj)
        {
            SelectedObject = obj;
            m_OnSelection?.Invoke(obj);
        }
    }
}
