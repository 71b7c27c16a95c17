using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.UIElements.Controls.Types;
using Unity.Entities.Serialization;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Controls
{
    /// <summary>
    /// UI Element which allows an EntityPrefabReference to be selected for a GameObject value.
    /// </summary>
    [ControlType(typeof(EntityPrefabReference))]
    public class EntityPrefabReferenceControl : TypeControlBase
    {
        /// <summary>
        /// Does the control use the label?
        /// </summary>
        public override bool UseLabel { get => true; }

        /// <summary>
        /// Returns the GameObject corresponding to the GUID
        /// </summary>
        /// <param name="assetGUID">The GUID of the GameObject asset.</param>
        /// <returns>GameObject</returns>
        private static GameObject GetGameObjectFromGUID(Unity.Entities.Hash128 assetGUID)
        {
            // Hash128 formats as the 32-character hex string that AssetDatabase uses for asset
            // GUIDs.
            var guidString = assetGUID.ToString();
            var path = AssetDatabase.GUIDToAssetPath(guidString);
            // A default or stale GUID maps to no asset path, so the field shows empty rather than
            // failing.
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            // Returns null if the asset at the path is not a GameObject.
            return AssetDatabase.LoadAssetAtPath<GameObject>(path);
        }

        /// <summary>
        /// Returns the UIElement associated with the control.
        /// </summary>
        /// <param name="input">Container for all of the TypeControl data.</param>
        /// <returns>The UIElement associated with this control.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            var objectField = new ObjectField();
            objectField.objectType = typeof(GameObject);
            objectField.style.flexShrink = objectField.style.flexGrow = 1;

            // GUID to GameObject & put to field
            var entityPrefabReference = (EntityPrefabReference)input.Value;
            // The field holds a GameObject, so the stored GUID is converted back to its prefab for
            // display.
            var gameObject = GetGameObjectFromGUID(entityPrefabReference.AssetGUID);
            objectField.SetValueWithoutNotify(gameObject);
            if (input.Field != null) {
                // Keeps the field in sync when the bound value changes elsewhere, without raising
                // a change event back into the data.
                System.Action<object> onBindingUpdateEvent = (object newValue) => {
                    if (newValue is EntityPrefabReference) {
                        var entityPrefabReference = (EntityPrefabReference)newValue;
                        objectField.SetValueWithoutNotify(GetGameObjectFromGUID(entityPrefabReference.AssetGUID));
                    }
                };
                // The binding lives only while the field is on a panel, so a detached inspector
                // stops receiving updates.
                objectField.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                objectField.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            objectField.RegisterValueChangedCallback(c => {
                
                var prefabObject = c.newValue as GameObject;
                if (prefabObject is GameObject) {
                    // Builds the reference from the prefab's asset GUID; the value stored is the
                    // reference, never the GameObject.
                    var prefabReference = new EntityPrefabReference(prefabObject);
                    if (!input.OnChangeEvent(prefabReference)) {
                        // A rejected change puts the previous object back so the field never shows
                        // a value that was not stored.
                        objectField.SetValueWithoutNotify(c.previousValue);
                    }
                } else {
                    // Clearing the field stores the default reference.
                    if (!input.OnChangeEvent(default(EntityPrefabReference))) {
                        objectField.SetValueWithoutNotify(c.previousValue);
                    }
                }

                // Stops the ObjectField's own change event reaching parent controls, which would
                // otherwise treat the GameObject as the value.
                c.StopPropagation();
            });

            return objectField;
        }
    }
}
