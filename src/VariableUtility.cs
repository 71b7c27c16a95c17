/*
 * Keeps a graph component's own shared variables and variable groups in step with those of its
 * subgraph, in the editor only. SimilarVariables decides whether two variables correspond: same
 * name when asked, and the same runtime type or a binding over the same generic argument.
 * SyncSubgraphVariables first deserializes the graph. It drops entries with no counterpart and
 * sizes the arrays to the subgraph's, fills gaps with fresh copies of the missing subgraph
 * entries, then reorders to subgraph index order. Only when something changed does it serialize,
 * mark the object dirty and raise graph events.
 */
using System;
using System.Collections.Generic;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.Utility;
using Opsive.GraphDesigner.Runtime.Variables;
using UnityEditor;

namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// Utility methods for the variables.
    /// </summary>
    public static class VariableUtility
    {
        /// <summary>
        /// Determines wether the subgraph variable and graph variable match.
        /// </summary>
        /// <param name="subgraphVariable">The subgraph variable.</param>
        /// <param name="graphVariable">The graph variable.</param>
        /// <param name="checkNames">Should the name be checked?</param>
        /// <returns>True if the subgraph variable matches the graph variable.</returns>
        public static bool SimilarVariables(SharedVariable subgraphVariable, SharedVariable graphVariable, bool checkNames = true)
        {
            // Two nulls, or the same instance, count as similar before any name or type check.
            if (ReferenceEquals(subgraphVariable, graphVariable)) { return true; }
            // Exactly one null never matches.
            if (subgraphVariable == null || graphVariable == null) { return false; }
            // Names are compared exactly and only when checkNames is true; values are never
            // compared.
            if (checkNames && subgraphVariable.Name != graphVariable.Name) { return false; }

            var subgraphVariableType = subgraphVariable.GetType();
            var graphVariableType = graphVariable.GetType();
            // An identical runtime type matches, whatever the generic arguments or values.
            if (subgraphVariableType == graphVariableType) { return true; }
            // Only the graph-side variable may be the binding. It matches when its generic
            // definition accepts SharedVariableBinding<> via IsAssignableFrom and its first type
            // argument equals the subgraph variable's. For example, a binding over int matches a
            // subgraph variable whose first type argument is int.
            if (graphVariableType.IsGenericType && graphVariableType.GetGenericTypeDefinition().IsAssignableFrom(typeof(SharedVariableBinding<>)) &&
                subgraphVariableType.IsGenericType && subgraphVariableType.GetGenericArguments()[0] == graphVariableType.GetGenericArguments()[0]) { return true; }

            return false;
        }

        /// <summary>
        /// Synchronize the graph shared variables with the subgraph shared variables.
        /// </summary>
        /// <param name="graph">The graph that should be synchronized.</param>
        /// <returns>True if the properties were synchronized.</returns>
        public static bool SyncSubgraphVariables(IGraphComponent graph)
        {
            // No edits are made while playing or entering play mode; false is returned so callers
            // see no change.
            if (EditorApplication.isPlayingOrWillChangePlaymode) { return false; }

            // Deserializing first makes the arrays below reflect the stored data before they are
            // compared.
            graph.Deserialize();
            bool changeMade = false;
            // Without a subgraph, both arrays are cleared. Arrays already null or empty are left
            // alone and not counted as a change.
            if (graph.Subgraph == null)
            {
                if (graph.SharedVariables != null && graph.SharedVariables.Length > 0)
                {
                    graph.SharedVariables = null;
                    changeMade = true;
                }
                if (graph.SharedVariableGroups != null && graph.SharedVariableGroups.Length > 0)
                {
                    graph.SharedVariableGroups = null;
                    changeMade = true;
                }
            }
            else
            {
                // Exclude any null variables from the subgraph.
                if (graph.Subgraph.SharedVariables != null && graph.Subgraph.SharedVariables.Length > 0)
                {
                    // This is a local reference; removals and resizes change only the local until
                    // it is written back after the reorder step.
                    var variables = graph.SharedVariables;
                    // Remove any variables that are removed.
                    if (variables != null)
                    {
                        // Walking backwards keeps unvisited indices valid while entries are
                        // removed. Null graph entries can never find a match here, so they are
                        // removed too.
                        for (int j = variables.Length - 1; j >= 0; --j)
                        {
                            var foundMatch = false;
                            for (int i = 0; i < graph.Subgraph.SharedVariables.Length; ++i)
                            {
                                // Null subgraph slots are skipped, so they keep nothing alive in
                                // the graph.
                                if (graph.Subgraph.SharedVariables[i] == null) { continue; }

                                if (SimilarVariables(graph.Subgraph.SharedVariables[i], variables[j], true))
                                {
                                    foundMatch = true;
                                    break;
                                }
                            }
                            if (!foundMatch)
                            {
                                ArrayUtility.RemoveAt(ref variables, j);
                                changeMade = true;
                            }
                        }
                    }

                    // After the removals, the array is made exactly as long as the subgraph's.
                    // Array.Resize pads with nulls or cuts the tail. For example, two kept entries
                    // against three subgraph variables leave slot 2 null.
                    if (variables == null)
                    {
                        variables = new SharedVariable[graph.Subgraph.SharedVariables.Length];
                        changeMade = true;
                    }
                    else if (variables.Length != graph.Subgraph.SharedVariables.Length)
                    {
                        Array.Resize(ref variables, graph.Subgraph.SharedVariables.Length);
                        changeMade = true;
                    }

                    // Set when any match sits at a different index, or when a non-matching entry
                    // occupies a subgraph variable's own index, so the reorder step runs.
                    var order = false;
                    for (int i = 0; i < graph.Subgraph.SharedVariables.Length; ++i)
                    {
                        int match = -1;
                        int firstNull = -1;
                        for (int j = 0; j < variables.Length; ++j)
                        {
                            // The first empty slot is remembered as the place to put a missing
                            // variable.
                            if (variables[j] == null)
                            {
                                if (firstNull == -1) {
                                    firstNull = j;
                                }
                                continue;
                            }

                            if (SimilarVariables(graph.Subgraph.SharedVariables[i], variables[j], true))
                            {
                                match = j;
                                order = order || (i != j);
                                break;
                            }

                            // A non-matching entry at index i means this subgraph variable cannot
                            // already be in place.
                            if (i == j) {
                                order = true;
                            }
                        }

                        // The variable does not exist. Add it.
                        if (match == -1 && firstNull > -1 && graph.Subgraph.SharedVariables[i] != null)
                        {
                            var sharedVariable = Activator.CreateInstance(graph.Subgraph.SharedVariables[i].GetType()) as SharedVariable;
                            sharedVariable.Name = graph.Subgraph.SharedVariables[i].Name;
                            sharedVariable.SetValue(graph.Subgraph.SharedVariables[i].GetValue());
                            sharedVariable.Scope = SharedVariable.SharingScope.RuntimeCloneSubgraphProperties;
                            variables[firstNull] = sharedVariable;
                            changeMade = true;
                        }
                    }

                    // Order the variable so the reference is up to date in the graph.
                    if (order)
                    {
                        // Entries are placed at their subgraph index. For example, graph [A]
                        // against subgraph [B, A]: the resize gives [A, null], B is added at slot
                        // 1, the order flag is set, and the result is [B, A]. A slot whose
                        // subgraph entry finds no similar variable stays null.
                        var orderedVariables = new SharedVariable[graph.Subgraph.SharedVariables.Length];
                        for (int i = 0; i < graph.Subgraph.SharedVariables.Length; ++i) {
                            for (int j = 0; j < variables.Length; ++j) {
                                if (SimilarVariables(graph.Subgraph.SharedVariables[i], variables[j], true))
                                {
                                    orderedVariables[i] = variables[j];
                                    break;
                                }
                            }
                        }
                        variables = orderedVariables;
                        changeMade = true;
                    }

                    // Assigned even when nothing changed; the change flag alone decides whether
                    // serialization follows.
                    graph.SharedVariables = variables;
                }
                else
                {
                    // The subgraph has no variables, so any the graph holds are cleared.
                    if (graph.SharedVariables != null && graph.SharedVariables.Length > 0)
                    {
                        graph.SharedVariables = null;
                        changeMade = true;
                    }
                }

                // Exclude any null variable group from the subgraph.
                if (graph.Subgraph.SharedVariableGroups != null && graph.Subgraph.SharedVariableGroups.Length > 0)
                {
                    // Groups follow the same remove, resize, add and reorder steps as variables,
                    // but groups are compared with == rather than SimilarVariables.
                    var groups = graph.SharedVariableGroups;

                    // Remove any groups that are removed.
                    if (groups != null)
                    {
                        // Backwards iteration keeps indices valid during removal; null graph
                        // groups never match and are removed.
                        for (int j = groups.Length - 1; j >= 0; --j)
                        {
                            bool foundMatch = false;
                            for (int i = 0; i < graph.Subgraph.SharedVariableGroups.Length; ++i)
                            {
                                if (graph.Subgraph.SharedVariableGroups[i] == null) { continue; }

                                if (graph.Subgraph.SharedVariableGroups[i] == groups[j])
                                {
                                    foundMatch = true;
                                    break;
                                }
                            }
                            if (!foundMatch)
                            {
                                ArrayUtility.RemoveAt(ref groups, j);
                                changeMade = true;
                            }
                        }
                    }

                    if (groups == null)
                    {
                        groups = new SharedVariableGroup[graph.Subgraph.SharedVariableGroups.Length];
                        changeMade = true;
                    }
                    else if (groups.Length != graph.Subgraph.SharedVariableGroups.Length)
                    {
                        // Pads with nulls or truncates so the groups array has one slot per
                        // subgraph group.
                        Array.Resize(ref groups, graph.Subgraph.SharedVariableGroups.Length);
                        changeMade = true;
                    }

                    var order = false;
                    for (int i = 0; i < graph.Subgraph.SharedVariableGroups.Length; ++i)
                    {
                        var match = false;
                        var firstNull = -1;
                        for (int j = 0; j < groups.Length; ++j)
                        {
                            if (groups[j] == null) {
                                if (firstNull == -1) {
                                    firstNull = j;
                                }
                                continue;
                            }

                            if (graph.Subgraph.SharedVariableGroups[i] == groups[j])
                            {
                                match = true;
                                order = order || (i != j);
                                break;
                            }

                            // A different group at this subgraph index means the array is out of
                            // order.
                            if (i == j) {
                                order = true;
                            }
                        }

                        // The variable does not exist. Add it.
                        if (!match && graph.Subgraph.SharedVariableGroups[i] != null)
                        {
                            var sharedVariableGroup = new SharedVariableGroup();
                            sharedVariableGroup.Name = graph.Subgraph.SharedVariableGroups[i].Name;
                            sharedVariableGroup.Order = graph.Subgraph.SharedVariableGroups[i].Order;
                            // The member list is copied into a new list, and a null list becomes
                            // empty, so the new group does not share the subgraph's list.
                            sharedVariableGroup.Members = new List<string>(graph.Subgraph.SharedVariableGroups[i].Members ?? new List<string>());
                            groups[firstNull] = sharedVariableGroup;
                            changeMade = true;
                        }
                    }

                    // Order the group so the reference is up to date in the graph.
                    if (order)
                    {
                        // Rebuilds the groups in subgraph order; a subgraph group with no == match
                        // leaves its slot null.
                        var orderedGroups = new SharedVariableGroup[graph.Subgraph.SharedVariableGroups.Length];
                        for (int i = 0; i < graph.Subgraph.SharedVariableGroups.Length; ++i) {
                            for (int j = 0; j < groups.Length; ++j) {
                                if (graph.Subgraph.SharedVariableGroups[i] == groups[j])
                                {
                                    orderedGroups[i] = groups[j];
                                    break;
                                }
                            }
                        }
                        groups = orderedGroups;
                        changeMade = true;
                    }

                    graph.SharedVariableGroups = groups;
                }
                else if (graph.SharedVariableGroups != null && graph.SharedVariableGroups.Length > 0)
                {
                    graph.SharedVariableGroups = null;
                    changeMade = true;
                }
            }
            
            // Only after a change is the graph serialized and marked dirty so the editor saves it.
            // Listeners are then told the graph was serialized and its shared variable container
            // changed; the element argument of the second event is null.
            if (changeMade)
            {
                graph.Serialize();
                Opsive.Shared.Editor.Utility.EditorUtility.SetDirty(graph as UnityEngine.Object);
                GraphEventHandler.Invoke<IGraph>(GraphEventType.GraphSerialized, graph);
                GraphEventHandler.Invoke<SharedVariablesElement, ISharedVariableContainer>(GraphEventType.SharedVariableContainerChanged, null, graph as ISharedVariableContainer);
            }

            // True only if some array was cleared, trimmed, resized, filled or reordered.
            return changeMade;
        }
    }
}
