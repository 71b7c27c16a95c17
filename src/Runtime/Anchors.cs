// Namespaces that the editor imports but that hold none of the types it uses. Each gets one internal class so that
// its using directives compile; the class names are unique so that no simple name becomes ambiguous.

namespace Opsive.GraphDesigner.Editor.Inspectors.Fields
{
    /// <summary>
    /// Anchors the Opsive.GraphDesigner.Editor.Inspectors.Fields namespace.
    /// </summary>
    internal static class InspectorsFieldsNamespaceAnchor { }
}

namespace Opsive.GraphDesigner.Editor.Managers
{
    /// <summary>
    /// Anchors the Opsive.GraphDesigner.Editor.Managers namespace.
    /// </summary>
    internal static class ManagersNamespaceAnchor { }
}

namespace Opsive.GraphDesigner.Editor.Phantom
{
    /// <summary>
    /// Anchors the Opsive.GraphDesigner.Editor.Phantom namespace.
    /// </summary>
    internal static class PhantomNamespaceAnchor { }
}

namespace Opsive.GraphDesigner.Editor.UIElements
{
    /// <summary>
    /// Anchors the Opsive.GraphDesigner.Editor.UIElements namespace.
    /// </summary>
    internal static class EditorUIElementsNamespaceAnchor { }
}

namespace Opsive.GraphDesigner.Editor.Utility
{
    /// <summary>
    /// Anchors the Opsive.GraphDesigner.Editor.Utility namespace.
    /// </summary>
    internal static class EditorUtilityNamespaceAnchor { }
}

namespace Opsive.GraphDesigner.MonoBehaviours
{
    /// <summary>
    /// Anchors the Opsive.GraphDesigner.MonoBehaviours namespace.
    /// </summary>
    internal static class MonoBehavioursNamespaceAnchor { }
}
