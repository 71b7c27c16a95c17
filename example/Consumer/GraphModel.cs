// The example consumer's graph data: the live objects and their saved form through the shared serializer.
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Utility;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Example
{
    /// <summary>
    /// The saved form of a graph: every runtime object kept through the shared serializer.
    /// A new store is made on every save, so undo snapshots never share one.
    /// </summary>
    [Serializable]
    public class GraphStore
    {
        public string Name;
        public Serialization[] LogicNodes;
        public Serialization[] EventNodes;
        public Serialization[] LogicNodeProperties;
        public Serialization[] EventNodeProperties;
        public Serialization[] Groups;
        public Serialization[] Variables;
        public Serialization[] VariableGroups;
        public ushort[] DisabledLogicNodes;
        public ushort[] DisabledEventNodes;
    }

    /// <summary>
    /// The live objects of one graph, built from and saved to a GraphStore.
    /// </summary>
    public class GraphModel
    {
        /// <summary>
        /// Shared counter for UniqueID, so each new model, including each one built by Load or
        /// Copy, gets the next number.
        /// </summary>
        private static int s_NextID;

        public string Name = "Graph";
        public ILogicNode[] LogicNodes;
        public IEventNode[] EventNodes;
        public LogicNodeProperties[] LogicNodeProperties;
        public NodeProperties[] EventNodeProperties;
        public GroupProperties[] GroupProperties;
        public SharedVariable[] SharedVariables;
        public SharedVariableGroup[] SharedVariableGroups;
        public ushort[] DisabledLogicNodes;
        public ushort[] DisabledEventNodes;
        public int UniqueID = ++s_NextID;
        /// <summary>
        /// ushort.MaxValue is the value this file uses for "no node", as IndexOf returns for a
        /// missing node.
        /// </summary>
        public ushort ActiveNode = ushort.MaxValue;

        /// <summary>
        /// Appends the logic node and gives it its index. It enters unlinked (a pasted copy keeps no links of its
        /// original); the editor connects it.
        /// </summary>
        public void AddNode(ILogicNode node)
        {
            // A tree task is given no parent and a free node is given an empty transition array,
            // so any links copied with the node are dropped before it joins.
            if (node is TreeTask task) {
                task.ParentIndex = ushort.MaxValue;
            } else if (node is FreeNode state) {
                state.Connections = new Transition[0];
            }
            // The index is the length before appending. For example, with 3 nodes the new node
            // gets index 3, which matches its slot after Append.
            node.Index = (ushort)(LogicNodes == null ? 0 : LogicNodes.Length);
            LogicNodes = Append(LogicNodes, node);
        }

        /// <summary>
        /// Appends the event node.
        /// </summary>
        public void AddNode(IEventNode node)
        {
            EventNodes = Append(EventNodes, node);
        }

        public bool IsNodeEnabled(bool logicNode, int index)
        {
            var disabled = logicNode ? DisabledLogicNodes : DisabledEventNodes;
            // A null list means every node of that kind is enabled.
            return disabled == null || Array.IndexOf(disabled, (ushort)index) < 0;
        }

        public SharedVariable GetVariable(string name)
        {
            return VariableSerialization.Find(SharedVariables, name);
        }

        /// <summary>
        /// Saves the live objects. Node references become node indexes.
        /// </summary>
        public GraphStore Save()
        {
            // Perform nodes rebuild their override lists before saving, so the store matches their
            // current subgraph's variables.
            if (LogicNodes != null) {
                foreach (var node in LogicNodes) {
                    (node as Perform)?.SyncOverrides();
                }
            }
            var store = new GraphStore();
            store.Name = Name;
            // Only logic nodes get SaveReference. Their fields that point at other logic nodes are
            // written as indexes, while every other array is serialized with no callback.
            store.LogicNodes = SaveAll(LogicNodes, SaveReference);
            store.EventNodes = SaveAll(EventNodes, null);
            store.LogicNodeProperties = SaveAll(LogicNodeProperties, null);
            store.EventNodeProperties = SaveAll(EventNodeProperties, null);
            store.Groups = SaveAll(GroupProperties, null);
            store.Variables = VariableSerialization.Serialize(SharedVariables);
            store.VariableGroups = VariableSerialization.Serialize(SharedVariableGroups);
            // The arrays are cloned so that later edits to the model cannot change a saved store,
            // and snapshots stay independent.
            store.DisabledLogicNodes = DisabledLogicNodes == null ? null : (ushort[])DisabledLogicNodes.Clone();
            store.DisabledEventNodes = DisabledEventNodes == null ? null : (ushort[])DisabledEventNodes.Clone();
            return store;
        }

        /// <summary>
        /// Builds new live objects from the store.
        /// </summary>
        public static GraphModel Load(GraphStore store)
        {
            var model = new GraphModel();
            // A null store yields an empty model with the default name.
            if (store == null) {
                return model;
            }
            model.Name = store.Name ?? model.Name;
            // Reference fields are first read as raw indexes and recorded here with the object and
            // field that own them.
            var references = new List<(object target, FieldInfo field, object indexes)>();
            model.LogicNodes = LoadAll<ILogicNode>(store.LogicNodes, references);
            if (model.LogicNodes != null) {
                // Indexes are reset to array positions. These are the same positions SaveReference
                // wrote with IndexOf, so the recorded indexes point at the right nodes.
                for (int i = 0; i < model.LogicNodes.Length; ++i) {
                    model.LogicNodes[i].Index = (ushort)i;
                }
                // The node references are resolved once every node exists.
                foreach (var reference in references) {
                    // Resolution has to wait until the loop is done, because a node may refer to
                    // one that comes later in the array.
                    reference.field.SetValue(reference.target, ResolveReference(reference.field.FieldType, reference.indexes, model.LogicNodes));
                }
            }
            // Event nodes, properties and groups hold no node references, so they load without the
            // reference pass.
            model.EventNodes = LoadAll<IEventNode>(store.EventNodes, null);
            model.LogicNodeProperties = LoadAll<LogicNodeProperties>(store.LogicNodeProperties, null);
            model.EventNodeProperties = LoadAll<NodeProperties>(store.EventNodeProperties, null);
            model.GroupProperties = LoadAll<GroupProperties>(store.Groups, null);
            model.SharedVariables = VariableSerialization.DeserializeVariables(store.Variables);
            model.SharedVariableGroups = VariableSerialization.DeserializeGroups(store.VariableGroups);
            // The arrays are cloned so the model and the store do not share them.
            model.DisabledLogicNodes = store.DisabledLogicNodes == null ? null : (ushort[])store.DisabledLogicNodes.Clone();
            model.DisabledEventNodes = store.DisabledEventNodes == null ? null : (ushort[])store.DisabledEventNodes.Clone();
            return model;
        }

        /// <summary>
        /// A deep copy of any graph, made by a save and a load.
        /// </summary>
        public static GraphModel Copy(IGraph graph)
        {
            // The temporary model shares the graph's arrays, but Save only reads them. Load then
            // builds new objects, so the result shares no node objects with the graph.
            var model = new GraphModel();
            model.Name = graph.Name;
            // SaveReference looks up indexes in this array, so references are numbered by their
            // positions in the source graph.
            model.LogicNodes = graph.LogicNodes;
            model.EventNodes = graph.EventNodes;
            model.LogicNodeProperties = graph.LogicNodeProperties;
            model.EventNodeProperties = graph.EventNodeProperties;
            model.GroupProperties = graph.GroupProperties;
            model.SharedVariables = graph.SharedVariables;
            model.SharedVariableGroups = graph.SharedVariableGroups;
            model.DisabledLogicNodes = graph.DisabledLogicNodes;
            model.DisabledEventNodes = graph.DisabledEventNodes;
            return Load(model.Save());
        }

        private static T[] Append<T>(T[] array, T item)
        {
            var length = array == null ? 0 : array.Length;
            // Array.Resize makes a new array when given null, so a null array becomes a
            // one-element array. Callers must keep the returned array.
            Array.Resize(ref array, length + 1);
            array[length] = item;
            return array;
        }

        private static Serialization[] SaveAll<T>(T[] objects, Func<Type, FieldInfo, object, Serialization.ValidatedObject> callback)
        {
            // A null input stays null rather than becoming empty, so Load can restore the same
            // null.
            if (objects == null) {
                return null;
            }
            var saved = new Serialization[objects.Length];
            for (int i = 0; i < objects.Length; ++i) {
                saved[i] = Serialization.Serialize(objects[i], callback);
            }
            return saved;
        }

        private static T[] LoadAll<T>(Serialization[] saved, List<(object, FieldInfo, object)> references) where T : class
        {
            if (saved == null) {
                return null;
            }
            var objects = new T[saved.Length];
            for (int i = 0; i < saved.Length; ++i) {
                if (references == null) {
                    // Without a reference list, fields are read as they were saved. The as T cast
                    // leaves null for an object of another type.
                    objects[i] = saved[i].DeserializeFields(MemberVisibility.Public) as T;
                } else {
                    // ReferenceType makes the serializer read reference fields as ushort or
                    // ushort[]. The callback records those values and returns null, so the field
                    // stays empty until Load resolves it.
                    objects[i] = saved[i].DeserializeFields(MemberVisibility.Public, ReferenceType, (fieldObject, target, value) => {
                        var field = fieldObject as FieldInfo;
                        if (field != null && IsReference(field.FieldType, field)) {
                            references.Add((target, field, value));
                            return null;
                        }
                        return value;
                    }) as T;
                }
            }
            return objects;
        }

        /// <summary>
        /// Is the field a reference to other nodes of the graph (rather than a node kept by value)?
        /// </summary>
        private static bool IsReference(Type type, FieldInfo field)
        {
            // A field marked InspectNode holds its object by value even when that object is a
            // logic node. Such a field is saved in full, as TaskStack.Tasks is.
            if (field != null && field.GetCustomAttribute<InspectNodeAttribute>() != null) {
                return false;
            }
            // For arrays and lists, the element type decides whether the field is a node
            // reference.
            if (typeof(IList).IsAssignableFrom(type)) {
                return typeof(ILogicNode).IsAssignableFrom(Serializer.GetElementType(type, false));
            }
            return typeof(ILogicNode).IsAssignableFrom(type);
        }

        private static Type ReferenceType(Type type, FieldInfo field)
        {
            if (!IsReference(type, field)) {
                return type;
            }
            // A reference is saved as one index, or as an index array for a list field.
            return typeof(IList).IsAssignableFrom(type) ? typeof(ushort[]) : typeof(ushort);
        }

        private Serialization.ValidatedObject SaveReference(Type type, FieldInfo field, object value)
        {
            // With no field, as for a list element, the given type is used instead.
            var fieldType = field != null ? field.FieldType : type;
            if (!IsReference(fieldType, field)) {
                return new Serialization.ValidatedObject() { Type = fieldType, Obj = value };
            }
            if (typeof(IList).IsAssignableFrom(fieldType)) {
                var list = value as IList;
                // A null list saves as an empty index array.
                var indexes = new ushort[list == null ? 0 : list.Count];
                for (int i = 0; i < indexes.Length; ++i) {
                    // An element that is not a node, or no longer in the graph, becomes
                    // ushort.MaxValue. For example, [node 2, removed node] saves as [2, 65535].
                    indexes[i] = IndexOf(list[i] as ILogicNode);
                }
                return new Serialization.ValidatedObject() { Type = typeof(ushort[]), Obj = indexes };
            }
            return new Serialization.ValidatedObject() { Type = typeof(ushort), Obj = IndexOf(value as ILogicNode) };
        }

        /// <summary>
        /// The index of a node of this graph; a removed node is no longer referenced.
        /// </summary>
        private ushort IndexOf(ILogicNode node)
        {
            // The node is found with Array.IndexOf over the current logic nodes. A null node, or a
            // graph with no nodes, gives -1.
            var index = node == null || LogicNodes == null ? -1 : Array.IndexOf(LogicNodes, node);
            return index < 0 ? ushort.MaxValue : (ushort)index;
        }

        private static object ResolveReference(Type fieldType, object indexes, ILogicNode[] nodes)
        {
            if (indexes is ushort index) {
                // An index past the end, including ushort.MaxValue, resolves to null.
                return index < nodes.Length ? nodes[index] : null;
            }
            var list = indexes as IList;
            if (list == null) {
                return null;
            }
            var elementType = Serializer.GetElementType(fieldType, false);
            var resolved = new List<ILogicNode>();
            for (int i = 0; i < list.Count; ++i) {
                var nodeIndex = Convert.ToInt32(list[i]);
                // Out-of-range indexes and nodes that do not fit the element type are dropped. For
                // example, [2, 65535] resolves to a one-element collection.
                if (nodeIndex < nodes.Length && elementType.IsInstanceOfType(nodes[nodeIndex])) {
                    resolved.Add(nodes[nodeIndex]);
                }
            }
            if (fieldType.IsArray) {
                // The array is created with the field's exact element type so SetValue on the
                // field accepts it.
                var array = Array.CreateInstance(elementType, resolved.Count);
                for (int i = 0; i < resolved.Count; ++i) {
                    array.SetValue(resolved[i], i);
                }
                return array;
            }
            // An interface field gets a List of the element type. A concrete list type is created
            // with its parameterless constructor.
            var result = Activator.CreateInstance(fieldType.IsInterface ? typeof(List<>).MakeGenericType(elementType) : fieldType) as IList;
            foreach (var node in resolved) {
                result.Add(node);
            }
            return result;
        }
    }
}
