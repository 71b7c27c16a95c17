// The example consumer's tree: nodes, component, subgraph, settings, rules and window.
using Opsive.GraphDesigner.Editor;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Utility;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using Unity.Entities.Serialization;
using UnityEditor;
using UnityEngine;

namespace Example
{
    // ---- Tree nodes: each node has one parent; parents run their children in order. ----

    /// <summary>
    /// Base of the tree's nodes.
    /// </summary>
    [Serializable]
    public abstract class TreeTask : ITreeLogicNode
    {
        [HideInInspector] public ushort Index;
        /// <summary>
        /// ushort.MaxValue marks a root with no parent. Connect, Disconnect and RemoveLinks keep
        /// this field in step with the node array.
        /// </summary>
        [HideInInspector] public ushort ParentIndex = ushort.MaxValue;
        /// <summary>
        /// Position among the parent's children, renumbered from 0 by TreeGraphEditor.Move.
        /// </summary>
        [HideInInspector] public ushort SiblingIndex;

        ushort ILogicNode.Index { get => Index; set => Index = value; }
        /// <summary>
        /// The runtime index is the same as the editor index.
        /// </summary>
        ushort ILogicNode.RuntimeIndex { get => Index; }
        ushort ITreeLogicNode.ParentIndex { get => ParentIndex; set => ParentIndex = value; }
        ushort ITreeLogicNode.SiblingIndex { get => SiblingIndex; }

        public virtual void Reset() { }
    }

    /// <summary>
    /// Runs its children one after another.
    /// </summary>
    [NodeDescription("Runs its children one after another, left to right.")]
    public class Sequence : TreeTask, IParentNode, IInspectorSelectableNode
    {
        /// <summary>
        /// Any number of children can be connected.
        /// </summary>
        public int MaxChildCount { get => int.MaxValue; }
    }

    /// <summary>
    /// Runs its one child and inverts its result.
    /// </summary>
    public class Invert : TreeTask, IParentNode
    {
        /// <summary>
        /// CanConnect refuses a second child once one is linked.
        /// </summary>
        public int MaxChildCount { get => 1; }
    }

    /// <summary>
    /// A task with a field of each kind the inspector handles.
    /// </summary>
    [NodeDescription("Moves towards the target while the condition holds.")]
    public class Perform : TreeTask
    {
        [Tooltip("Units a second.")] public float Speed;
        [Tooltip("Times to repeat.")] public int Repeat;
        [Tooltip("Text to log.")] public string Message;
        [Tooltip("Distance kept, shared with other nodes.")] public SharedVariable<float> Distance;
        [Tooltip("Another node of the tree.")] public ILogicNode Target;
        [Tooltip("Checked before each step.")] [InspectNode] public Condition Condition;
        [Tooltip("The prefab spawned at the end.")] public EntityPrefabReference Prefab;
        [Tooltip("The subgraph run at the end.")] public TreeSubgraph Subgraph;
        [SharedVariableOverridesList] public List<SharedVariableOverride> Overrides;
        [Tooltip("Other nodes of the tree.")] public ILogicNode[] Targets;
        [Tooltip("Sequences to pick by clicking them.")] public IInspectorSelectableNode[] Picks;

        /// <summary>
        /// Gives a fresh node its starting values; Speed starts at 1.
        /// </summary>
        public override void Reset()
        {
            Speed = 1;
            Repeat = 0;
            Message = string.Empty;
            Distance = new SharedVariable<float>();
            Target = null;
            Condition = null;
            Prefab = default;
            Subgraph = null;
            Overrides = new List<SharedVariableOverride>();
        }

        /// <summary>
        /// Keeps one override entry for each variable of the subgraph.
        /// </summary>
        public void SyncOverrides()
        {
            // With no subgraph, or a subgraph with no variables, the list ends up empty.
            var variables = Subgraph == null ? null : Subgraph.SharedVariables;
            var overrides = new List<SharedVariableOverride>();
            if (variables != null) {
                foreach (var variable in variables) {
                    // An existing entry is kept only when both the name and the runtime type
                    // match. For example, with subgraph variables A (float) and B (int) and old
                    // entries A (float) and C, the result is [old A, new B] and C is dropped.
                    var existing = Overrides == null ? null : Overrides.Find(o => o.Source != null && o.Source.Name == variable.Name && o.Source.GetType() == variable.GetType());
                    overrides.Add(existing ?? new SharedVariableOverride() { Source = variable });
                }
            }
            Overrides = overrides;
        }
    }

