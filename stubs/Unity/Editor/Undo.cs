// Stand-in for the Unity editor: the undo stack. Recording snapshots the serialized fields of an object; undo and redo write them back.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Undo
    {
        public delegate void UndoRedoCallback();

        public static UndoRedoCallback undoRedoPerformed;

        private enum Kind { Modify, AddComponent, DestroyComponent }

        private class Record
        {
            public Kind Kind;
            public Object Target;
            public GameObject Owner;
            public Type ComponentType;
            public Dictionary<FieldInfo, object> Before;
            public Dictionary<FieldInfo, object> After;
        }

        private class Group
        {
            public string Name;
            public readonly List<Record> Records = new List<Record>();
        }

        private static readonly List<Group> s_UndoStack = new List<Group>();
        private static readonly List<Group> s_RedoStack = new List<Group>();
        private static Group s_Current;

        /// <summary>Records the object's serialized state before it is changed.</summary>
        public static void RecordObject(Object objectToUndo, string name)
        {
            if (objectToUndo == null) { return; }
            // A second record of the same object, or another operation name, starts a new operation.
            if (s_Current != null && (s_Current.Name != name || s_Current.Records.Exists(r => r.Kind == Kind.Modify && ReferenceEquals(r.Target, objectToUndo)))) {
                s_Current = null;
            }
            CurrentGroup(name).Records.Add(new Record { Kind = Kind.Modify, Target = objectToUndo, Before = SerializedFields.Snapshot(objectToUndo) });
        }

        public static Component AddComponent(GameObject gameObject, Type type)
        {
            var component = gameObject.AddComponent(type);
            // Each added component is an operation of its own here, unlike Unity, where
            // Undo.AddComponent joins the current group.
            s_Current = null;
            CurrentGroup("Add Component").Records.Add(new Record { Kind = Kind.AddComponent, Target = component, Owner = gameObject, ComponentType = type });
            s_Current = null;
            return component;
        }

        /// <summary>Destroys the object; a destroyed component comes back (as a new component with its fields) on undo.</summary>
        public static void DestroyObjectImmediate(Object objectToUndo)
        {
            var component = objectToUndo as Component;
            // Only a destroyed component is recorded, so a destroyed game object or other object
            // cannot be brought back by undo here, unlike Unity.
            if (component != null) {
                s_Current = null;
                CurrentGroup("Destroy Object").Records.Add(new Record { Kind = Kind.DestroyComponent, Target = component, Owner = component.gameObject, ComponentType = component.GetType(), Before = SerializedFields.Snapshot(component) });
                s_Current = null;
            }
            Object.DestroyImmediate(objectToUndo);
        }

        /// <summary>Ends the current operation: the next record starts a new one.</summary>
        public static void IncrementCurrentGroup() { s_Current = null; }

        public static void PerformUndo()
        {
            s_Current = null;
            if (s_UndoStack.Count == 0) { return; }
            var group = s_UndoStack[s_UndoStack.Count - 1];
            s_UndoStack.RemoveAt(s_UndoStack.Count - 1);
            for (int i = group.Records.Count - 1; i >= 0; --i) {
                var record = group.Records[i];
                switch (record.Kind) {
                    case Kind.Modify:
                        if (record.Target == null) { break; }
                        record.After = SerializedFields.Snapshot(record.Target);
                        SerializedFields.Restore(record.Target, record.Before);
                        break;
                    case Kind.AddComponent:
                        if (record.Target == null) { break; }
                        record.After = SerializedFields.Snapshot(record.Target);
                        Object.DestroyImmediate(record.Target);
                        break;
                    case Kind.DestroyComponent:
                        Recreate(record, record.Before);
                        break;
                }
            }
            s_RedoStack.Add(group);
            undoRedoPerformed?.Invoke();
        }

        public static void PerformRedo()
        {
            s_Current = null;
            if (s_RedoStack.Count == 0) { return; }
            var group = s_RedoStack[s_RedoStack.Count - 1];
            s_RedoStack.RemoveAt(s_RedoStack.Count - 1);
            foreach (var record in group.Records) {
                switch (record.Kind) {
                    case Kind.Modify:
                        if (record.Target != null && record.After != null) { SerializedFields.Restore(record.Target, record.After); }
                        break;
                    case Kind.AddComponent:
                        Recreate(record, record.After);
                        break;
                    case Kind.DestroyComponent:
                        if (record.Target == null) { break; }
                        record.Before = SerializedFields.Snapshot(record.Target);
                        Object.DestroyImmediate(record.Target);
                        break;
                }
            }
            s_UndoStack.Add(group);
            undoRedoPerformed?.Invoke();
        }

        private static Group CurrentGroup(string name)
        {
            if (s_Current == null) {
                s_Current = new Group { Name = name };
                s_UndoStack.Add(s_Current);
                s_RedoStack.Clear();
            }
            return s_Current;
        }

        /// <summary>Adds the component again with the saved fields; records that named the old component now name the new one.</summary>
        private static void Recreate(Record record, Dictionary<FieldInfo, object> fields)
        {
            if (record.Owner == null) { return; }
            var old = record.Target;
            // The component comes back as a new object, so references held outside the undo
            // records still name the destroyed one, unlike Unity, which restores the destroyed
            // object itself.
            var component = record.Owner.AddComponent(record.ComponentType);
            if (fields != null) { SerializedFields.Restore(component, fields); }
            foreach (var stack in new[] { s_UndoStack, s_RedoStack }) {
                foreach (var group in stack) {
                    foreach (var r in group.Records) {
                        if (ReferenceEquals(r.Target, old)) { r.Target = component; }
                    }
                }
            }
            record.Target = component;
        }
    }
}
