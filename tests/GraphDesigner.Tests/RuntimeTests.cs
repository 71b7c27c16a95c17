using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// The rules of the runtime data that the editor's jobs rest on.
    /// </summary>
    public class RuntimeTests
    {
        /// <summary>
        /// A node with fields to watch.
        /// </summary>
        private class WatchedNode
        {
            public int m_Speed;
            public string m_Label;
        }

        /// <summary>
        /// A node whose watched field is declared by its base type.
        /// </summary>
        private class DerivedWatchedNode : WatchedNode { }

        private static readonly FieldInfo s_SpeedField = typeof(WatchedNode).GetField("m_Speed");
        private static readonly FieldInfo s_LabelField = typeof(WatchedNode).GetField("m_Label");

        private static LogicNodeProperties CreateLogicNodeProperties()
        {
            return new LogicNodeProperties(Guid.NewGuid(), new Vector2(10, 20), 0f, new LogicNodeProperties.NodeData(), "Node", null);
        }

        // J7 / J8: the copy made on every save keeps the GUID and shares no watched-field array with the original.
        [Fact]
        public void SaveCopyKeepsTheGuidAndIsDeep()
        {
            var properties = CreateLogicNodeProperties();
            properties.AddWatchedField(new WatchedNode(), -1, s_SpeedField, "Speed");

            var saved = new LogicNodeProperties(properties, true);
            Assert.Equal(properties.GuidString, saved.GuidString);
            Assert.NotSame(properties.WatchedElements, saved.WatchedElements);
            saved.WatchedElements[0].ObjectIndex = 3;
            Assert.Equal(-1, properties.WatchedElements[0].ObjectIndex);
        }

        // J27: watching a field, by object index and field name; removing it again.
        [Fact]
        public void WatchedFieldIsMatchedByObjectIndexAndField()
        {
            var properties = CreateLogicNodeProperties();
            var node = new WatchedNode();
            properties.AddWatchedField(node, -1, s_SpeedField, "Speed");
            properties.AddWatchedField(node, -1, s_SpeedField, "Speed");

            Assert.Single(properties.WatchedElements);
            Assert.True(properties.IsFieldWatched(node, -1, s_SpeedField));
            Assert.True(properties.IsFieldWatched(new DerivedWatchedNode(), -1, s_SpeedField));
            Assert.False(properties.IsFieldWatched(node, 0, s_SpeedField));
            Assert.False(properties.IsFieldWatched(node, -1, s_LabelField));
            Assert.False(properties.IsFieldWatched("not a node", -1, s_SpeedField));

            properties.AddWatchedField(node, 0, s_LabelField, "Label");
            properties.RemoveWatchedField(node, -1, "m_Speed");
            Assert.False(properties.IsFieldWatched(node, -1, s_SpeedField));
            Assert.True(properties.IsFieldWatched(node, 0, s_LabelField));
            properties.RemoveWatchedField(node, 0, "m_Label");
            Assert.Null(properties.WatchedElements);
        }

        // J27: the element records the type that declares the field, and an empty label falls back to the field name.
        [Fact]
        public void WatchedElementNamesTheDeclaringTypeAndFallsBackToTheFieldName()
        {
            var properties = CreateLogicNodeProperties();
            properties.AddWatchedField(new DerivedWatchedNode(), 2, s_LabelField, string.Empty);

            var element = properties.WatchedElements[0];
            Assert.Equal(2, element.ObjectIndex);
            Assert.Equal("m_Label", element.FieldName);
            Assert.Equal("m_Label", element.DisplayName);
            Assert.Equal(s_LabelField, Opsive.Shared.Utility.TypeUtility.GetType(element.ObjectType).GetField(element.FieldName));
        }

        // J36 / J37 / J41: a container writes its variables and groups into its serialized fields and reads them back.
        [Fact]
        public void ContainerRoundTripsItsVariablesAndGroups()
        {
            var container = (ProjectSharedVariables)ScriptableObject.CreateInstance(typeof(Runtime.Wrappers.ProjectSharedVariables));
            var target = new GameObject("Target");
            var binding = new SharedVariableBinding<string>() { Name = "Bound", Scope = SharedVariable.SharingScope.Project };
            typeof(SharedVariableBinding<string>).GetField("m_Object", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(binding, target);
            typeof(SharedVariableBinding<string>).GetField("m_Binding", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(binding, "UnityEngine.GameObject/name");
            container.SharedVariables = new SharedVariable[] {
                new SharedVariable<int>() { Name = "Count", Scope = SharedVariable.SharingScope.Project, Value = 5 },
                new SharedVariable<List<string>>() { Name = "Names", Scope = SharedVariable.SharingScope.Project, Value = new List<string> { "a", "b" } },
                binding,
            };
            container.SharedVariableGroups = new SharedVariableGroup[] { new SharedVariableGroup() { Name = "Group", Order = 1, Members = new List<string> { "Names" } } };
            container.Serialize();

            // Until the serialized data changes, Deserialize(false) keeps the live variables.
            ((SharedVariable<int>)container.SharedVariables[0]).Value = 9;
            Assert.False(container.Deserialize(false));
            Assert.Equal(9, container.GetVariable("Count").GetValue());

            Assert.True(container.Deserialize(true));
            var count = (SharedVariable<int>)container.GetVariable("Count");
            Assert.Equal(5, count.Value);
            Assert.Equal(SharedVariable.SharingScope.Project, count.Scope);
            Assert.Equal(new List<string> { "a", "b" }, container.GetVariable("Names").GetValue());
            var bound = (SharedVariableBinding<string>)container.GetVariable("Bound");
            Assert.Equal("UnityEngine.GameObject/name", bound.Binding);
            Assert.Equal("Target", bound.Value);
            bound.Value = "Renamed";
            Assert.Equal("Renamed", target.name);
            var group = Assert.Single(container.SharedVariableGroups);
            Assert.Equal("Group", group.Name);
            Assert.Equal(1, group.Order);
            Assert.Equal(new List<string> { "Names" }, group.Members);
        }

        // J38: group membership is kept by name, follows renames and inserts within the member range.
        [Fact]
        public void GroupMembershipFollowsInsertRemoveAndRename()
        {
            var a = new SharedVariable<int>() { Name = "A" };
            var b = new SharedVariable<int>() { Name = "B" };
            var c = new SharedVariable<int>() { Name = "C" };
            var group = new SharedVariableGroup();
            group.Insert(5, a);
            group.Insert(0, b);
            group.Insert(1, c);
            Assert.Equal(new List<string> { "B", "C", "A" }, group.Members);

            group.Remove(c);
            c.Name = "D";
            group.UpdateVariableName("A", "E");
            Assert.Equal(new List<string> { "B", "E" }, group.Members);
        }

        // J40: a graph's copy of a subgraph group matches the original until either changes.
        [Fact]
        public void GroupCopiesMatchByNameOrderAndMembers()
        {
            var group = new SharedVariableGroup() { Name = "G", Order = 2, Members = new List<string> { "A" } };
            var copy = new SharedVariableGroup() { Name = "G", Order = 2, Members = new List<string>(group.Members) };
            Assert.True(group == copy);
            copy.Members.Add("B");
            Assert.True(group != copy);
        }
    }
}
