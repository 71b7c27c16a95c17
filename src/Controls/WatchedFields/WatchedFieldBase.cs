using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.Utility;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Opsive.GraphDesigner.Editor.Controls.WatchedFields
{
    /// <summary>
    /// Base class which forwards the necessary method calls to control the Attribute values..
    /// </summary>
    public abstract class WatchedFieldBase
    {
        /// <summary>
        /// Gets the value of the watched field for the specified node.
        /// </summary>
        /// <param name="node">The node that has the watched field.</param>
        /// <param name="index">Optional index in-case the field belongs to an array/list.</param>
        /// <returns>The watched field value.</returns>
        public abstract object GetWatchedParent(ILogicNode node, int index);

        /// <summary>
        /// Adds or removes the watched field.
        /// </summary>
        public void AddRemoveWatchedField(ILogicNode node, object childObj, int index, FieldInfo field, string displayName)
        {
            var graphWindow = GraphWindow.Instance;
            // node.Index must be a valid index into LogicNodeProperties; it is not range-checked
            // here.
            var nodeProperties = graphWindow.Graph.LogicNodeProperties[node.Index];
            var add = false;
            // A null child object means the field belongs to the node itself, so the node becomes
            // the watched parent.
            if (nodeProperties.IsFieldWatched(childObj != null ? childObj : node, index, field)) {
                nodeProperties.RemoveWatchedField(childObj != null ? childObj : node, index, field.Name);
            } else {
                nodeProperties.AddWatchedField(childObj != null ? childObj : node, index, field, displayName);
                add = true;
            }
            // Undo is recorded before serializing so the toggle can be undone as one step.
            Shared.Editor.Utility.EditorUtility.RecordUndoDirtyObject(graphWindow.Graph as UnityEngine.Object, add ? "Add Watched Field" : "Remove Watched Field");
            graphWindow.SerializeGraph(true, true);
            graphWindow.GraphView.OnGraphChange?.Invoke();

            LogicNode graphNode;
            // The node may have no view on the canvas; only the model is updated then.
            if (graphWindow.GraphView.NodeByNodeIndex.TryGetValue(node.Index, out graphNode)) {
                graphNode.UpdateWatchedFields();
            }
        }

        /// <summary>
        /// Returns true if the specified field is being watched.
        /// </summary>
        /// <param name="node">The node that has the watched field.</param>
        /// <param name="childObj">The child object that is watching the field.</param>
        /// <param name="index">The index to watch.</param>
        /// <param name="field">The field to watch.</param>
        /// <returns>True if the specified field is being watched.</returns>
        public bool IsFieldWatched(ILogicNode node, object childObj, int index, FieldInfo field)
        {
            var graphWindow = GraphWindow.Instance;
            var nodeProperties = graphWindow.Graph.LogicNodeProperties[node.Index];
            return nodeProperties.IsFieldWatched(childObj != null ? childObj : node, index, field);
        }

        /// <summary>
        /// Moves the index of the watched field.
        /// </summary>
        /// <param name="node">The node that has the watched field.</param>
        /// <param name="fromIndex">The current index.</param>
        /// <param name="toIndex">The new index.</param>
        public void MoveWatchedFieldIndex(ILogicNode node, int fromIndex, int toIndex)
        {
            var graphWindow = GraphWindow.Instance;
            var nodeProperties = graphWindow.Graph.LogicNodeProperties[node.Index];
            // A node that watches nothing needs no index updates.
            if (nodeProperties.WatchedElements == null) {
                return;
            }

            // Change the indexes.
            for (int i = 0; i < nodeProperties.WatchedElements.Length; ++i) {
                var watchedElement = nodeProperties.WatchedElements[i];
                // Matches a list move, for example moving 1 to 3 sends 1 to 3 and shifts 2 and 3
                // down to 1 and 2.
                if (watchedElement.ObjectIndex == fromIndex) {
                    watchedElement.ObjectIndex = toIndex;
                } else if (fromIndex > toIndex && watchedElement.ObjectIndex >= toIndex && watchedElement.ObjectIndex < fromIndex) {
                    // Shift down.
                    watchedElement.ObjectIndex += 1;
                } else if (fromIndex < toIndex && watchedElement.ObjectIndex <= toIndex && watchedElement.ObjectIndex > fromIndex) {
                    // Shift up.
                    watchedElement.ObjectIndex -= 1;
                }
                nodeProperties.WatchedElements[i] = watchedElement;
            }

            Shared.Editor.Utility.EditorUtility.SetDirty(graphWindow.Graph as UnityEngine.Object);

            // Don't reload the nodes. The reordering will handle this.
        }

        /// <summary>
        /// Removes the watched field index.
        /// </summary>
        /// <param name="node">The node that has the watched field.</param>
        /// <param name="index">The index to remove.</param>
        public void RemoveWatchedFieldIndex(ILogicNode node, int index)
        {
            var graphWindow = GraphWindow.Instance;
            var nodeProperties = graphWindow.Graph.LogicNodeProperties[node.Index];
            if (nodeProperties.WatchedElements == null) {
                return;
            }

            // Change the indexes.
            var refreshWatchedFields = false;
            // Iterates backwards so removing an entry does not skip the one after it.
            for (int i = nodeProperties.WatchedElements.Length - 1; i >= 0; --i) {
                var watchedElement = nodeProperties.WatchedElements[i];
                if (watchedElement.ObjectIndex == index) {
                    // The index has been removed.
                    var watchedElements = nodeProperties.WatchedElements;
                    ArrayUtility.RemoveAt(ref watchedElements, i);
                    nodeProperties.WatchedElements = watchedElements;
                    refreshWatchedFields = true;
                } else if (index < watchedElement.ObjectIndex) {
                    // Shift down.
                    watchedElement.ObjectIndex -= 1;
                    nodeProperties.WatchedElements[i] = watchedElement;
                }
            }

            Shared.Editor.Utility.EditorUtility.SetDirty(graphWindow.Graph as UnityEngine.Object);

            // Node views are redrawn only when a watched entry was actually removed.
            if (refreshWatchedFields) {
                LogicNode graphNode;
                if (graphWindow.GraphView.NodeByNodeIndex.TryGetValue(node.Index, out graphNode)) {
                    graphNode.UpdateWatchedFields();
                }
            }
        }
    }
}
