// The example consumer's graph of freely connected states: nodes, component, subgraph, settings, rules and window.
using Opsive.GraphDesigner.Editor;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace Example
{
    // ---- Nodes of a graph of freely connected states. ----

    /// <summary>
    /// A link from one state to another.
    /// </summary>
    [Serializable]
    public class Transition : INodeConnection
    {
        /// <summary>
        /// ushort.MaxValue marks a transition with no target yet; RemoveLinks never shifts that
        /// value, and Runner skips it because it is never below the node count.
        /// </summary>
        [HideInInspector] public ushort TargetNodeIndex = ushort.MaxValue;
        [Tooltip("Seconds before the transition is taken.")] public float Delay;
        [Tooltip("Shown on the transition.")] public string Label;

        /// <summary>
        /// The explicit implementation gives the designer a read-only view of the target, while
        /// Connect and RemoveLinks write the public field directly.
        /// </summary>
        ushort INodeConnection.TargetNodeIndex { get => TargetNodeIndex; }
    }

    /// <summary>
    /// Base of the graph's states.
    /// </summary>
    [Serializable]
    public abstract class FreeNode : IGraphLogicNode
    {
        /// <summary>
        /// This is the state's place in the graph's LogicNodes array and the value that transitions
        /// point at; GraphEditor.Remove renumbers it after a removal.
        /// </summary>
        [HideInInspector] public ushort Index;
        /// <summary>
        /// The array starts empty rather than null, so Connect can grow it with Array.Resize and
        /// CanConnect and GetChildCount can read its Length without a null check.
        /// </summary>
        [HideInInspector] public Transition[] Connections = new Transition[0];

        ushort ILogicNode.Index { get => Index; set => Index = value; }
        /// <summary>
        /// The runtime index is the editor index itself; no second numbering is kept.
        /// </summary>
        ushort ILogicNode.RuntimeIndex { get => Index; }
        INodeConnection[] IGraphLogicNode.Connections { get => Connections; }

        public virtual void Reset() { }
    }

    [NodeDescription("Does its action for a while, then follows its first transition.")]
    public class State : FreeNode
    {
        public string Action;
        public float Duration;
        /// <summary>
        /// ReplaceNode calls Reset on the new node it creates, so a State made that way starts idle
        /// for one second.
        /// </summary>
        public override void Reset() { Action = "Idle"; Duration = 1; }
    }

    /// <summary>
    /// Waits for a signal; its signal event is added and removed with it.
    /// </summary>
    [AutoAddEventNode(typeof(OnSignal))]
    public class WaitForSignal : FreeNode
    {
        public string Signal;
        public override void Reset() { Signal = "Go"; }
    }

    /// <summary>
    /// Leaves from any state; nothing can lead into it.
    /// </summary>
    [DisableIncomingConnections]
    public class AnyState : FreeNode { }

    [HideInFilterWindow]
    public class PlaceholderState : FreeNode, IPlaceholderNode
    {
        public string TargetType;
        string IPlaceholderNode.TargetType { get => TargetType; set => TargetType = value; }
    }

    // ---- The graph's component, subgraph and settings. ----

    public class FreeGraph : GraphComponent
    {
        [SerializeField] private FreeSubgraph m_Subgraph;

        /// <summary>
        /// GraphComponent reads its nodes from this asset when it is set, and from its own saved
        /// model otherwise.
        /// </summary>
        protected override Subgraph SubgraphAsset { get => m_Subgraph; }
    }

    public class FreeSubgraph : Subgraph { }

    public class FreeGraphSettings : GraphSettings
    {
        private static FreeGraphSettings s_Instance;
        /// <summary>
        /// The first call loads the asset at this path, or creates it and its folder when missing;
        /// s_Instance caches the result for later calls.
        /// </summary>
        public static FreeGraphSettings Instance { get => SettingsAsset.Get(ref s_Instance, "Assets/Settings/FreeGraphSettings.asset"); }
    }

    public class FreeSettingsProvider : GraphDesignerSettingsProvider
    {
        protected override string Name { get => "Free Graph"; }

        public FreeSettingsProvider() : base("Preferences/Free Graph")
        {
            // The preferences page draws the same settings asset that FreeGraphEditor.Settings
            // returns, so edits there change the error check.
            activateHandler = (searchContext, rootElement) => DrawSettings(this, FreeGraphSettings.Instance, rootElement);
        }

        [SettingsProvider]
        public static SettingsProvider Create() { return new FreeSettingsProvider(); }
    }

    // ---- The graph's rules and window. ----

    public class FreeGraphEditor : GraphEditor
    {
        public FreeGraphEditor(GraphWindow window) : base(window) { }

        /// <summary>
        /// False because states link through transitions, not through parent indexes.
        /// </summary>
        public override bool IsTree { get => false; }
        public override Type GraphType { get => typeof(FreeGraph); }
        public override Type SubgraphType { get => typeof(FreeSubgraph); }
        public override Type NodeType { get => typeof(FreeNode); }
        /// <summary>
        /// Runner only restarts from Start events; OnMessage and OnSignal nodes count for
        /// reachability in AddErrors but are never followed by the walk.
        /// </summary>
        public override Type[] EventNodeTypes { get => new Type[] { typeof(Start), typeof(OnMessage), typeof(OnSignal) }; }
        public override Type TransitionFieldType { get => typeof(Transition); }
        public override GraphSettings Settings { get => FreeGraphSettings.Instance; }

        /// <summary>
        /// States have no parents.
        /// </summary>
        protected override ILogicNode GetParent(ILogicNode node) { return null; }

        /// <summary>
        /// Any state may lead to any other state, once.
        /// </summary>
        public override bool CanConnect(object output, object input)
        {
            var target = input as FreeNode;
            // Only a FreeNode can be a target, and no node may connect to itself.
            if (target == null || output == input) {
                return false;
            }
            // Event outputs skip the duplicate check below, which applies only to transitions
            // between states.
            if (output is IEventNode) {
                return true;
            }
            var source = output as FreeNode;
            // A second transition to the same target is refused: with Connections targeting 2 and
            // 5, asking for 5 finds position 1 and returns false, while asking for 3 finds -1 and
            // returns true.
            return source != null && Array.FindIndex(source.Connections, c => c.TargetNodeIndex == target.Index) < 0;
        }

        public override bool Connect(ILogicNode output, ILogicNode input, ref bool dirtyNodeIndicies, Action<INodeConnection> onConnectionCreated = null)
        {
            // An event output passes CanConnect but fails the FreeNode test here, so this method
            // adds nothing for it and returns false.
            if (!CanConnect(output, input) || !(output is FreeNode source)) {
                return false;
            }
            var transition = new Transition() { TargetNodeIndex = input.Index };
            // The new transition goes last, so Connections keeps the order of creation, which
            // decides the state Runner moves to first.
            Array.Resize(ref source.Connections, source.Connections.Length + 1);
            source.Connections[source.Connections.Length - 1] = transition;
            onConnectionCreated?.Invoke(transition);
            // The error check runs again because a new transition can make a state reachable.
            OnCheckForErrors?.Invoke();
            return true;
        }

        public override bool Disconnect(ILogicNode output, ILogicNode input)
        {
            var source = output as FreeNode;
            // Only the first transition to that target is removed.
            var index = source == null ? -1 : Array.FindIndex(source.Connections, c => c.TargetNodeIndex == input.Index);
            if (index < 0) {
                return false;
            }
            source.Connections = RemoveAt(source.Connections, index);
            OnCheckForErrors?.Invoke();
            return true;
        }

        public override bool Move(ILogicNode parentNode) { return false; }

        public override int GetChildCount(ILogicNode node)
        {
            // A state's children are counted as its outgoing transitions.
            return node is FreeNode state ? state.Connections.Length : 0;
        }

        public override bool CanCollapse(object node) { return false; }

        protected override void RemoveLinks(ushort removedIndex)
        {
            foreach (var node in Graph.LogicNodes) {
                if (!(node is FreeNode state)) {
                    continue;
                }
                var kept = new List<Transition>();
                foreach (var transition in state.Connections) {
                    // Transitions to the removed state are dropped, and later targets move down
                    // one to match Remove's renumbering: removing index 2 turns targets 1, 2, 4
                    // and MaxValue into 1, 3 and MaxValue.
                    if (transition.TargetNodeIndex == removedIndex) {
                        continue;
                    }
                    // MaxValue is excluded so the no-target marker is never decremented into a
                    // real index.
                    if (transition.TargetNodeIndex != ushort.MaxValue && transition.TargetNodeIndex > removedIndex) {
                        transition.TargetNodeIndex--;
                    }
                    kept.Add(transition);
                }
                state.Connections = kept.ToArray();
            }
        }

        protected override void CopyLinks(ILogicNode from, ILogicNode to)
        {
            if (from is FreeNode source && to is FreeNode target) {
                // The replacement receives the same array instance, not a copy, so both nodes hold
                // the same Transition objects.
                target.Connections = source.Connections;
            }
        }

        /// <summary>
        /// A state that no event and no transition leads to can never run.
        /// </summary>
        protected override void AddErrors(List<GraphError> errors)
        {
            if (Graph.LogicNodes == null) {
                return;
            }
            var reached = new HashSet<int>();
            // Every index some transition points at is collected, including MaxValue from unset
            // transitions.
            foreach (var node in Graph.LogicNodes) {
                if (node is FreeNode state) {
                    foreach (var transition in state.Connections) {
                        reached.Add(transition.TargetNodeIndex);
                    }
                }
            }
            foreach (var node in Graph.LogicNodes) {
                if (!(node is FreeNode)) {
                    // A node that is not a FreeNode means the graph was made for another kind of
                    // window.
                    errors.Add(new GraphError(node, NodeName(node) + " is not a state: the graph belongs to another window."));
                } else if (!reached.Contains(node.Index) && !HasEvent(node) && !(node is AnyState) && Graph.IsNodeEnabled(true, node.Index)) {
                    errors.Add(new GraphError(node, NodeName(node) + " cannot be reached."));
                }
            }
        }
    }

    public class FreeGraphWindow : GraphWindow
    {
        [MenuItem("Tools/Example/Free Graph")]
        public static void Open()
        {
            GetWindow<FreeGraphWindow>(false, "Free Graph");
        }

        public override IGraphEditor CreateGraphEditor() { return new FreeGraphEditor(this); }

        public override string GetAddNodeName(bool plural) { return plural ? "States" : "State"; }

        public override Type[] GetAddNodeTypes(bool parentTypes, bool fromTransition)
        {
            // When adding from a transition, only states are offered; otherwise event nodes are
            // offered too.
            return fromTransition ? new Type[] { typeof(FreeNode) } : new Type[] { typeof(FreeNode), typeof(IEventNode) };
        }

        public override Type GetNodeTypeFromSelection(object selectedObject, Type baseType)
        {
            // The selection is either a Type itself or an object whose runtime type is used.
            return selectedObject as Type ?? selectedObject.GetType();
        }

        public override Type GetPlaceholderNodeType(Type baseType, bool isLogicNode)
        {
            // Every missing type maps to PlaceholderState, whatever base type or node kind is
            // asked for.
            return typeof(PlaceholderState);
        }
    }
}
