// The host's view of a panel: finds elements by what the user sees and prints the visual tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Example.Host
{
    /// <summary>
    /// Finds elements of a panel by what the user sees, and prints a panel's visual tree.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Finds the element a target names: "x,y" is a point of the panel; otherwise the target matches an element's
        /// name, its text or its type name, searched front to back ("Name#2" is the second match, "Name+dx,dy" a point
        /// off its centre). Returns the point to act at.
        /// </summary>
        public static bool TryFind(HostPanel panel, string target, out VisualElement element, out Vector2 point, out string error)
        {
            element = null;
            point = Vector2.zero;
            error = null;
            if (TryParsePoint(target, out point)) {
                element = panel.Pick(point);
                return true;
            }
            var offset = Vector2.zero;
            var plus = target.LastIndexOf('+');
            if (plus > 0 && TryParsePoint(target.Substring(plus + 1), out offset)) {
                target = target.Substring(0, plus);
            }
            var nth = 1;
            var hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out var number)) {
                nth = number;
                target = target.Substring(0, hash);
            }
            var matches = new List<VisualElement>();
            Collect(panel.visualTree, target, matches);
            if (matches.Count < nth) {
                error = matches.Count == 0 ? "Nothing shown matches '" + target + "'." : "Only " + matches.Count + " elements match '" + target + "'.";
                return false;
            }
            element = matches[nth - 1];
            point = HostInput.Center(element) + offset;
            return true;
        }

        private static void Collect(VisualElement element, string target, List<VisualElement> matches)
        {
            if (!IsShown(element)) {
                return;
            }
            if (element.name == target || (element is TextElement text && text.text == target) || element.GetType().Name == target ||
                (element is Image image && image.image != null && image.image.name == target)) {
                matches.Add(element);
            }
            for (int i = 0; i < element.hierarchy.childCount; ++i) {
                Collect(element.hierarchy[i], target, matches);
            }
        }

        public static bool IsShown(VisualElement element)
        {
            return element.resolvedStyle.display != DisplayStyle.None;
        }

        public static bool TryParsePoint(string text, out Vector2 point)
        {
            point = Vector2.zero;
            var parts = text.Split(',');
            if (parts.Length != 2 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ||
                !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)) {
                return false;
            }
            point = new Vector2(x, y);
            return true;
        }

        /// <summary>
        /// Prints the element and the shown elements below it: type, name, text or value, rect.
        /// </summary>
        public static void Print(TextWriter output, VisualElement element, int depth = 0)
        {
            var line = new string(' ', depth * 2) + element.GetType().Name;
            if (!string.IsNullOrEmpty(element.name)) {
                line += " #" + element.name;
            }
            var text = Describe(element);
            if (text != null) {
                line += " \"" + text + "\"";
            }
            var rect = element.worldBound;
            line += string.Format(CultureInfo.InvariantCulture, " ({0:0.#},{1:0.#} {2:0.#}x{3:0.#})", rect.x, rect.y, rect.width, rect.height);
            if (!element.enabledInHierarchy) {
                line += " disabled";
            }
            if (element.ClassListContains("selected")) {
                line += " selected";
            }
            output.WriteLine(line);
            for (int i = 0; i < element.hierarchy.childCount; ++i) {
                var child = element.hierarchy[i];
                if (IsShown(child)) {
                    Print(output, child, depth + 1);
                }
            }
        }

        /// <summary>
        /// The text of a text element, or the value of a field.
        /// </summary>
        public static string Describe(VisualElement element)
        {
            if (element is TextElement textElement && !string.IsNullOrEmpty(textElement.text)) {
                return textElement.text;
            }
            if (element is Image image && image.image != null) {
                return image.image.name + (image.tintColor != Color.white ? " tinted" : string.Empty);
            }
            var valueProperty = element.GetType().GetProperty("value", BindingFlags.Public | BindingFlags.Instance);
            if (valueProperty != null && valueProperty.GetIndexParameters().Length == 0 && !(element is TextElement)) {
                var value = valueProperty.GetValue(element);
                return value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// The element itself or the first element below it that has the public method.
        /// </summary>
        public static (VisualElement, MethodInfo) FindMethod(VisualElement element, string method, Type parameter)
        {
            var info = element.GetType().GetMethod(method, new Type[] { parameter });
            if (info != null) {
                return (element, info);
            }
            for (int i = 0; i < element.hierarchy.childCount; ++i) {
                var found = FindMethod(element.hierarchy[i], method, parameter);
                if (found.Item1 != null) {
                    return found;
                }
            }
            return (null, null);
        }

        /// <summary>
        /// The element itself or its nearest ancestor of the type.
        /// </summary>
        public static T Up<T>(VisualElement element) where T : class
        {
            for (; element != null; element = element.hierarchy.parent) {
                if (element is T found) {
                    return found;
                }
            }
            return null;
        }
    }
}