    /// <summary>
    /// Counts its runs; drawn with its own view inside the node.
    /// </summary>
    public class Counter : TreeTask
    {
        public int Count;
        public override void Reset() { Count = 0; }
    }

    /// <summary>
    /// Tasks that are not nodes of their own: they run inside a stack.
    /// </summary>
    [Serializable]
    public abstract class StackableTask : ILogicNode
    {
        [HideInInspector] public ushort Index;
        ushort ILogicNode.Index { get => Index; set => Index = value; }
        ushort ILogicNode.RuntimeIndex { get => Index; }
        public virtual void Reset() { }
    }

    [NodeDescription("Logs its text.")]
    public class Log : StackableTask
    {
        public string Text;
        public override void Reset() { Text = "Done"; }
    }

    public class Play : StackableTask
    {
        public string Clip;
        public float Volume;
        public override void Reset() { Volume = 1; }
    }

    /// <summary>
    /// A node that holds a stack of tasks run together.
    /// </summary>
    public class TaskStack : TreeTask, IContainerNode
    {
        [HideInInspector] [InspectNode] public StackableTask[] Tasks;

        public ILogicNode[] Nodes { get => Tasks; }

        /// <summary>
        /// Adds a task of the selected type (or the selected task itself).
        /// </summary>
        public void Add(object obj)
        {
            // A Type is created with its non-public constructor allowed. Any other object is used
            // as it is if it is a StackableTask.
            var task = obj is Type type ? Activator.CreateInstance(type, true) as StackableTask : obj as StackableTask;
            if (task == null) {
                return;
            }
            // Reset runs on both a created task and a passed instance, so a passed task also loses
            // its current field values.
            task.Reset();
            var length = Tasks == null ? 0 : Tasks.Length;
            Array.Resize(ref Tasks, length + 1);
            Tasks[length] = task;
        }
    }

    /// <summary>
    /// Stands for a task whose script was just made from the template.
    /// </summary>
    [HideInFilterWindow]
    public class PlaceholderTask : TreeTask, IPlaceholderNode
    {
        public string TargetType;
        string IPlaceholderNode.TargetType { get => TargetType; set => TargetType = value; }
    }

    /// <summary>
    /// Makes the script of a new task.
    /// </summary>
    public class TaskTemplate : INodeTemplate
    {
        public Type BaseType { get => typeof(TreeTask); }
        public bool IsLogicNode { get => true; }

        public string GetScript(string name)
        {
            // The given name is placed into the class declaration as it is.
            return "using Example;\n\npublic class " + name + " : TreeTask\n{\n    public override void Reset()\n    {\n    }\n}\n";
        }

        public override string ToString() { return "New Task Script"; }
    }

    // ---- The tree's component, subgraph and settings. ----

    public class TreeGraph : GraphComponent
    {
        [SerializeField] private TreeSubgraph m_Subgraph;

        /// <summary>
        /// The base component reads its subgraph through this property.
        /// </summary>
        protected override Subgraph SubgraphAsset { get => m_Subgraph; }
    }

    public class TreeSubgraph : Subgraph { }

    public class TreeGraphSettings : GraphSettings
    {
        private static TreeGraphSettings s_Instance;
        public static TreeGraphSettings Instance { get => SettingsAsset.Get(ref s_Instance, "Assets/Settings/TreeGraphSettings.asset"); }
    }

    public class TreeSettingsProvider : GraphDesignerSettingsProvider
    {
        protected override string Name { get => "Tree Graph"; }

        public TreeSettingsProvider() : base("Preferences/Tree Graph")
        {
            // Draws the tree settings when the preferences page is opened.
            activateHandler = (searchContext, rootElement) => DrawSettings(this, TreeGraphSettings.Instance, rootElement);
        }

        /// <summary>
        /// The SettingsProvider attribute lets Unity find this method and list the page.
        /// </summary>
        [SettingsProvider]
        public static SettingsProvider Create() { return new TreeSettingsProvider(); }
    }

    // ---- The tree's rules and window. ----

    public class TreeGraphEditor : GraphEditor
    {
        public TreeGraphEditor(GraphWindow window) : base(window) { }

        public override bool IsTree { get => true; }
        public override Type GraphType { get => typeof(TreeGraph); }
        public override Type SubgraphType { get => typeof(TreeSubgraph); }
        public override Type NodeType { get => typeof(TreeTask); }
        public override Type[] EventNodeTypes { get => new Type[] { typeof(Start), typeof(OnMessage) }; }
        /// <summary>
        /// Tree links live in ParentIndex rather than in transition fields.
        /// </summary>
        public override Type TransitionFieldType { get => null; }
        public override GraphSettings Settings { get => TreeGraphSettings.Instance; }

