/*
 * Checks that VariableUtility.SyncSubgraphVariables reshapes a graph's shared variables and groups
 * to match the subgraph its Subgraph property points to. TestGraph is a ScriptableObject that
 * holds its variables and groups only as settable properties, and its node, clone and
 * serialization members do nothing, so the sync call is the only thing that changes the arrays.
 * The test builds both graphs with CreateGraph, links them, runs the sync twice and reads the
 * graph's arrays after each run.
 */
using Opsive.GraphDesigner.Editor;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using UnityEngine;
using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// J40: VariableUtility keeps a graph's variables in step with its subgraph.
    /// </summary>
    public class RuntimeVariableUtilityTests
    {
        /// <summary>
        /// A graph that keeps its data in memory.
        /// </summary>
        private class TestGraph : ScriptableObject, IGraphComponent
        {
            public string Name { get; set; }
            public Object Parent => this;
            public int UniqueID => GetInstanceID();
            /// <summary>
            /// No nodes are exposed; the test only fills in variables, groups and the subgraph.
            /// </summary>
            public ILogicNode[] LogicNodes => null;
            public IEventNode[] EventNodes => null;
            public LogicNodeProperties[] LogicNodeProperties { get; set; }
            public NodeProperties[] EventNodeProperties { get; set; }
            public GroupProperties[] GroupProperties { get; set; }
            public ushort[] DisabledLogicNodes { get; set; }
            public ushort[] DisabledEventNodes { get; set; }
            public SharedVariable[] SharedVariables { get; set; }
            public SharedVariableGroup[] SharedVariableGroups { get; set; }
            public int Index { get; set; }
            public IGraph Subgraph { get; set; }

            public void AddNode(ILogicNode node) { }
            public void AddNode(IEventNode eventNode) { }
            public bool IsNodeEnabled(bool logicNode, int index) { return true; }
            public bool IsNodeActive(bool logicNode, int index) { return false; }
            public void Clone(IGraph other) { }
            /// <summary>
            /// Serialize writes nothing and Deserialize reports no change, so the arrays stay
            /// exactly as the sync call leaves them.
            /// </summary>
            public void Serialize() { }
            public bool Deserialize(bool force = false) { return false; }
        }

        private static TestGraph CreateGraph(SharedVariable[] variables, SharedVariableGroup[] groups)
        {
            // A ScriptableObject has to be made through CreateInstance rather than new; either
            // array may be null, as the first run's groups are.
            var graph = ScriptableObject.CreateInstance<TestGraph>();
            graph.SharedVariables = variables;
            graph.SharedVariableGroups = groups;
            return graph;
        }

        [Fact]
        public void GraphFollowsRemovedReorderedAndRetypedSubgraphVariables()
        {
            var target = new SharedVariable<string>() { Name = "Target" };
            var speed = new SharedVariable<float>() { Name = "Speed" };
            var subgraph = CreateGraph(new SharedVariable[] { target, speed }, null);
            var graphHealth = new SharedVariable<int>() { Name = "Health" };
            var graphTarget = new SharedVariable<string>() { Name = "Target" };
            // The graph starts out of step on purpose: Health has no subgraph match, Speed is an
            // int where the subgraph's is a float, and Target is last where the subgraph has it
            // first.
            var graph = CreateGraph(new SharedVariable[] { graphHealth, new SharedVariable<int>() { Name = "Speed" }, graphTarget }, null);
            graph.Subgraph = subgraph;

            // Health is gone, Speed changed its type and Target moved to the front.
            Assert.True(VariableUtility.SyncSubgraphVariables(graph));
            // Two entries, one for each subgraph variable, so Health is dropped.
            Assert.Equal(2, graph.SharedVariables.Length);
            // Same, not only equal: the graph's own Target instance is reused because its name and
            // type still match.
            Assert.Same(graphTarget, graph.SharedVariables[0]);
            // Speed gets a new float variable in place of the int one.
            Assert.IsType<SharedVariable<float>>(graph.SharedVariables[1]);

            // Null subgraph entries are skipped and keep their slot empty.
            subgraph.SharedVariables = new SharedVariable[] { target, null, speed };
            subgraph.SharedVariableGroups = new SharedVariableGroup[] { new SharedVariableGroup() { Name = "Motion" }, null };
            Assert.True(VariableUtility.SyncSubgraphVariables(graph));
            // The graph's slot 1 stays null, lining up with the null in the subgraph's slot 1.
            Assert.Null(graph.SharedVariables[1]);
            // Groups come over from the subgraph with their names, and the null group stays a null
            // slot.
            Assert.Equal("Motion", graph.SharedVariableGroups[0].Name);
            Assert.Null(graph.SharedVariableGroups[1]);
        }
    }
}
