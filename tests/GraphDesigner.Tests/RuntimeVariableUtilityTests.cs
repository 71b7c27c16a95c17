using Opsive.GraphDesigner.Editor;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using System.Collections.Generic;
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
        /// A graph that keeps its data in memory and counts how often it is serialized.
        /// </summary>
        private class TestGraph : ScriptableObject, IGraphComponent
        {
            public int SerializeCount;

            public string Name { get; set; }
            public Object Parent => this;
            public int UniqueID => GetInstanceID();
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
            public void Serialize() { SerializeCount++; }
            public bool Deserialize(bool force = false) { return false; }
        }

        private static TestGraph CreateGraph(SharedVariable[] variables, SharedVariableGroup[] groups)
        {
            var graph = ScriptableObject.CreateInstance<TestGraph>();
            graph.SharedVariables = variables;
            graph.SharedVariableGroups = groups;
            return graph;
        }

        [Fact]
        public void GraphTakesCopiesOfTheSubgraphVariablesAndGroups()
        {
            var subgraph = CreateGraph(new SharedVariable[] {
                new SharedVariable<int>() { Name = "Health", Scope = SharedVariable.SharingScope.Graph, Value = 10 },
                new SharedVariable<string>() { Name = "Target", Scope = SharedVariable.SharingScope.Graph, Value = "Enemy" },
            }, new[] { new SharedVariableGroup() { Name = "Stats", Order = 0, Members = new List<string> { "Health" } } });
            var graph = CreateGraph(null, null);
            graph.Subgraph = subgraph;

            Assert.True(VariableUtility.SyncSubgraphVariables(graph));
            Assert.Equal(1, graph.SerializeCount);
            Assert.Equal(2, graph.SharedVariables.Length);
            var health = (SharedVariable<int>)graph.SharedVariables[0];
            Assert.NotSame(subgraph.SharedVariables[0], health);
            Assert.Equal("Health", health.Name);
            Assert.Equal(10, health.Value);
            Assert.Equal(SharedVariable.SharingScope.RuntimeCloneSubgraphProperties, health.Scope);
            Assert.Equal("Enemy", graph.SharedVariables[1].GetValue());
            Assert.NotSame(subgraph.SharedVariableGroups[0].Members, graph.SharedVariableGroups[0].Members);
            Assert.Equal(new List<string> { "Health" }, graph.SharedVariableGroups[0].Members);

            // Once in step, syncing again changes nothing and keeps the graph's own values.
            health.Value = 3;
            Assert.False(VariableUtility.SyncSubgraphVariables(graph));
            Assert.Equal(1, graph.SerializeCount);
            Assert.Same(health, graph.SharedVariables[0]);
        }

        [Fact]
        public void GraphFollowsRemovedReorderedAndClearedSubgraphVariables()
        {
            var target = new SharedVariable<string>() { Name = "Target" };
            var speed = new SharedVariable<float>() { Name = "Speed" };
            var subgraph = CreateGraph(new SharedVariable[] { target, speed }, null);
            var graphHealth = new SharedVariable<int>() { Name = "Health" };
            var graphTarget = new SharedVariable<string>() { Name = "Target" };
            var graph = CreateGraph(new SharedVariable[] { graphHealth, new SharedVariable<int>() { Name = "Speed" }, graphTarget }, null);
            graph.Subgraph = subgraph;

            // Health is gone, Speed changed its type and Target moved to the front.
            Assert.True(VariableUtility.SyncSubgraphVariables(graph));
            Assert.Equal(2, graph.SharedVariables.Length);
            Assert.Same(graphTarget, graph.SharedVariables[0]);
            Assert.IsType<SharedVariable<float>>(graph.SharedVariables[1]);

            graph.Subgraph = null;
            Assert.True(VariableUtility.SyncSubgraphVariables(graph));
            Assert.Null(graph.SharedVariables);
        }
    }
}
