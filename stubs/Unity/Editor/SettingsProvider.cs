// Stand-in for the Unity editor: settings pages. Providers come from [SettingsProvider] factory methods; the host opens one into an element.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public enum SettingsScope
    {
        User,
        Project
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SettingsProviderAttribute : Attribute { }

    public class SettingsProvider
    {
        public SettingsProvider(string path, SettingsScope scopes, IEnumerable<string> keywords = null)
        {
            settingsPath = path;
            scope = scopes;
            label = path.Substring(path.LastIndexOf('/') + 1);
            this.keywords = keywords == null ? new HashSet<string>() : new HashSet<string>(keywords);
        }

        public string settingsPath { get; }
        public SettingsScope scope { get; }
        public string label { get; set; }
        public HashSet<string> keywords { get; set; }
        public Action<string, VisualElement> activateHandler { get; set; }

        /// <summary>Builds the page into the root element; by default through activateHandler.</summary>
        public virtual void OnActivate(string searchContext, VisualElement rootElement) { activateHandler?.Invoke(searchContext, rootElement); }
    }

    /// <summary>The settings window: the providers made by the [SettingsProvider] methods of the loaded assemblies.</summary>
    public static class SettingsProviders
    {
        public static IReadOnlyList<string> Paths { get => All().ConvertAll(p => p.settingsPath); }

        /// <summary>Makes the provider of the path and activates it in the element; null if no provider has the path.</summary>
        public static SettingsProvider Open(string path, VisualElement rootElement)
        {
            var provider = All().Find(p => p.settingsPath == path);
            provider?.OnActivate(string.Empty, rootElement);
            return provider;
        }

        private static List<SettingsProvider> All()
        {
            var providers = new List<SettingsProvider>();
            foreach (var factory in EditorReflection.StaticMethodsWith<SettingsProviderAttribute>()) {
                object made;
                try {
                    made = factory.Key.Invoke(null, null);
                } catch (TargetInvocationException e) {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                if (made is SettingsProvider provider) { providers.Add(provider); }
                if (made is SettingsProvider[] group) { providers.AddRange(group); }
            }
            return providers;
        }
    }
}