        protected override ILogicNode GetParent(ILogicNode node)
        {
            // A root, or a node that is not a tree task, gives ushort.MaxValue, which is out of
            // range and so returns null.
            var parentIndex = (node as TreeTask)?.ParentIndex ?? ushort.MaxValue;
            return Graph.LogicNodes != null && parentIndex < Graph.LogicNodes.Length ? Graph.LogicNodes[parentIndex] : null;
        }

        /// <summary>
        /// A child has one parent, so only a node with no parent and no event can be connected; a parent takes
        /// children up to its limit and never one of its own ancestors.
        /// </summary>
        public override bool CanConnect(object output, object input)
        {
            var child = input as TreeTask;
            // The child must be a tree task other than the output and must have no parent yet,
            // since a child has one parent.
            if (child == null || output == input || child.ParentIndex != ushort.MaxValue) {
                return false;
            }
            // An event may start any parentless task.
            if (output is IEventNode) {
                return true;
            }
            var parent = output as IParentNode;
            // The output must be a parent tree task. A task that already has an event stays a
            // root, and the child limit is checked, so for example Invert with one child gives 1
            // >= 1 and is refused.
            if (!(parent is TreeTask) || HasEvent(child) || GetChildCount(parent) >= parent.MaxChildCount) {
                return false;
            }
            // Walks up from the parent through its ancestors. Finding the child there means the
            // link would make a loop.
            for (ILogicNode node = parent; node != null; node = GetParent(node)) {
                if (node == child) {
                    return false;
                }
            }
            return true;
        }

        public override bool Connect(ILogicNode output, ILogicNode input, ref bool dirtyNodeIndicies, Action<INodeConnection> onConnectionCreated = null)
        {
            if (!CanConnect(output, input)) {
                return false;
            }
            var child = input as TreeTask;
            child.ParentIndex = output.Index;
            // GetChildCount already includes the new child, so it is placed last. For example,
            // with 2 existing children it gets 2, and Move then reorders by position.
            child.SiblingIndex = (ushort)(GetChildCount(output) - 1);
            Move(output);
            // The error list is refreshed because the link changes which nodes are roots or have
            // children.
            OnCheckForErrors?.Invoke();
            return true;
        }

        public override bool Disconnect(ILogicNode output, ILogicNode input)
        {
            var child = input as TreeTask;
            // Only a child linked to this output can be disconnected.
            if (child == null || child.ParentIndex != output.Index) {
                return false;
            }
            child.ParentIndex = ushort.MaxValue;
            // The remaining siblings are renumbered to close the gap.
            Move(output);
            OnCheckForErrors?.Invoke();
            return true;
        }

        /// <summary>
        /// Orders the children of the parent from left to right.
        /// </summary>
        public override bool Move(ILogicNode parentNode)
        {
            var children = GetChildren(parentNode);
            var properties = Graph.LogicNodeProperties;
            children.Sort((a, b) => {
                // A node with no properties counts as x = 0.
                var ax = properties != null && a.Index < properties.Length ? properties[a.Index].Position.x : 0;
                var bx = properties != null && b.Index < properties.Length ? properties[b.Index].Position.x : 0;
                // Ties keep the previous order. For example, children at x 50 (sibling 0) and x 10
                // (sibling 1) swap, and the method returns true.
                return ax != bx ? ax.CompareTo(bx) : a.SiblingIndex.CompareTo(b.SiblingIndex);
            });
            var changed = false;
            for (int i = 0; i < children.Count; ++i) {
                changed |= children[i].SiblingIndex != i;
                children[i].SiblingIndex = (ushort)i;
            }
            return changed;
        }

        public override int GetChildCount(ILogicNode node)
        {
            return GetChildren(node).Count;
        }

        private List<TreeTask> GetChildren(ILogicNode node)
        {
            var children = new List<TreeTask>();
            if (Graph.LogicNodes != null) {
                foreach (var logicNode in Graph.LogicNodes) {
                    // Every node is scanned, since children are found only through their
                    // ParentIndex. The self check skips the node itself.
                    if (logicNode is TreeTask task && task.ParentIndex == node.Index && task != node) {
                        children.Add(task);
                    }
                }
            }
            return children;
        }

