namespace Opsive.GraphDesigner.Editor
{
    using Opsive.GraphDesigner.Editor.Events;
    using Opsive.Shared.Editor.UIElements.Controls;
    using System.Reflection;
    using UnityEditor;
    using UnityEditor.UIElements;
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// Represents a provider of graph designer settings for the UI Toolkit based Project Settings window.
    /// </summary>
    public abstract class GraphDesignerSettingsProvider : SettingsProvider
    {
        /// <summary>
        /// Used as the text of the top heading on the page.
        /// </summary>
        protected abstract string Name { get; }

        /// <summary>
        /// Constructor for GraphDesignerSettingsProvider.
        /// </summary>
        /// <param name="path">The path to where the settings are shown.</param>
        /// <param name="scope">SettingsScope.Project shows in ProjectSettings, SettingsScope.User shows in UserSettings.</param>
        public GraphDesignerSettingsProvider(string path, SettingsScope scope = SettingsScope.User) : base(path, scope)
        {
        }

        /// <summary>
        /// Draws the graph settings.
        /// </summary>
        /// <param name="provider">The settings provider.</param>
        /// <param name="settings">The graph settings.</param>
        /// <param name="container">The container to draw within.</param>
        protected static void DrawSettings(GraphDesignerSettingsProvider provider, GraphSettings settings, VisualElement container)
        {
            var scrollView = new ScrollView();
            scrollView.style.paddingLeft = 6;
            scrollView.style.paddingTop = 3;
            container.Add(scrollView);

            var header = AddHeader(provider.Name, 20, scrollView);
            header.style.marginBottom = 10;
            AddToggle(settings, "m_ShowHierarchyIcon", scrollView);
            AddToggle(settings, "m_CheckForErrors", scrollView);
            AddToggle(settings, "m_AutoSavePrefab", scrollView);

            header = AddHeader("Graph", 14, scrollView);
            header.style.marginTop = 6;
            AddToggle(settings, "m_MouseWheelScrollsGraph", scrollView);
            AddFloatField(settings, "m_GridLineSpacing", scrollView);
            AddSlider(settings, "m_GridLineTransparency", 0, 1, scrollView);

            header = AddHeader("Nodes", 14, scrollView);
            header.style.marginTop = 6;
            AddToggle(settings, "m_ShowNodeIcon", scrollView);
            AddToggle(settings, "m_ShowNodeDescription", scrollView);
            AddToggle(settings, "m_SnapToGrid", scrollView);
            // The debug info toggle is only shown when this editor preference is set; the setting
            // keeps its stored value when hidden.
            if (EditorPrefs.GetBool("Opsive.GraphDesigner.ShowNodeInfo")) {
                AddToggle(settings, "m_ShowNodeDebugInfo", scrollView);
            }
            AddColorField(settings, "m_DefaultGizmosColor", scrollView);
        }

        /// <summary>
        /// Adds the specified label to the container.
        /// </summary>
        /// <param name="text">The text of the label.</param>
        /// <param name="fontSize">The font size of the label.</param>
        /// <param name="container">The container to add the label to.</param>
        private static Label AddHeader(string text, float fontSize, VisualElement container)
        {
            var header = new Label(text);
            header.style.fontSize = fontSize;
            header.style.unityFontStyleAndWeight = FontStyle.Bold;
            container.Add(header);
            return header;
        }

