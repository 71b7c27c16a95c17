/*
 * Names the graph editor events that controls subscribe to through GraphEventHandler; the shared
 * variable override list, for example, listens for GraphSerialized only while attached to a panel
 * and then re-reads its list.
 */
namespace Opsive.GraphDesigner.Editor.Events
{
    /// <summary>
    /// The type of graph event.
    /// </summary>
    public enum GraphEventType
    {
        WindowOpen,
        WindowUpdate,
        GraphSerialized,
        SharedVariableAdd,
        SharedVariableRemove,
        SharedVariableRename,
        SharedVariableChangeType,
        SharedVariableReorder,
        SharedVariableSharedToggled,
        SharedVariableContainerChanged,
        SharedVariableUpdateBinding,
        SharedVariableSharedValueChanged,
        TransitionStartStopDrag,
        NodeCollapsedExpanded,
        NodeValueUpdated,
        SettingsChanged,
        StackedNodeChanged,
    }
}