        public override bool CanCollapse(object node)
        {
            // Only a parent that has children can be collapsed.
            return node is IParentNode parent && GetChildCount(parent) > 0;
        }

        protected override void RemoveLinks(ushort removedIndex)
        {
            foreach (var node in Graph.LogicNodes) {
                if (!(node is TreeTask task)) {
                    continue;
                }
                // Children of the removed node become roots, and links above it move down by one
                // because the array shifted. For example, when index 3 is removed, parent 3
                // becomes none, parent 5 becomes 4 and parent 2 stays.
                if (task.ParentIndex == removedIndex) {
                    task.ParentIndex = ushort.MaxValue;
                } else if (task.ParentIndex != ushort.MaxValue && task.ParentIndex > removedIndex) {
                    task.ParentIndex--;
                }
            }
            // Each node's children are renumbered, because the removal may have left gaps.
            foreach (var node in Graph.LogicNodes) {
                Move(node);
            }
        }

        protected override void CopyLinks(ILogicNode from, ILogicNode to)
        {
            if (!(from is TreeTask source) || !(to is TreeTask target)) {
                return;
            }
            // The replacement takes the old node's place under the same parent.
            target.ParentIndex = source.ParentIndex;
            target.SiblingIndex = source.SiblingIndex;
            if (!(to is IParentNode)) {
                // The children of a replaced parent become roots.
                foreach (var child in GetChildren(from)) {
                    child.ParentIndex = ushort.MaxValue;
                }
            }
        }

        protected override void AddErrors(List<GraphError> errors)
        {
            if (Graph.LogicNodes == null) {
                return;
            }
            foreach (var node in Graph.LogicNodes) {
                // Nodes in a disabled part of the hierarchy are not checked.
                if (!IsNodeHierarchyEnabled(node)) {
                    continue;
                }
                var task = node as TreeTask;
                if (task == null) {
                    errors.Add(new GraphError(node, NodeName(node) + " is not a task: the graph belongs to another window."));
                    continue;
                }
                // Only a parentless task without an event is an error; one with an event is a
                // valid root.
                if (task.ParentIndex == ushort.MaxValue && !HasEvent(task)) {
                    errors.Add(new GraphError(task, NodeName(task) + " has no parent."));
                }
                // A parent node with no children is an error.
                if (task is IParentNode && GetChildCount(task) == 0) {
                    errors.Add(new GraphError(task, NodeName(task) + " has no children."));
                }
                // A stack with no tasks is an error.
                if (task is TaskStack stack && (stack.Tasks == null || stack.Tasks.Length == 0)) {
                    errors.Add(new GraphError(task, NodeName(task) + " holds no tasks."));
                }
            }
        }
    }

    public class TreeGraphWindow : GraphWindow
    {
        [MenuItem("Tools/Example/Tree Graph")]
        public static void Open()
        {
            // GetWindow reuses an open window of this type or opens a new one.
            GetWindow<TreeGraphWindow>(false, "Tree Graph");
        }

        public override IGraphEditor CreateGraphEditor() { return new TreeGraphEditor(this); }

        public override string GetAddNodeName(bool plural) { return plural ? "Tasks" : "Task"; }

        /// <summary>
        /// The types listed when adding a node. When a connection is dragged up from a child, the new node
        /// becomes its parent, so only parent types are listed.
        /// </summary>
        public override Type[] GetAddNodeTypes(bool parentTypes, bool fromTransition)
        {
            if (fromTransition) {
                // For a dragged connection, parentTypes set lists the task types, and otherwise
                // only parent node types are listed.
                return parentTypes ? new Type[] { typeof(TreeTask), typeof(StackableTask) } : new Type[] { typeof(IParentNode) };
            }
            // Outside a connection, events and script templates are offered besides tasks.
            return new Type[] { typeof(TreeTask), typeof(StackableTask), typeof(IEventNode), typeof(INodeTemplate) };
        }

        /// <summary>
        /// A stackable task is added inside a new stack.
        /// </summary>
        public override Type GetNodeTypeFromSelection(object selectedObject, Type baseType)
        {
            // The selection is either a type or an instance. A stackable task of either form is
            // placed as a TaskStack node.
            var type = selectedObject as Type ?? selectedObject.GetType();
            return typeof(StackableTask).IsAssignableFrom(type) ? typeof(TaskStack) : type;
        }

        public override Type GetPlaceholderNodeType(Type baseType, bool isLogicNode)
        {
            // Every placeholder is a PlaceholderTask, whatever the base type or node kind.
            return typeof(PlaceholderTask);
        }
    }
}