        /// <summary>
        /// Returns the field at the specified name.
        /// </summary>
        /// <param name="settings">The graph settings.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <returns>The matching field. Null if not found.</returns>
        private static System.Reflection.FieldInfo GetField(GraphSettings settings, string fieldName)
        {
            var field = settings.GetType().GetField(fieldName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
            if (field == null) {
                // Private fields are not returned for a base type even with FlattenHierarchy, so a
                // field declared on the direct base class is looked up there explicitly. Only one
                // level up is searched; a field declared deeper returns null and its control is
                // skipped.
                field = settings.GetType().BaseType.GetField(fieldName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
            }
            return field;
        }

        /// <summary>
        /// Adds the specified toggle field.
        /// </summary>
        /// <param name="settings">The graph settings.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="container">The container to add the label to.</param>
        private static void AddToggle(GraphSettings settings, string fieldName, VisualElement container)
        {
            var field = GetField(settings, fieldName);
            if (field == null) {
                return;
            }
            // The cast assumes the named field is a bool; a field of another type throws here
            // instead of being skipped.
            var settingValue = (bool)field.GetValue(settings);
            var toggle = new Toggle() { value = settingValue };
            toggle.RegisterValueChangedCallback(evt => {
                field.SetValue(settings, evt.newValue);
                // Marks the asset as modified so the editor saves the change; the event lets open
                // graph views react to it.
                EditorUtility.SetDirty(settings);
                GraphEventHandler.Invoke(GraphEventType.SettingsChanged);
            });

            var tooltipAttribute = field.GetCustomAttribute<TooltipAttribute>(false);
            // The label comes from the field name, e.g. "m_SnapToGrid" becomes "Snap To Grid". The
            // tooltip is empty when the field has no Tooltip attribute.
            var labelControl = new LabelControl(ObjectNames.NicifyVariableName(field.Name), tooltipAttribute != null ? tooltipAttribute.tooltip : string.Empty, toggle);
            // Stops each row from stretching to fill the scroll view height.
            labelControl.style.flexGrow = 0;
            container.Add(labelControl);
        }

        /// <summary>
        /// Adds the specified float field.
        /// </summary>
        /// <param name="settings">The graph settings.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="container">The container to add the label to.</param>
        private static void AddFloatField(GraphSettings settings, string fieldName, VisualElement container)
        {
            var field = GetField(settings, fieldName);
            if (field == null) {
                return;
            }
            // The cast assumes the named field is a float; a field of another type throws here.
            var settingValue = (float)field.GetValue(settings);
            var floatField = new FloatField() { value = settingValue };
            floatField.RegisterValueChangedCallback(evt => {
                field.SetValue(settings, evt.newValue);
                EditorUtility.SetDirty(settings);
                GraphEventHandler.Invoke(GraphEventType.SettingsChanged);
            });

            var tooltipAttribute = field.GetCustomAttribute<TooltipAttribute>(false);
            var labelControl = new LabelControl(ObjectNames.NicifyVariableName(field.Name), tooltipAttribute != null ? tooltipAttribute.tooltip : string.Empty, floatField);
            labelControl.style.flexGrow = 0;
            container.Add(labelControl);
        }

        /// <summary>
        /// Adds the specified slider field.
        /// </summary>
        /// <param name="settings">The graph settings.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="lowValue">The minimum value of the slider.</param>
        /// <param name="highValue">The maximum value of the slider.</param>
        /// <param name="container">The container to add the label to.</param>
        private static void AddSlider(GraphSettings settings, string fieldName, float lowValue, float highValue, VisualElement container)
        {
            var field = GetField(settings, fieldName);
            if (field == null) {
                return;
            }
            var settingValue = (float)field.GetValue(settings);

            // The slider and the number field share one row so both show the same value next to
            // each other.
            var root = new VisualElement();
            root.style.flexDirection = FlexDirection.Row;
            root.style.flexGrow = 1;

            var slider = new Slider() { lowValue = lowValue, highValue = highValue, value = settingValue };
            slider.style.flexGrow = 1;
            slider.style.marginRight = 5;
            var floatField = new FloatField() { value = settingValue };
            // A fixed width keeps the number field small while the slider takes the remaining
            // space.
            floatField.style.width = 50;
            slider.RegisterValueChangedCallback(evt => {
                // Keeps the number field in step with the slider. That assignment raises the
                // number field callback, which clamps the value and sets the slider back to the
                // same value, so the change stops there.
                floatField.value = evt.newValue;
                field.SetValue(settings, evt.newValue);
                EditorUtility.SetDirty(settings);
                GraphEventHandler.Invoke(GraphEventType.SettingsChanged);
            });
            floatField.RegisterValueChangedCallback(evt => {
                // Typed values outside the range are clamped, e.g. 1.7 with a range of 0 to 1
                // becomes 1, and the clamped value is what gets stored.
                var value = Mathf.Clamp(evt.newValue, lowValue, highValue);
                // The field is only rewritten when clamping changed the value, so an in-range
                // entry does not reset the text being edited.
                if (value != evt.newValue) {
                    floatField.value = value;
                }
                // Setting the slider raises its own callback, which writes the same value again
                // and invokes the settings changed event a second time.
                slider.value = value;
                field.SetValue(settings, value);
                EditorUtility.SetDirty(settings);
                GraphEventHandler.Invoke(GraphEventType.SettingsChanged);
            });

            root.Add(slider);
            root.Add(floatField);
            var tooltipAttribute = field.GetCustomAttribute<TooltipAttribute>(false);
            var labelControl = new LabelControl(ObjectNames.NicifyVariableName(field.Name), tooltipAttribute != null ? tooltipAttribute.tooltip : string.Empty, root);
            labelControl.style.flexGrow = 0;
            container.Add(labelControl);
        }

        /// <summary>
        /// Adds the specified color field.
        /// </summary>
        /// <param name="settings">The graph settings.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="container">The container to add the label to.</param>
        private static void AddColorField(GraphSettings settings, string fieldName, VisualElement container)
        {
            var field = GetField(settings, fieldName);
            if (field == null) {
                return;
            }
            // The cast assumes the named field is a Color; a field of another type throws here.
            var settingValue = (Color)field.GetValue(settings);
            var colorField = new ColorField() { value = settingValue };
            colorField.RegisterValueChangedCallback(evt => {
                field.SetValue(settings, evt.newValue);
                EditorUtility.SetDirty(settings);
                GraphEventHandler.Invoke(GraphEventType.SettingsChanged);
            });

            var tooltipAttribute = field.GetCustomAttribute<TooltipAttribute>(false);
            var labelControl = new LabelControl(ObjectNames.NicifyVariableName(field.Name), tooltipAttribute != null ? tooltipAttribute.tooltip : string.Empty, colorField);
            labelControl.style.flexGrow = 0;
            container.Add(labelControl);
        }
    }
}
