using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Entities;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Displays a list of shared variables and/or shared variable groups.
    /// </summary>
    public class SharedVariablesElement : VisualElement
    {
        private const int c_AddRowHeight = 21;
        private const string c_AddVariableSearchTitle = "Variables";
        private const string c_PropertyBindingName = "Binding";
        private const char c_PropertyNameSeperator = '/';
        private const int c_GroupIndentationAmount = 10;

        private EditorWindow m_EditorWindow;
        private ISharedVariableContainer m_VariableContainer;
        private SharedVariable.SharingScope m_Scope;
        private DefaultTextField m_NameField;
        private SplitButton m_AddButton;
        private List<ListElement> m_ListData;
        private DynamicReorderableList m_ReorderableList;
        private SharedVariable m_BoundVariable;
        private int m_HighlightedGroupIndex = -1;
        /// <summary>
        /// Simple data structure that stores some data about the type of element in the list.
        /// </summary>
        private struct ListElement
        { 
            [Tooltip("The index within the serialized variable or group array.")]
            public int Index;
            [Tooltip("The object that the element represents.")]
            public object Object;
        }

        public SharedVariable.SharingScope Scope { get { return m_Scope; } set { m_Scope = value; Refresh(true); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedVariablesElement"/> class.
        /// </summary>
        /// <param name="window">Reference to the graph editor.</param>
        /// <param name="container">A reference to the shared variable container.</param>
        /// <param name="scope">The element scope.</param>
        public SharedVariablesElement(EditorWindow window, ISharedVariableContainer container, SharedVariable.SharingScope scope) : this(window, container, scope, false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedVariablesElement"/> class.
        /// </summary>
        /// <param name="window">Reference to the graph editor.</param>
        /// <param name="container">A reference to the shared variable container.</param>
        /// <param name="scope">The element scope.</param>
        /// <param name="restrictEditing">Restricts editing.</param>
        public SharedVariablesElement(EditorWindow window, ISharedVariableContainer container, SharedVariable.SharingScope scope, bool restrictEditing)
        {
            m_EditorWindow = window;
            m_VariableContainer = container;
            m_Scope = scope;

            // With no container given, one is looked up for the scope but never created.
            if (m_VariableContainer == null) {
                m_VariableContainer = GetVariableContainer(false);
            }
            if (m_VariableContainer != null) {
                m_VariableContainer.Deserialize(false);
            }

            if (!restrictEditing) {
                var header = new VisualElement();
                header.style.minHeight = c_AddRowHeight;
                header.style.flexDirection = FlexDirection.Row;
                m_NameField = new DefaultTextField("(New Variable Name)");
                m_NameField.RegisterValueChangedCallback(c =>
                {
                    // The add button is enabled only while the typed name passes IsNameValid.
                    m_AddButton.PrimaryButton.SetEnabled(IsNameValid(c.newValue));
                });
                m_NameField.RegisterCallback<KeyDownEvent>(evt =>
                {
                    if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter) {
                        // Enter adds only when the add button is enabled, which reuses the same
                        // name check.
                        if (m_AddButton.PrimaryButton.enabledSelf) {
                            if (m_AddButton.SelectedIndex == 0) {
                                OnAddVariable();
                            } else {
                                AddVariableOrGroup(typeof(SharedVariableGroup), typeof(SharedVariableGroup), Vector2.zero);
                            }
                            evt.StopPropagation();
                            evt.PreventDefault();
                        }
                    }
                }, TrickleDown.NoTrickleDown);
                m_NameField.AddToClassList("flex-grow");
                header.Add(m_NameField);
                m_AddButton = new SplitButton("Add Variable", new string[] {"Variable", "Group"});
                m_AddButton.OnPrimaryButtonClicked += () =>
                {
                    if (m_AddButton.SelectedIndex == 0) {
                        OnAddVariable();
                    } else {
                        AddVariableOrGroup(typeof(SharedVariableGroup), typeof(SharedVariableGroup), Vector2.zero);
                    }
                };
                m_AddButton.OnOptionSelected += index =>
                {
                    if (index == 0) {
                        m_NameField.DefaultLabelText = "(New Variable Name)";
                        m_AddButton.PrimaryButton.text = "Add Variable";
                    } else { // Group.
                        m_NameField.DefaultLabelText = "(New Group Name)";
                        m_AddButton.PrimaryButton.text = "Add Group";
                    }
                    m_AddButton.PrimaryButton.SetEnabled(IsNameValid(m_NameField.value));
                };
                m_AddButton.PrimaryButton.SetEnabled(false);
                header.Add(m_AddButton);
                Add(header);
            }
            
            m_ReorderableList = new DynamicReorderableList(window, m_VariableContainer as Object, null, (parent,  index) =>
            { 
                parent.Add(new SharedVariableListElement(m_VariableContainer, this, restrictEditing));
            }, (parent, index) =>
            {
                var listElement = parent.ElementAt(0) as SharedVariableListElement;
                listElement.BindToElement(m_ListData[index].Object is SharedVariable ? ElementType.Variable : ElementType.Group, m_ListData[index].Index, m_VariableContainer);
            }, null, null, null, null, (startIndex, targetIndex) =>
            {
                // Dropping on the same index changes nothing, so saving and events are skipped.
                if (startIndex == targetIndex) {
                    return;
                }

                // Rebuild the group data so the changes live in the containers.
                RebuildVariableGroupData();
                // Subgraph variables are synced after the reorder so the parent and subgraph stay
                // aligned.
                var subgraphContainer = m_VariableContainer as IGraphComponent;
                if (subgraphContainer != null && subgraphContainer.Subgraph != null) {
                    VariableUtility.SyncSubgraphVariables(subgraphContainer);
                }

                Serialize();

                // Send an event indicating the SharedVariableContainer has been changed.
                GraphEventHandler.Invoke(GraphEventType.SharedVariableReorder, GetNestedVariableContainer());
                GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, m_VariableContainer);

                Refresh();
            }, (index, parent) => { 
                // Draw the background of the item depending on its type.
                var listElement = m_ListData[index];
                var elementType = listElement.Object is SharedVariable ? ElementType.Variable : ElementType.Group;
                if (elementType == ElementType.Group) {
                    AddSharedVariableGroupElement(listElement.Index, parent, false, null);
                } else {
                    AddSharedVariableElement(listElement.Index, parent);
                }
            }) {
                HighlightSelectedItem = false,
                HighlightHoveredItem = true,
                ReorderItemSource = false,
                ElementHeightBuffer = 3,
                EnableReorder = !restrictEditing,
                ReorderCallbacks = new ReorderableListReorderCallbacks(null, OnReorderElementMouseMove, OnReorderElementMouseUp, OnReorderElementCanReorder, OnReorderElementGroupCount),
                ShowReorderKnob = false,
            };
            Add(m_ReorderableList);

            Refresh(false);

            RegisterCallback<AttachToPanelEvent>(c =>
            {
                GraphEventHandler.RegisterEvent<IGraph>(GraphEventType.GraphSerialized, OnGraphSerialized);
                GraphEventHandler.RegisterEvent<SharedVariablesElement, ISharedVariableContainer>(GraphEventType.SharedVariableContainerChanged, OnContainerChanged);
                GraphEventHandler.RegisterEvent<SharedVariablesElement, ISharedVariableContainer>(GraphEventType.SharedVariableUpdateBinding, OnUpdateBinding);
            });
            RegisterCallback<DetachFromPanelEvent>(c =>
            {
                GraphEventHandler.UnregisterEvent<IGraph>(GraphEventType.GraphSerialized, OnGraphSerialized);
                GraphEventHandler.UnregisterEvent<SharedVariablesElement, ISharedVariableContainer>(GraphEventType.SharedVariableContainerChanged, OnContainerChanged);
                GraphEventHandler.UnregisterEvent<SharedVariablesElement, ISharedVariableContainer>(GraphEventType.SharedVariableUpdateBinding, OnUpdateBinding);
            });
        }

        /// <summary>
        /// Determines if the variable name is valid.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <returns>True if the variable name is valid.</returns>
        private bool IsNameValid(string name)
        {
            // "(none)" is reserved because it marks an empty binding in the popup.
            if (string.IsNullOrEmpty(name) || name.Equals("(none)")) {
                return false;
            }
            // The name has to be unique.
            if (m_AddButton.SelectedIndex == 0) { // Variable.
                var sharedVariables = m_VariableContainer?.SharedVariables;
                if (sharedVariables != null) {
                    for (int i = 0; i < sharedVariables.Length; ++i) {
                        if (sharedVariables[i].Name.Equals(name)) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a new element that displays the shared variable at the specified index.
        /// </summary>
        /// <param name="index">The index of the shared variable.</param>
        /// <param name="parent">The parent to attach the element to.</param>
        /// <param name="restrictEditing">Restricts editing.</param>
        /// <param name="onValidateChange">Event called when validating the change. Useful for undo.</param>
        /// <param name="onChangeEvent">Event that is called when the property is updated.</param>
        /// <param name="onResizeEvent">Event that is called when the property is resized.</param>
        /// <param name="onLabelTextFieldCreated">Event that is called when the label text field is created.</param>
        private void AddSharedVariableElement(int index, VisualElement parent, bool restrictEditing = false,
                                                Func<FieldInfo, object, bool> onValidateChange = null,
                                                Action<object> onChangeEvent = null, Action onResizeEvent = null,
                                                Action<LabelTextFieldControl> onLabelTextFieldCreated = null)
        {
            if (m_VariableContainer == null || m_VariableContainer.SharedVariables == null || m_VariableContainer.SharedVariables.Length <= index) {
                return;
            }
            var sharedVariable = m_VariableContainer.SharedVariables[index];
            if (sharedVariable == null) {
                return;
            }

            // Display the property editor if this is a property binding, otherwise display a reflected field.
            var isPropertyBinding = sharedVariable.GetType().IsGenericType &&
                                         sharedVariable.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(SharedVariableBinding<>));
            if (isPropertyBinding) {
                AddPropertyMapping(index, parent, onValidateChange, onChangeEvent, onResizeEvent, restrictEditing);
            } else {
                if (sharedVariable.GetType() == typeof(UnknownSharedVariable)) { // The variable may not exist because the type does not exist.
                    parent.Add(new Label("Unknown Variable " + sharedVariable.Name));
                } else {
                    // Display the shared variable value.
                    FieldInspectorView.AddFields(m_VariableContainer as Object, sharedVariable, MemberVisibility.Public, parent,
                                            (element, field) =>
                                            {
                                                // Wrap the element in a label with a TextField.
                                                LabelControl labelControl = null;
                                                Foldout foldout = null;
                                                // The "Value" field, shown either as a label or as a
                                                // foldout, gets the variable's editable name as its
                                                // label.
                                                if ((labelControl = element as LabelControl) != null && labelControl.Label.text == "Value" ||
                                                    (foldout = element as Foldout) != null && foldout.text == "Value")
                                                {
                                                    LabelTextFieldControl labelTextField = null;
                                                    labelTextField = new LabelTextFieldControl(sharedVariable.Name, string.Empty, labelControl?.Control, c =>
                                                    {
                                                        var oldName = sharedVariable.Name;
                                                        if (!UpdateVariableName(index, c)) {
                                                            labelTextField.Label.text = oldName;
                                                        }
                                                    });
                                                    labelTextField.Label.SetEnabled(!restrictEditing);
                                                    onLabelTextFieldCreated?.Invoke(labelTextField);
                                                    if (labelControl != null) {
                                                        element = labelTextField;
                                                    } else {
                                                        element = new VisualElement();
                                                        var header = new VisualElement();
                                                        header.AddToClassList("horizontal-layout");
                                                        element.Add(header);
                                                        var toggle = foldout.Q<Toggle>();
                                                        toggle.RegisterValueChangedCallback(c =>
                                                        {
                                                            // The EditorPrefs is used to store the foldout state.
                                                            var key = FieldInspectorView.GetPersistantFoldoutKey(foldout, m_VariableContainer as Object, sharedVariable, field);
                                                            EditorPrefs.SetBool(key, c.newValue);
                                                            // UI Toolkit doesn't support show/hide of the content. Do that manually.
                                                            foldout.contentContainer.style.display = (c.newValue ? DisplayStyle.Flex : DisplayStyle.None);
                                                            m_ReorderableList.Refresh();
                                                        });
                                                        toggle.text = string.Empty;
                                                        header.Add(toggle);
                                                        header.Add(labelTextField);
                                                        element.Add(foldout.contentContainer);
                                                    }
                                                }
                                                parent.Add(element);
                                            }, obj =>
                                            {
                                                if (onChangeEvent != null) {
                                                    onChangeEvent.Invoke(obj);
                                                }

                                                GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, m_VariableContainer);
                                            }, null, onValidateChange, false, onResizeEvent);
                }
            }

            // Indent the variable/binding if it is within a group.
            var sharedVariableGroup = GetGroup(sharedVariable);
            if (sharedVariableGroup != null) {
                parent.style.paddingLeft = c_GroupIndentationAmount;
            } else {
                parent.style.paddingLeft = 0;
            }
            // Only one variable's OnValueChange is subscribed at a time. Binding a new row
            // unsubscribes the last one, so value-change refreshes follow the most recently drawn
            // variable.
            if (m_BoundVariable != null) {
                m_BoundVariable.OnValueChange -= OnUpdatedVariableValue;
            } else {
                // The detach handler is registered only on the first binding, when m_BoundVariable
                // is still null. It unsubscribes whatever variable is bound at detach time.
                parent.RegisterCallback<DetachFromPanelEvent>(c =>
                {
                    m_BoundVariable.OnValueChange -= OnUpdatedVariableValue;
                });
            }
            m_BoundVariable = sharedVariable;
            m_BoundVariable.OnValueChange += OnUpdatedVariableValue;
        }

        /// <summary>
        /// The value of the shared variable has been updated.
        /// </summary>
        private void OnUpdatedVariableValue()
        {
            Refresh(false);
        }

        /// <summary>
        /// Adds a new element that displays the shared variable group at the specified index.
        /// </summary>
        /// <param name="index">The index of the shared variable group.</param>
        /// <param name="parent">The parent to attach the element to.</param>
        /// <param name="restrictEditing">Restricts editing.</param>
        /// <param name="onChangeEvent">Event that is called when the property is updated.</param>
        /// <param name="onLabelTextFieldCreated">Event that is called when the label text field is created.</param>
        private void AddSharedVariableGroupElement(int index, VisualElement parent, bool restrictEditing = false, Action<object> onChangeEvent = null, Action<LabelTextFieldControl> onLabelTextFieldCreated = null)
        {
            if (m_VariableContainer == null || m_VariableContainer.SharedVariableGroups == null || m_VariableContainer.SharedVariableGroups.Length <= index) {
                return;
            }
            var group = m_VariableContainer.SharedVariableGroups[index];
            if (group == null) {
                return;
            }

            var labelTextField = new LabelTextFieldControl(group.Name, c =>
            {
                group.Name = c;
                Serialize();

                if (onChangeEvent != null) {
                    onChangeEvent.Invoke(group);
                }
            });
            labelTextField.Label.style.unityFontStyleAndWeight = FontStyle.Bold;
            labelTextField.SetEnabled(!restrictEditing);
            parent.Add(labelTextField);

            if (onLabelTextFieldCreated != null) {
                onLabelTextFieldCreated(labelTextField);
            }

            // Groups will never be indented.
            parent.style.paddingLeft = 0;
        }

        /// <summary>
        /// Updates the name of the variable.
        /// </summary>
        /// <param name="index">The index of the variable.</param>
        /// <param name="name">The new name of the variable.</param>
        /// <returns>True if the variable name was updated.</returns>
        private bool UpdateVariableName(int index, string name)
        {
            if (!IsNameValid(name)) {
                return false;
            }

            var variableContainer = GetNestedVariableContainer();
            Undo.RecordObject(variableContainer as Object, "Change Variable Name");

            var sharedVariable = variableContainer.SharedVariables[index];
            var sharedVariableGroup = GetGroup(sharedVariable);
            // The group stores member names, so its entry is renamed before the variable. After
            // that the variable's old name no longer matches any member.
            if (sharedVariableGroup != null) {
                sharedVariableGroup.UpdateVariableName(sharedVariable.Name, name);
            }

            // Update any of the nodes that may refer to the variable.
            var oldName = sharedVariable.Name;
            sharedVariable.Name = name;
            // The scope is written again so the reference search below compares against the
            // container's scope.
            sharedVariable.Scope = variableContainer.VariableScope;
            variableContainer.SharedVariables[index] = sharedVariable;
            if (variableContainer is IGraph graph) {
                var nodes = graph.LogicNodes;
                if (nodes != null) {
                    for (int i = 0; i < nodes.Length; ++i) {
                        // Each node gets a fresh visited set, so objects shared between nodes may
                        // be walked again. Within one node the set stops cycles.
                        UpdateVariableName(nodes[i], oldName, sharedVariable, new HashSet<object>());
                    }
                }
            }

            Serialize();
            GraphEventHandler.Invoke(GraphEventType.SharedVariableRename, oldName, sharedVariable, variableContainer);
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);
            return true;
        }

        /// <summary>
        /// Updates the variable name within the provided object.
        /// </summary>
        /// <param name="obj">The object that possibly contains the variable with the old name.</param>
        /// <param name="prevName">The previous variable name.</param>
        /// <param name="sharedVariable">The shared variable.</param>
        /// <param name="checkedObjects">Cache of objects that have already been checked.</param>
        private void UpdateVariableName(object obj, string prevName, SharedVariable sharedVariable, HashSet<object> checkedObjects)
        {
            // The visited set guards against cyclic object graphs. Without it the reflection walk
            // could recurse forever.
            if (obj == null || checkedObjects.Contains(obj)) {
                return;
            }
            checkedObjects.Add(obj);

            // Check each field within the object.
            var fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; ++i) {
                // If for example a node has a collection of shared variables then the variable name needs to be updated within the collection.
                var fieldType = fields[i].FieldType;
                if (typeof(System.Collections.IList).IsAssignableFrom(fieldType)) {
                    var elementType = Serializer.GetElementType(fieldType);
                    // The variables can never be a value type (can't use references).
                    if (!elementType.IsValueType) {
                        var collection = fields[i].GetValue(obj) as System.Collections.IList;
                        if (collection == null) {
                            continue;
                        }

                        bool collectionContainsVariable = false;
                        for (int j = 0; j < collection.Count; ++j) {
                            var value = collection[j];
                            if (value == null) {
                                continue;
                            }
                            if (typeof(SharedVariable).IsAssignableFrom(value.GetType())) {
                                var variable = value as SharedVariable;
                                // Only references with the old name and the same scope are
                                // renamed. A same-named variable from another scope stays
                                // untouched.
                                if (variable.Name == prevName && variable.Scope == sharedVariable.Scope) {
                                    variable.Name = sharedVariable.Name;
                                    collection[j] = variable;
                                    collectionContainsVariable = true;
                                }
                            } else if (!elementType.IsValueType) {
                                UpdateVariableName(value, prevName, sharedVariable, checkedObjects);
                            }
                        }

                        // Assign the collection back if changes happened.
                        if (collectionContainsVariable) {
                            // The collection is assigned back in case the field's getter returned
                            // a copy, such as for an array of structs.
                            fields[i].SetValue(obj,  collection);
                        }
                    }
                }
                
                // If the field is a shared variable name then that field needs to be updated in addition to anything the variable can reference.
                if (!typeof(SharedVariable).IsAssignableFrom(fieldType)) {
                    // Non-variable reference fields are walked recursively to reach nested
                    // variables. Value-type fields are skipped because a boxed copy could not be
                    // written back.
                    if (!fieldType.IsValueType) {
                        UpdateVariableName(fields[i].GetValue(obj), prevName, sharedVariable, checkedObjects);
                    }
                } else {
                    var variable = fields[i].GetValue(obj) as SharedVariable;
                    if (variable != null && variable.Name == prevName && variable.Scope == sharedVariable.Scope) {
                        variable.Name = sharedVariable.Name;
                        fields[i].SetValue(obj, variable);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new mapping which is similar to a reflected field.
        /// </summary>
        /// <param name="index">The index of the shared variable.</param>
        /// <param name="parent">The parent to attach the element to.</param>
        /// <param name="onValidateChange">Event called when validating the change. Useful for undo.</param>
        /// <param name="onChangeEvent">Event that is called when the property is updated.</param>
        /// <param name="onResizeEvent">Event that is called when the property is resized.</param>
        /// <param name="restrictEditing">Restricts editing.</param>
        private void AddPropertyMapping(int index, VisualElement parent, Func<FieldInfo, object, bool> onValidateChange, Action<object> onChangeEvent, Action onResizeEvent, bool restrictEditing)
        {
            var sharedVariable = m_VariableContainer.SharedVariables[index];
            var objectField = sharedVariable.GetType().GetField("m_Object", BindingFlags.Instance | BindingFlags.NonPublic);
            if (objectField == null) {
                return;
            }
            FilterWindowPopupField popupField = null;
            var bindingProperty = sharedVariable.GetType().GetProperty(c_PropertyBindingName, BindingFlags.Public | BindingFlags.Instance);
            var propertyBinding = bindingProperty.GetGetMethod().Invoke(sharedVariable, null) as string;
            PropertyInfo selectedProperty = null;
            var options = new List<string>();
            var propertiesObject = objectField.GetValue(sharedVariable) as Object;
            // Determine the binding name to show in the popup.
            string bindingName;
            if (string.IsNullOrEmpty(propertyBinding)) { // The binding is null when it is first setup.
                bindingName = "(none)";
            } else {
                // A binding is stored as "TypeName/PropertyName". Index 0 is resolved to a type
                // and index 1 is the property shown. Example: "UnityEngine.Transform/position".
                var bindingParts = propertyBinding.Split(c_PropertyNameSeperator);
                bindingName = bindingParts[1];
                var bindingType = TypeUtility.GetType(bindingParts[0]);
                var bindingNameField = sharedVariable.GetType().GetField("m_Binding", BindingFlags.Instance | BindingFlags.NonPublic);
                var invalidProperty = false;
                if (bindingType != null && FilterWindow.IsValidPropertiesObject(propertiesObject)) {
                    selectedProperty = bindingType.GetProperty(bindingName, BindingFlags.Public | BindingFlags.Instance);
                    // The property must exist as a public instance member and its type must equal
                    // the variable's generic argument. Otherwise the stale binding and object are
                    // cleared.
                    if (selectedProperty == null || selectedProperty.PropertyType != sharedVariable.GetType().GetGenericArguments()[0]) {
                        invalidProperty = true;
                    }
                } else {
                    invalidProperty = true;
                }

                // Reset the binding if it is no longer valid.
                if (invalidProperty) {
                    bindingName = "(none)";
                    bindingNameField.SetValue(sharedVariable, string.Empty);
                    objectField.SetValue(sharedVariable, null);
                }
            }
            options.Add(bindingName);
            popupField = new FilterWindowPopupField(options, sharedVariable.GetType().GetGenericArguments()[0], FilterWindow.FilterType.Property, "Properties", false, selectedProperty, selectedObject =>
            {
                selectedProperty = selectedObject as PropertyInfo;
                popupField.value = (selectedProperty == null ? "(none)" : selectedProperty.Name);
                popupField.SelectedObject = selectedProperty;

                // An empty string marks "no binding", which the parsing above reads back as
                // "(none)".
                var binding = (selectedProperty == null ? string.Empty : selectedProperty.ReflectedType?.ToString() + c_PropertyNameSeperator.ToString() + selectedProperty.Name);
                var variableBindingField = sharedVariable.GetType().GetField("m_Binding", BindingFlags.Instance | BindingFlags.NonPublic);
                variableBindingField.SetValue(sharedVariable, binding);

                if (onChangeEvent != null) {
                    onChangeEvent.Invoke(binding);
                }
                GraphEventHandler.Invoke(GraphEventType.SharedVariableUpdateBinding, this, m_VariableContainer);
            }, propertiesObject);
            LabelTextFieldControl nameLabel = null;
            nameLabel = new LabelTextFieldControl(sharedVariable.Name, c =>
            {
                var oldName = sharedVariable.Name;
                if (!UpdateVariableName(index, c)) {
                    nameLabel.Label.text = oldName;
                }
            });
            nameLabel.Label.SetEnabled(!restrictEditing);
            parent.Add(nameLabel);
            FieldInspectorView.AddField(m_VariableContainer as Object, sharedVariable, "m_Object", parent,
                                        obj =>
                                        {
                                            // A new target object changes the property list, so
                                            // the popup is told about it before listeners refresh.
                                            popupField.PropertiesObject = objectField.GetValue(sharedVariable) as Object;
                                            if (onChangeEvent != null) {
                                                onChangeEvent.Invoke(obj);
                                            }

                                            GraphEventHandler.Invoke(GraphEventType.SharedVariableUpdateBinding, this, m_VariableContainer);
                                        }, onValidateChange, false, onResizeEvent);
            parent.Add(new LabelControl(c_PropertyBindingName, "The string path to the binding.", popupField));
        }

        #region Variable/Group Logic

        /// <summary>
        /// Handle the OnAddVariable event.
        /// </summary>
        private void OnAddVariable()
        {
            Vector2 position;
            if (EditorWindow.focusedWindow != null) {
                position = EditorWindow.focusedWindow.position.position + m_AddButton.worldBound.position + new Vector2(m_AddButton.layout.width / 2, m_AddButton.layout.height);
            } else {
                position = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
            }
            FilterWindow.ShowFilterWindow(m_EditorWindow, new SearchWindowContext(position),
                                                            new Type[] { typeof(SharedVariable)}, FilterWindow.FilterType.Class, c_AddVariableSearchTitle, true, null, AddVariableOrGroup);
        }

        /// <summary>
        /// Adds a new variable or group.
        /// </summary>
        /// <param name="selectedObject">The type of object to add.</param>
        /// <param name="baseType">The base class.</param>
        /// <param name="position">The position of the selected element.</param>
        private void AddVariableOrGroup(object selectedObject, Type baseType, Vector2 position)
        {
            if (m_VariableContainer == null) {
                // Create a new container when a graph or game object isn't selected.
                var graphWindow = m_EditorWindow as GraphWindow;
                if (graphWindow != null) {
                    // With no graph open but an object selected, a graph component is added to
                    // that object before the container is looked up.
                    if (graphWindow.Graph == null && Selection.activeGameObject != null) {
                        graphWindow.AddRemoveGraphComponent(true);
                    }
                }
                m_VariableContainer = GetVariableContainer(true);
                if (m_VariableContainer == null) {
                    Debug.LogError("Error: Unable to add variable. The container is null.");
                    return;
                }
            }
            var variableContainer = GetNestedVariableContainer();

            SharedVariable sharedVariable = null;
            var type = (Type)selectedObject;
            if (type == typeof(SharedVariableGroup)) {
                Undo.RecordObject(variableContainer as Object, "Add Group");

                var sharedVariableGroup = new SharedVariableGroup()
                {
                    Name = m_NameField.value,
                };
                var sharedVariableGroups = variableContainer.SharedVariableGroups;
                if (sharedVariableGroups == null) {
                    sharedVariableGroups = new SharedVariableGroup[1];
                } else {
                    Array.Resize(ref sharedVariableGroups, sharedVariableGroups.Length + 1);
                }
                // A new group is placed after every existing variable and group. Example: 3
                // variables and 1 existing group give Order 4 for the new group.
                sharedVariableGroup.Order = sharedVariableGroups.Length - 1 + (variableContainer.SharedVariables != null ? variableContainer.SharedVariables.Length : 0);
                sharedVariableGroups[sharedVariableGroups.Length - 1] = sharedVariableGroup;
                variableContainer.SharedVariableGroups = sharedVariableGroups;
            } else {
                Undo.RecordObject(variableContainer as Object, "Add Variable");

                Type sharedVariableType;
                if (typeof(SharedVariable).IsAssignableFrom(type)) {
                    sharedVariableType = type;
                } else {
                    sharedVariableType = typeof(SharedVariable<>).MakeGenericType(type);
                }
                sharedVariable = Activator.CreateInstance(sharedVariableType) as SharedVariable;
                sharedVariable.Name = m_NameField.value;
                sharedVariable.Scope = m_Scope;
                var sharedVariables = variableContainer.SharedVariables;
                if (sharedVariables == null) {
                    sharedVariables = new SharedVariable[1];
                } else {
                    Array.Resize(ref sharedVariables, sharedVariables.Length + 1);
                }
                sharedVariables[sharedVariables.Length - 1] = sharedVariable;
                variableContainer.SharedVariables = sharedVariables;
            }

            Serialize();

            if (sharedVariable != null) {
                var sharedVariables = variableContainer.SharedVariables;
                GraphEventHandler.Invoke(GraphEventType.SharedVariableAdd, sharedVariable, sharedVariables.Length - 1, variableContainer);
            }
            // The change event goes to other panels. This element ignores its own events in
            // OnContainerChanged and refreshes itself directly.
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);

            // Clearing the name fires the value callback, which disables the add button. The
            // explicit disable here covers variable mode.
            m_NameField.value = string.Empty;
            if (m_AddButton.SelectedIndex == 0) {
                m_AddButton.PrimaryButton.SetEnabled(false);
            }
            Refresh(false);
        }

        /// <summary>
        /// Returns the variable container. The visual element var container can be nested.
        /// </summary>
        /// <returns>The nested variable container.</returns>
        private ISharedVariableContainer GetNestedVariableContainer()
        {
            // Some containers may be nested (subgraph).
            var variableContainer = m_VariableContainer;
            // Edits target the subgraph's container when one is set.
            if (variableContainer is IGraphComponent graphComponent && graphComponent.Subgraph != null) {
                variableContainer = graphComponent.Subgraph as ISharedVariableContainer;
            }
            return variableContainer;
        }

        /// <summary>
        /// Toggles whether the property binding is enabled.
        /// </summary>
        /// <param name="index">The index of the variable.</param>
        private void TogglePropertyBindings(int index)
        {
            var sharedVariableType = m_VariableContainer.SharedVariables[index].GetType();
            var isPropertyBinding =sharedVariableType.IsGenericType &&
                                      sharedVariableType.GetGenericTypeDefinition().IsAssignableFrom(typeof(SharedVariableBinding<>));
            var variableType = sharedVariableType.IsGenericType ? sharedVariableType.GetGenericArguments()[0] : sharedVariableType;

            Type newType;
            if (isPropertyBinding) {
                // When the generic argument is itself a SharedVariable type, it is used directly
                // instead of being wrapped again.
                if (typeof(SharedVariable).IsAssignableFrom(variableType)) {
                    newType = variableType;
                } else {
                    newType = typeof(SharedVariable<>).MakeGenericType(variableType);
                }
            } else {
                newType = typeof(SharedVariableBinding<>).MakeGenericType(variableType);
            }
            ChangeVariableType(m_VariableContainer, index, newType);
        }

        /// <summary>
        /// Changes the Type of the variable.
        /// </summary>
        /// <param name="variableContainer">The container that holds the variable.</param>
        /// <param name="index">The index of the variable.</param>
        /// <param name="variableType">The new variable type.</param>
        private void ChangeVariableType(ISharedVariableContainer variableContainer, int index, Type variableType)
        {
            if (index < 0 || variableContainer.SharedVariables == null || index >= variableContainer.SharedVariables.Length) {
                return;
            }

            // No need to update if the same type.
            if (variableContainer.SharedVariables[index].GetType() == variableType) {
                return;
            }

            Undo.RecordObject(variableContainer as Object, "Change Variable Type");

            var sharedVariable = Activator.CreateInstance(variableType) as SharedVariable;
            sharedVariable.Name = variableContainer.SharedVariables[index].Name;
            sharedVariable.Scope = variableContainer.SharedVariables[index].Scope;
            variableContainer.SharedVariables[index] = sharedVariable;

            Serialize();
            GraphEventHandler.Invoke(GraphEventType.SharedVariableChangeType, index, sharedVariable, variableContainer);
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);
            Refresh();
        }

        /// <summary>
        /// Duplicates the described variable.
        /// </summary>
        /// <param name="index">The index of the variable.</param>
        private void DuplicateVariable(int index)
        {
            var variableContainer = GetNestedVariableContainer();
            if (index < 0 || variableContainer.SharedVariables == null || index >= variableContainer.SharedVariables.Length) {
                return;
            }

            Undo.RecordObject(variableContainer as Object, "Duplicate Variable");

            var sharedVariables = variableContainer.SharedVariables;
            var variableToCopy = sharedVariables[index];
            var newSharedVariable = Activator.CreateInstance(variableToCopy.GetType()) as SharedVariable;

            // Find a unique name
            var sharedVariableNames = new string[sharedVariables.Length];
            for (int i = 0; i < sharedVariables.Length; i++) {
                if (sharedVariables[i] != null) {
                    sharedVariableNames[i] = sharedVariables[i].Name;
                }
            }

            // Copy the object fields.
            var properties = variableToCopy.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var prop in properties) {
                 // Public read-write properties are copied, Name included. The unique name is set
                 // afterward to overwrite it.
                 if (prop.CanRead && prop.CanWrite) {
                    var copyValue = prop.GetValue(variableToCopy);
                    prop.SetValue(newSharedVariable, copyValue);
                }
            }

            // Push the rest of the variables down one index to insert the element at the next index.
            newSharedVariable.Name = ObjectNames.GetUniqueName(sharedVariableNames, variableToCopy.Name);
            Array.Resize(ref sharedVariables, sharedVariables.Length + 1);
            // Entries after the source shift down one slot, leaving index + 1 for the copy.
            // Example: copying index 1 of [a,b,c] gives [a,b,b',c].
            for (int i = sharedVariables.Length - 1; i > index + 1; --i) {
                sharedVariables[i] = sharedVariables[i - 1];
            }

            // Set the new variable after the copied variable.
            sharedVariables[index + 1] = newSharedVariable;
            variableContainer.SharedVariables = sharedVariables;

            var group = GetGroup(variableToCopy);
            if (group != null) {
                for (int i = 0; i < group.Members.Count; ++i) {
                    if (group.Members[i] == variableToCopy.Name) {
                        group.Insert(i + 1, newSharedVariable);
                        break;
                    }
                }

                // The sibling groups must update their order value.
                var sharedVariableGroups = variableContainer.SharedVariableGroups;
                var fixOrder = false;
                // Every group after the source's group gets an Order one higher, because the new
                // member adds a list row above them.
                for (int i = 0; i < sharedVariableGroups.Length; ++i) {
                    if (fixOrder) {
                        sharedVariableGroups[i].Order++;
                    }
                    if (sharedVariableGroups[i] == group) {
                        fixOrder = true;
                    }
                }
            } else {
                MoveGroups(variableContainer, m_ListData.FindIndex(element => element.Object is SharedVariable && element.Index == index), 1);
            }

            Serialize();
            GraphEventHandler.Invoke(GraphEventType.SharedVariableAdd, newSharedVariable, index + 1, variableContainer);
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);
            Refresh(false);
        }

        /// <summary>
        /// Removes the described variable.
        /// </summary>
        /// <param name="index">The index of the variable.</param>
        private void RemoveVariable(int index)
        {
            var variableContainer = GetNestedVariableContainer();
            if (index < 0 || variableContainer.SharedVariables == null || index >= variableContainer.SharedVariables.Length) {
                return;
            }

            Undo.RecordObject(variableContainer as Object, "Remove Variable");

            var sharedVariables = variableContainer.SharedVariables;
            var sharedVariable = sharedVariables[index];
            ArrayUtility.RemoveAt(ref sharedVariables, index);
            variableContainer.SharedVariables = sharedVariables;
            // The variable leaves its group and the groups below its row move up one row.
            Array.ForEach(variableContainer.SharedVariableGroups ?? new SharedVariableGroup[0], group => group.Remove(sharedVariable));
            MoveGroups(variableContainer, m_ListData.FindIndex(element => element.Object is SharedVariable && element.Index == index), -1);

            Serialize();
            GraphEventHandler.Invoke(GraphEventType.SharedVariableRemove, sharedVariable, variableContainer);
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);
            Refresh(false);
        }

        /// <summary>
        /// Moves the groups below the list row by the number of rows.
        /// </summary>
        private void MoveGroups(ISharedVariableContainer variableContainer, int row, int rows)
        {
            for (int i = 0; variableContainer.SharedVariableGroups != null && i < variableContainer.SharedVariableGroups.Length; ++i) {
                if (variableContainer.SharedVariableGroups[i].Order > row) {
                    variableContainer.SharedVariableGroups[i].Order += rows;
                }
            }
        }

        /// <summary>
        /// Duplicates the described variable group.
        /// </summary>
        /// <param name="index">The index of the variable group.</param>
        private void DuplicateGroup(int index)
        {
            var variableContainer = GetNestedVariableContainer();
            if (index < 0 || variableContainer.SharedVariableGroups == null || index >= variableContainer.SharedVariableGroups.Length) {
                return;
            }

            Undo.RecordObject(variableContainer as Object, "Duplicate Group");

            var sharedVariableGroups = variableContainer.SharedVariableGroups;
            var groupToCopy = sharedVariableGroups[index];
            var newSharedVariableGroup = new SharedVariableGroup();

            // Find a unique name
            var sharedVariableGroupNames = new string[sharedVariableGroups.Length];
            for (int i = 0; i < sharedVariableGroups.Length; i++) {
                if (sharedVariableGroups[i] != null) {
                    sharedVariableGroupNames[i] = sharedVariableGroups[i].Name;
                }
            }

            newSharedVariableGroup.Name = ObjectNames.GetUniqueName(sharedVariableGroupNames, groupToCopy.Name);
            // The copy is placed after the source group and all its members. Example: Order 2 with
            // 3 members gives Order 6.
            newSharedVariableGroup.Order = groupToCopy.Order + (groupToCopy.Members != null ? groupToCopy.Members.Count : 0) + 1;
            Array.Resize(ref sharedVariableGroups, sharedVariableGroups.Length + 1);
            // Groups after the insert slot shift down one slot and each gains one Order to make
            // room for the new row.
            for (int i = sharedVariableGroups.Length - 1; i > index + 1; --i) {
                sharedVariableGroups[i] = sharedVariableGroups[i - 1];
                sharedVariableGroups[i].Order = sharedVariableGroups[i].Order + 1;
            }
            sharedVariableGroups[index + 1] = newSharedVariableGroup;
            variableContainer.SharedVariableGroups = sharedVariableGroups;

            Serialize();
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);
            Refresh(false);
        }

        /// <summary>
        /// Removes the described variable group.
        /// </summary>
        /// <param name="index">The index of the variable group.</param>
        private void RemoveGroup(int index)
        {
            var variableContainer = GetNestedVariableContainer();
            if (index < 0 || variableContainer.SharedVariableGroups == null || index >= variableContainer.SharedVariableGroups.Length) {
                return;
            }

            Undo.RecordObject(variableContainer as Object, "Remove Group");

            var sharedVariableGroups = variableContainer.SharedVariableGroups;
            var order = sharedVariableGroups[index].Order;
            ArrayUtility.RemoveAt(ref sharedVariableGroups, index);
            variableContainer.SharedVariableGroups = sharedVariableGroups;
            MoveGroups(variableContainer, order, -1);

            Serialize();
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);
            Refresh(false);
        }

        /// <summary>
        /// Moves the element while it is being dragged.
        /// </summary>
        /// <param name="mouseDelta">How much the mouse has moved vertically.</param>
        /// <param name="elementIndex">The index of the current element.</param>
        /// <param name="hoverIndex">The index of the current element that the mouse is hovering over.</param>
        private void OnReorderElementMouseMove(float mouseDelta, int elementIndex, int hoverIndex)
        {
            // Repaint the color of the highlighted background.
            if (m_HighlightedGroupIndex != -1) {
                // Group highlight is cleared each move and set again only on the group about to be
                // joined.
                m_ReorderableList.ListItems[m_HighlightedGroupIndex].RemoveFromClassList(EditorGUIUtility.isProSkin ? "grouped-highlight-dark" : "grouped-highlight-light");
                m_HighlightedGroupIndex = -1;
            }

            // Display the highlighted vertical line in the correct spot. The element may be added to a group.
            var joinGroup = ShouldElementJoinGroup(elementIndex, hoverIndex, out SharedVariableGroup hoverGroup);
            m_ReorderableList.DropBar.style.left = (joinGroup ? c_GroupIndentationAmount : 0);

            // If the element being dragged is a group then all of the members within that group must follow the group in the drag.
            if (m_ListData[elementIndex].Object is SharedVariableGroup sharedVariableGroup) {
                if (sharedVariableGroup.Members != null) {
                    for (int i = 0; i < sharedVariableGroup.Members.Count; ++i) {
                        // Group members are assumed to follow the group row directly in the list.
                        var item = m_ReorderableList.ListItems[elementIndex + i + 1];
                        item.style.top = item.layout.y + mouseDelta;
                    }
                }
            } else if (m_ListData[hoverIndex].Object is SharedVariableGroup && joinGroup) { // Hover over the group if it is about to join it.
                m_ReorderableList.ListItems[hoverIndex].AddToClassList(EditorGUIUtility.isProSkin ? "grouped-highlight-dark" : "grouped-highlight-light");
                m_HighlightedGroupIndex = hoverIndex;
            }
        }

        /// <summary>
        /// The reorderable list has completed the drag.
        /// </summary>
        /// <param name="elementIndex">The index of the current element.</param>
        /// <param name="hoverIndex">The index of the current element that the mouse is hovering over.</param>
        private void OnReorderElementMouseUp(int elementIndex, int hoverIndex)
        {
            // Repaint the color of the highlighted background.
            if (m_HighlightedGroupIndex != -1) {
                m_ReorderableList.ListItems[m_HighlightedGroupIndex].RemoveFromClassList(EditorGUIUtility.isProSkin ? "grouped-highlight-dark" : "grouped-highlight-light");
                m_HighlightedGroupIndex = -1;
            }

            // If the element is a shared variables then it may need to be removed from its group.
            var wasGroupMember = false;
            if (m_ListData[elementIndex].Object is SharedVariable sharedVariable) {
                // Check if the element should join the nearest group.
                var joinGroup = ShouldElementJoinGroup(elementIndex, hoverIndex, out SharedVariableGroup hoverGroup);
                if (joinGroup && hoverGroup != null) {
                    if (AddElementToGroup(elementIndex, hoverIndex)) {
                        // The element is already been moved - no need to do it again.
                        return;
                    }
                }

                // The element shouldn't join the group.
                var group = GetGroup(sharedVariable);
                // A variable leaves its old group unless it is joining that same group again.
                if (group != null && (!joinGroup || group != hoverGroup || hoverGroup == null)) {
                    group.Remove(sharedVariable);
                    ClearAllBoundObjects();
                    wasGroupMember = true;
                }
            }

            // Only call the callback when the position has actually changed.
            var indexChange = hoverIndex - elementIndex;
            if (indexChange != 0) {
                // A group may need to move its members.
                int subIndexCount = 0;
                if (m_ListData[elementIndex].Object is SharedVariableGroup groupToMove) {
                    if (groupToMove.Members != null) {
                        subIndexCount = groupToMove.Members.Count;
                    }
                }

                // Move the item.
                int subIndex = 0;
                // A group drags its members with it, so subIndexCount + 1 entries move. When
                // moving down, the last member moves first to the lowest target slot. When moving
                // up, the group moves first. This keeps the group directly above its members.
                // Example: a group with 2 members at 0 dropped on 5 moves index 2 to 5, then 1 to
                // 4, then 0 to 3.
                for (int i = 0; i <= subIndexCount; ++i) {
                    int fromIndex = indexChange > 0 ? elementIndex + subIndexCount - i : elementIndex + i;
                    int toIndex = indexChange > 0 ? hoverIndex - subIndex : hoverIndex + subIndex;
                    UIElementsUtility.MoveItemInList(m_ListData, fromIndex, toIndex);
                    subIndex++;
                }
            } else if (wasGroupMember) {
                // When the position doesn't change, leaving a group still needs saving and
                // redrawing.
                Serialize();
                Refresh();
            }
        }

        /// <summary>
        /// Can the item move to the new index?
        /// </summary>
        /// <param name="elementIndex">The index of the current element.</param>
        /// <param name="hoverIndex">The index of the current element that the mouse is hovering over.</param>
        private bool OnReorderElementCanReorder(int elementIndex, int hoverIndex)
        {
            if (elementIndex < 0 || elementIndex >= m_ReorderableList.ListItems.Count) {
                return false;
            }

            // Validate if the dragged item is over the group.
            var draggedItemLayout = m_ReorderableList.ListItems[elementIndex].layout;
            var mouseYPosition = draggedItemLayout.y + draggedItemLayout.height / 2;

            // If the dragged item is out of the bounds of the reorderable list then the change is allowed.
            if (draggedItemLayout.y < 0 || draggedItemLayout.y > m_ReorderableList.ListItems[m_ReorderableList.ListItems.Count - 1].layout.yMax) {
                return true;
            }

            // Disable the ability to reorder if the mouse is within the group area of the hovered group. Proximity is used to make the area easier
            // to activate.
            for (int i = Math.Max(0, hoverIndex - 2); i <= Math.Min(m_ReorderableList.ListItems.Count - 1, hoverIndex + 2); ++i) {
                if (i == elementIndex) {
                    continue;
                }
                var listItemLayout = m_ReorderableList.ListItems[i].layout;
                var verticalOffset = listItemLayout.height / 5.0f;
                if (mouseYPosition >= listItemLayout.y + verticalOffset && mouseYPosition <= listItemLayout.yMax - verticalOffset) {
                    return false;
                }
            }

            // Joining into a group requires additional checks.
            if (hoverIndex < m_ReorderableList.ListItems.Count) {
                // Only allow groups to be added into non-groups.
                var draggedGroup = m_ListData[elementIndex].Object as SharedVariableGroup;
                if (draggedGroup != null) {
                    // If the example is originally within a group then it should allow to be placed outside that group.
                    var hoverVariable = m_ListData[hoverIndex].Object as SharedVariable;
                    if (hoverVariable != null) {
                        var sharedVariableGroup = GetGroup(hoverVariable);
                        if (sharedVariableGroup != null && sharedVariableGroup != draggedGroup) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the number of items within the group.
        /// </summary>
        /// <param name="elementIndex">The index of the current element.</param>
        /// <returns>The number of items within the group.</returns>
        private int OnReorderElementGroupCount(int elementIndex)
        {
            var sharedVariableGroup = m_ListData[elementIndex].Object as SharedVariableGroup;
            if (sharedVariableGroup != null) {
                return sharedVariableGroup.Members != null ? sharedVariableGroup.Members.Count : 0;
            }
            return 0;
        }

        /// <summary>
        /// Attempts to adds the element to the group.
        /// </summary>
        /// <param name="elementIndex">The index of the current element.</param>
        /// <param name="hoverIndex">The index of the current element that the mouse is hovering over.</param>
        /// <returns>True if the element was added to the group.</returns>
        private bool AddElementToGroup(int elementIndex, int hoverIndex)
        {
            if (elementIndex == hoverIndex) {
                return false;
            }

            // The element is just a list item if there are no groups.
            var variableContainer = GetNestedVariableContainer();
            if (variableContainer?.SharedVariableGroups == null || variableContainer?.SharedVariables == null || elementIndex < 0 || hoverIndex < 0 || elementIndex >= m_ListData.Count || hoverIndex >= m_ListData.Count) {
                return false;
            }

            // Get the shared variable group that the element should join.
            SharedVariableGroup sharedVariableGroup = null;
            var hoveredVariable = m_ListData[hoverIndex].Object as SharedVariable;
            if (hoveredVariable != null) {
                sharedVariableGroup = GetGroup(hoveredVariable);
            } else if (m_ListData[hoverIndex].Index < variableContainer.SharedVariableGroups.Length) {
                sharedVariableGroup = variableContainer.SharedVariableGroups[m_ListData[hoverIndex].Index];
            }
            if (sharedVariableGroup == null || m_ListData[elementIndex].Index >= variableContainer.SharedVariables.Length) {
                return false;
            }
            // Move the element into the group.
            var sharedVariable = variableContainer.SharedVariables[m_ListData[elementIndex].Index];

            // Remove the subject from the old group.
            var oldGroup = GetGroup(sharedVariable);
            if (oldGroup != null) {
                oldGroup.Remove(sharedVariable);
            }

            // The group has already been added but the member isn't added yet. Move the hoverIndex to that location.
            var groupIndex = -1;
            for (int i = 0; i < m_ListData.Count; ++i) {
                if (m_ListData[i].Object is SharedVariableGroup listGroup && listGroup == sharedVariableGroup) {
                    groupIndex = i;
                    break;
                }
            }

            // The element is initially below the group so all of the indexes need to be pushed down as the variable will be added to group.
            hoverIndex = Mathf.Clamp(hoverIndex, groupIndex + (elementIndex > hoverIndex ? 1 : 0), groupIndex + (sharedVariableGroup.Members != null ? sharedVariableGroup.Members.Count : 0));
            // The member position is the offset below the group row, clamped to the member range.
            // Example: a group at 4 and hover at 6 give insert position 1.
            sharedVariableGroup.Insert(Mathf.Clamp(hoverIndex - groupIndex - 1, 0, sharedVariableGroup.Members != null ? sharedVariableGroup.Members.Count : 0), sharedVariable);
            ClearAllBoundObjects();
            var groupListElement = m_ListData[groupIndex];
            groupListElement.Object = sharedVariableGroup;
            m_ListData[groupIndex] = groupListElement;
            // The list entry moves after the membership change, so RebuildVariableGroupData writes
            // the new order and Order values from m_ListData.
            UIElementsUtility.MoveItemInList(m_ListData, elementIndex, hoverIndex);

            // The elements have to be serialized back to their respective list.
            RebuildVariableGroupData();
            GraphEventHandler.Invoke(GraphEventType.SharedVariableContainerChanged, this, variableContainer);

            Serialize();
            Refresh();
            return true;
        }

        /// <summary>
        /// Returns the group that holds the specified shared variable.
        /// </summary>
        /// <param name="sharedVariable">The shared variable that indicates which group is requested.</param>
        /// <returns>The group that holds the shared variable.</returns>
        internal SharedVariableGroup GetGroup(SharedVariable sharedVariable)
        {
            // Membership is matched by variable name, not by reference. Renames must update the
            // group's member list too, or the variable drops out of its group.
            var variableContainer = GetNestedVariableContainer();
            if (sharedVariable == null || variableContainer?.SharedVariableGroups == null) {
                return null;
            }

            for (int i = 0; i < variableContainer.SharedVariableGroups.Length; ++i) {
                var group = variableContainer.SharedVariableGroups[i];
                if (group.Members != null && group.Members.Contains(sharedVariable.Name)) {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if the element should join the hover group.
        /// </summary>
        /// <param name="elementIndex">The index of the current element.</param>
        /// <param name="hoverIndex">The index of the current element that the mouse is hovering over.</param>
        /// <param name="hoverGroup">The group that could be joined.</param>
        /// <returns>True if the element should join the hover group.</returns>
        private bool ShouldElementJoinGroup(int elementIndex, int hoverIndex, out SharedVariableGroup hoverGroup)
        {
            hoverGroup = null;
            if (hoverIndex < 0 || hoverIndex >= m_ListData.Count) {
                return false;
            }
            // No group join while the dragged item is above the list or more than two thirds below
            // its bottom edge.
            if (m_ReorderableList.ListItems[elementIndex].layout.y < 0 ||
                m_ReorderableList.ListItems[elementIndex].layout.yMax - m_ReorderableList.ListItems[elementIndex].layout.height / 3.0f > m_ReorderableList.contentRect.yMax) {
                return false;
            }

            // If the mouse is hovering over a group member then the mouse must also be within a certain x value within the group.
            // Where the mouse is within the group but outside of the member determines where the element being dragged will be placed.
            hoverGroup = GetGroup(m_ListData[hoverIndex].Object as SharedVariable);
            if (hoverGroup != null) {
                if (IsLastMemberOfGroup(elementIndex, hoverIndex)) {
                    var localPosition = m_ReorderableList.WorldToLocal(Event.current.mousePosition);
                    // The last member of a group joins only when the mouse is at least 20px in.
                    // Farther left drops the item below the group.
                    return localPosition.x >= 20; // An indentation requires 20px.
                }
                return true;
            }

            // The element can also join the hover group if the hover group is expanded (hovering over the group title) or if the current element is underneath the group bar.
            hoverGroup = m_ListData[hoverIndex].Object as SharedVariableGroup;
            // Hovering on a group header joins it when the drop bar is hidden or when the dragged
            // item's bottom is below the header's bottom.
            return hoverGroup != null && (m_ReorderableList.DropBar.style.display == DisplayStyle.None || m_ReorderableList.ListItems[elementIndex].layout.yMax > m_ReorderableList.ListItems[hoverIndex].layout.yMax);
        }

        /// <summary>
        /// Returns true if the specified element is the last member of a group.
        /// </summary>
        /// <param name="elementIndex">The index of the current element.</param>
        /// <param name="hoverIndex">The index of the current element that the mouse is hovering over.</param>
        /// <returns>True if the element is the last member of a group.</returns>
        private bool IsLastMemberOfGroup(int elementIndex, int hoverIndex)
        {
            if (hoverIndex < 0 || hoverIndex >= m_ListData.Count) {
                return false;
            }

            var sharedVariable = m_ListData[hoverIndex].Object as SharedVariable;
            if (sharedVariable == null) {
                return false;
            }
            var sharedVariableGroup = GetGroup(sharedVariable);
            if (sharedVariableGroup == null) {
                return false;
            }

            // All of the child variables are last if this is the last item in the list.
            if (hoverIndex == m_ListData.Count - 1) {
                return m_ReorderableList.ListItems[elementIndex].layout.yMax > m_ReorderableList.contentRect.yMax;
            }

            // Determine if the hover index is the last group member.
            var groupIndex = -1;
            for (int i = 0; i < m_ListData.Count; ++i) {
                if (m_ListData[i].Object is SharedVariableGroup listGroup && listGroup == sharedVariableGroup) {
                    groupIndex = i;
                    break;
                }
            }
            if (groupIndex == -1) {
                return false;
            }

            // The last member sits at the group row plus its member count. Example: a group at 3
            // with 2 members has its last member at 5.
            return hoverIndex == groupIndex + sharedVariableGroup.Members?.Count;
        }

        /// <summary>
        /// Updates the selection within the list.
        /// </summary>
        public void UpdateSelection()
        {
            if (m_Scope != SharedVariable.SharingScope.GameObject) {
                return;
            }

            Refresh(true);
        }

        /// <summary>
        /// Clears the GraphVariables container from all SharedVariables. This can be used to remove bound references to objects that are selected in the hierarchy when graph changes.
        /// </summary>
        public void ClearGraphVariables()
        {
            if (m_Scope != SharedVariable.SharingScope.Graph) {
                return;
            }

            m_VariableContainer = null;
            m_ReorderableList.Refresh(null);
        }

        /// <summary>
        /// Refreshes the items within the list.
        /// </summary>
        /// <param name="updateContainer">Update the variable container?</param>
        public void Refresh(bool updateContainer)
        {
            // An inspector (no window) keeps the container it was opened on.
            if (updateContainer && m_EditorWindow != null) {
                m_VariableContainer = GetVariableContainer(false);
                if (m_VariableContainer != null) {
                    // Update any containers references within the list element.
                    var listItems = m_ReorderableList.ListItems;
                    for (int i = 0; i < listItems.Count; ++i) {
                        var listElement = listItems[i].ItemContents.ElementAt(0) as SharedVariableListElement;
                        listElement.VariableContainer = m_VariableContainer;
                    }
                }
            }

            if (m_VariableContainer == null) {
                m_ReorderableList.Refresh(null);
            } else {
                // The list is rebuilt from scratch: variables first in array order, then each
                // group is inserted at its Order. Example: three variables and a group with Order
                // 1 gives [v0, G, v1, v2]. An Order below zero or beyond the current count appends
                // the group at the end. Groups are inserted in array order, so each later Order is
                // read against a list that already holds the earlier groups.
                // The rows hold the objects that edits change: a subgraph's when the graph points at one.
                m_ListData = new List<ListElement>();
                var sharedVariables = GetNestedVariableContainer().SharedVariables;
                if (sharedVariables != null) {
                    for (int i = 0; i < sharedVariables.Length; ++i) {
                        if (sharedVariables[i] == null) {
                            continue;
                        }
                        m_ListData.Add(new ListElement() { Index = i, Object = sharedVariables[i] });
                    }
                }
                // All elements are in their respective lists. They need to be sorted by the order value.
                var sharedVariableGroups = GetNestedVariableContainer().SharedVariableGroups;
                if (sharedVariableGroups != null) {
                    for (int i = 0; i < sharedVariableGroups.Length; ++i) {
                        var group = sharedVariableGroups[i];
                        if (group == null) {
                            continue;
                        }
                        int order;
                        // The bounds check allows Order equal to the count, which means insert at
                        // the end.
                        if (group.Order >= 0 && group.Order <= m_ListData.Count) {
                            order = group.Order;
                        } else {
                            order = m_ListData.Count;
                        }
                        m_ListData.Insert(order, new ListElement() { Index = i, Object = group });
                        order++;
                    }
                }

                m_ReorderableList.Refresh(m_ListData);
            }
        }

        /// <summary>
        /// Returns the variable container.
        /// </summary>
        /// <param name="createContainer">Should the container be created if it doesn't exist?</param>
        /// <returns>The variable container.</returns>
        private ISharedVariableContainer GetVariableContainer(bool createContainer)
        {
            switch (m_Scope) {
                case SharedVariable.SharingScope.Graph:
                    var graphWindow = m_EditorWindow as GraphWindow;
                    if (graphWindow == null) {
                        return null;
                    }
                    // A graph that points at a subgraph shows the subgraph's variables.
                    if (graphWindow.Graph is IGraphComponent graphComponent && graphComponent.Subgraph != null) {
                        VariableUtility.SyncSubgraphVariables(graphComponent);
                    }
                    return graphWindow.Graph as ISharedVariableContainer;
                case SharedVariable.SharingScope.GameObject:
                    var openGraphWindow = m_EditorWindow as GraphWindow;
                    GameObject gameObject;
                    // If the window is open then use that Game Object instead. This will remove the editor need to select the object.
                    if (openGraphWindow != null && openGraphWindow.Graph != null && openGraphWindow.Graph.Parent is GameObject) {
                        gameObject = openGraphWindow.Graph.Parent as GameObject;
                    } else {
                        gameObject = Selection.activeGameObject;
                    }
                    if (gameObject == null) {
                        return null;
                    }

                    var gameObjectSharedVariables = gameObject.GetComponent<GameObjectSharedVariables>();
                    if (createContainer && gameObjectSharedVariables == null) {
                        // The component type is resolved by name.
                        gameObjectSharedVariables = gameObject.AddComponent(TypeUtility.GetType("Opsive.GraphDesigner.Runtime.Wrappers.GameObjectSharedVariables")) as GameObjectSharedVariables;
                    }
                    if (gameObjectSharedVariables != null) {
                        gameObjectSharedVariables.Deserialize(false);
                    }
                    return gameObjectSharedVariables;
                case SharedVariable.SharingScope.Scene:
                    // The first scene container found is used. If none exists, a new one is made
                    // on a new object named "Shared Variables".
                    var sceneSharedVariables = UnityEngine.Object.FindFirstObjectByType<SceneSharedVariables>();
                    if (createContainer && sceneSharedVariables == null) {
                        var sharedVariablesObject = new GameObject("Shared Variables");
                        sceneSharedVariables = sharedVariablesObject.AddComponent(TypeUtility.GetType("Opsive.GraphDesigner.Runtime.Wrappers.SceneSharedVariables")) as SceneSharedVariables;
                    }
                    if (sceneSharedVariables != null) {
                        sceneSharedVariables.Deserialize(false);
                    }
                    return sceneSharedVariables;
                case SharedVariable.SharingScope.Project:
                    var projectSharedVariables = ProjectSharedVariables.Instance;
                    if (projectSharedVariables == null && createContainer) {
                        var type = TypeUtility.GetType("Opsive.GraphDesigner.Runtime.Wrappers.ProjectSharedVariables");
                        if (type == null) {
                            Debug.Log($"Unable to find Opsive.GraphDesigner.Runtime.Variables.ProjectSharedVariables. Has it been included in the build?");
                            return projectSharedVariables;
                        }
                        // This instance is used only if it is saved as the asset below.
                        projectSharedVariables = ScriptableObject.CreateInstance(type) as ProjectSharedVariables;
                        if (!System.IO.Directory.Exists(Application.dataPath + "/Opsive/GraphDesigner/Resources")) {
                            System.IO.Directory.CreateDirectory(Application.dataPath + "/Opsive/GraphDesigner/Resources");
                        }
                        // An existing asset file is never overwritten. The instance created here
                        // is then returned without being saved.
                        if (!System.IO.File.Exists(Application.dataPath + "/Opsive/GraphDesigner/Resources/ProjectSharedVariables.asset")) {
                            AssetDatabase.CreateAsset(projectSharedVariables, "Assets/Opsive/GraphDesigner/Resources/ProjectSharedVariables.asset");
                            UnityEditor.EditorUtility.DisplayDialog("Created Project Variables", "Project Variables asset created at:\n\nAssets/Opsive/GraphDesigner/Resources/ProjectSharedVariables.asset\n\nNote: Copy this file to transfer project variables between projects.", "OK");
                        }
                    }
                    if (projectSharedVariables != null) {
                        projectSharedVariables.Deserialize(false);
                    }
                    return projectSharedVariables;
            }
            return null;
        }

        /// <summary>
        /// Rebuild data to preserve the index positions within a group.
        /// </summary>
        private void RebuildVariableGroupData()
        {
            var variableContainer = GetNestedVariableContainer();
            var variableCount = 0;
            var groupCount = 0;
            var lastIndex = 0;
            // This walks the displayed order and writes variables and groups back into their
            // arrays in that order, so the arrays must already be the same length as the list's
            // variables and groups. Each list entry's Index is reset to its new array slot. A
            // group's Order becomes its list position, which Refresh then uses to place it again.
            for (int i = 0; i < m_ListData.Count; ++i) {
                if (m_ListData[i].Object is SharedVariable sharedVariable) {
                    variableContainer.SharedVariables[variableCount] = sharedVariable;
                    lastIndex = variableCount;
                    variableCount++;
                } else if (m_ListData[i].Object is SharedVariableGroup sharedVariableGroup) {
                    // Order is the absolute list position, with variables and other groups counted
                    // in. Example: [v0, G, v1] gives G an Order of 1.
                    sharedVariableGroup.Order = i;
                    variableContainer.SharedVariableGroups[groupCount] = sharedVariableGroup;
                    lastIndex = groupCount;
                    groupCount++;
                }
                var listElement = m_ListData[i];
                listElement.Index = lastIndex;
                m_ListData[i] = listElement;
            }
        }

        /// <summary>
        /// Serializes the variable container.
        /// </summary>
        private void Serialize()
        {
            var graphWindow = m_EditorWindow as GraphWindow;
            // A subgraph container is serialized as well as the outer container, so edits made
            // through the nested container persist.
            var graphComponent = graphWindow?.Graph as IGraphComponent;
            if (graphComponent != null && graphComponent.Subgraph != null) {
                graphComponent.Subgraph.Serialize();
            }
            m_VariableContainer.Serialize();
            Shared.Editor.Utility.EditorUtility.SetDirty(m_VariableContainer as Object);
            // The graph then takes the subgraph's edited variables.
            if (graphComponent != null && graphComponent.Subgraph != null) {
                VariableUtility.SyncSubgraphVariables(graphComponent);
            }
        }

        /// <summary>
        /// A element in the list has changed.
        /// </summary>
        /// <param name="element">The element that has changed.</param>
        /// <param name="container">The container.</param>
        private void OnContainerChanged(SharedVariablesElement element, ISharedVariableContainer container)
        {
            // Events raised by this element are ignored. Events for another container pass only
            // when it is this container's subgraph or parent.
            if (element == this || container != m_VariableContainer && !IsSubgraphContainer(container)) {
                return;
            }
            Refresh(false);
        }

        /// <summary>
        /// A variable has updated its binding. Without this the compare properties have to be continuously checked.
        /// </summary>
        /// <param name="element">The element that has changed.</param>
        /// <param name="container">The container.</param>
        private void OnUpdateBinding(SharedVariablesElement element, ISharedVariableContainer container)
        {
            if (element == this || container != m_VariableContainer && !IsSubgraphContainer(container)) {
                return;
            }
            Refresh(false);
        }

        /// <summary>
        /// Is the specified container a parent/child of this container?
        /// </summary>
        /// <param name="container">The container to compare.</param>
        /// <returns>True if the container is a parent/child of this container.</returns>
        private bool IsSubgraphContainer(ISharedVariableContainer container)
        {
            if (container == null || m_VariableContainer == null) {
                return false;
            }
            // Only two Graph-scope containers can be subgraph-linked, in either direction.
            if (container.VariableScope != SharedVariable.SharingScope.Graph || m_VariableContainer.VariableScope != SharedVariable.SharingScope.Graph) {
                return false;
            }
            if (container is IGraphComponent && ((IGraphComponent)container).Subgraph == m_VariableContainer || m_VariableContainer is IGraphComponent && ((IGraphComponent)m_VariableContainer).Subgraph == container) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The graph has been serialized.
        /// </summary>
        /// <param name="graph">The graph that has been changed.</param>
        private void OnGraphSerialized(IGraph graph)
        {
            Refresh();
        }
        
        /// <summary>
        /// The bound objects need to be cleared to prevent UI rendering exceptions.
        /// </summary>
        private void ClearAllBoundObjects()
        {
            var listItems = m_ReorderableList.ListItems;
            for (int i = 0; i < listItems.Count; ++i) {
                var listItem = listItems[i];

                // The SharedVariableListElement doesn't know that the binding has changed.
                var listElement = listItem.ItemContents.ElementAt(0) as SharedVariableListElement;
                listElement?.ClearBoundObject();
            }
        }

        /// <summary>
        /// Refreshes the items within the list.
        /// </summary>
        public void Refresh()
        {
            Refresh(true);
        }

        /// <summary>
        /// Specifies the element type within the list.
        /// </summary>
        private enum ElementType
        {
            Empty,
            Variable,
            Group,
        }

        /// <summary>
        /// Represents a shared variable within the reorderable list.
        /// </summary>
        private class SharedVariableListElement : VisualElement
        {
            private ISharedVariableContainer m_VariableContainer;
            private SharedVariablesElement m_VariablesElement;
            private object m_BoundObject;
            private int m_BoundCollectionCount;
            private VisualElement m_VariableContent;
            private bool m_RestrictEditing;
            private ElementType m_ElementType = ElementType.Empty;
            private int m_Index = -1;
            private Vector2 m_MenuMousePosition;
            private LabelTextFieldControl m_LabelTextField;

            /// <summary>
            /// A new container invalidates the cached bound value and forces a rebind.
            /// </summary>
            public ISharedVariableContainer VariableContainer { set { m_VariableContainer = value; ClearBoundObject(); } }
            public int Index { set => m_Index = value; }
            public ElementType ElementType { set => m_ElementType = value; }

            public SharedVariableListElement(ISharedVariableContainer variableContainer, SharedVariablesElement variablesElement, bool restrictEditing)
            {
                m_VariableContainer = variableContainer;
                m_VariablesElement = variablesElement;
                m_RestrictEditing = restrictEditing;

                AddToClassList("horizontal-layout");
                style.flexGrow = 0;
                style.paddingTop = 1;

                m_VariableContent = new VisualElement();
                m_VariableContent.AddToClassList("vertical-layout");
                Add(m_VariableContent);

                RegisterCallback<MouseDownEvent>(c =>
                {
                    if (c.button != 1) { // 0 - Left mouse button, 1 - Right mouse Button, 2 - Middle mouse button.
                        return;
                    }
                    ShowOptionsMenu();
                });
            }

            /// <summary>
            /// Binds the specified element to the index and variables.
            /// </summary>
            /// <param name="elementType">The type of element being bound.</param>
            /// <param name="index">The index of the variable.</param>
            /// <param name="variableContainer">The container that holds the variable.</param>
            public void BindToElement(ElementType elementType, int index, ISharedVariableContainer variableContainer)
            {
                m_VariableContainer = variableContainer;
                m_ElementType = elementType;
                m_Index = index;

                m_VariableContent.Clear();
                RemoveFromClassList("shared-variable-group");
                RemoveFromClassList("shared-variable-group-member");
                m_LabelTextField = null;

                // Display the correct item content depending on the element.
                if (m_ElementType == ElementType.Group) {
                    AddToClassList("shared-variable-group");
                    m_VariablesElement.AddSharedVariableGroupElement(index, m_VariableContent, m_RestrictEditing, value =>
                    {
                        m_VariablesElement.Serialize();
                        Shared.Editor.Utility.EditorUtility.SetDirty(m_VariableContainer as UnityEngine.Object);
                    }, (LabelTextFieldControl labelTextField) =>
                     {
                         m_LabelTextField = labelTextField;
                     });
                 
                    m_BoundObject = m_VariableContainer.SharedVariableGroups[index];
                    // A group binding never records a collection count.
                    m_BoundCollectionCount = -1;
                } else {
                    if (m_VariableContainer.SharedVariables != null && index < m_VariableContainer.SharedVariables.Length) {
                        var memberVariable = m_VariableContainer.SharedVariables[index];
                        if (m_VariablesElement.GetGroup(memberVariable) != null) {
                            AddToClassList("shared-variable-group-member");
                        }
                    }
                    m_VariablesElement.AddSharedVariableElement(index, m_VariableContent, m_RestrictEditing, null, value =>
                    {
                        m_VariablesElement.Serialize();
                        Shared.Editor.Utility.EditorUtility.SetDirty(m_VariableContainer as UnityEngine.Object);
                    }, () =>
                    {
                        m_VariablesElement.m_ReorderableList.Refresh();
                    }, (LabelTextFieldControl labelTextField) =>
                    {
                        m_LabelTextField = labelTextField;
                    });
                    var variable = m_VariableContainer.SharedVariables[index];
                    m_BoundObject = variable?.GetValue();
                    // A count of -1 marks "not a collection".
                    m_BoundCollectionCount = (m_BoundObject as System.Collections.ICollection)?.Count ?? -1;
                }
            }

            /// <summary>
            /// Determines if another object should be bound to this element.
            /// </summary>
            /// <param name="elementType">The type of element being bound.</param>
            /// <param name="index">The index of the variable.</param>
            /// <param name="variableContainer">The container that holds the variable.</param>
            /// <returns>True if another object should be bound to this element.</returns>
            private bool CanRebind(ElementType elementType, int index, ISharedVariableContainer variableContainer)
            {
                if (m_BoundObject == null || m_ElementType != elementType || m_Index != index || m_VariableContainer != variableContainer) {
                    return true;
                }

                if (m_ElementType == ElementType.Group) {
                    var group = m_VariableContainer.SharedVariableGroups[m_Index];
                    return group != m_BoundObject;
                }

                // If the variable has changed then it needs to be rebound.
                var variable = m_VariableContainer.SharedVariables[m_Index];
                return HasVariableValueChanged(variable);
            }

            /// <summary>
            /// Returns true if the variable bound to this element has been changed.
            /// </summary>
            /// <param name="variable">The variable that is bound to this object.</param>
            /// <returns>True if the variable bound to this element has been changed.</returns>
            private bool HasVariableValueChanged(SharedVariable variable)
            {
                var varObj = variable.GetValue();
                // The same reference can hide mutations. Collections compare their count to the
                // count stored at bind time, while strings and value types count as unchanged.
                if (varObj == m_BoundObject) { // The semantics of GetValue differ per type. Arrays would not detect changes here.
                    if (varObj is System.Collections.ICollection varCollection) {
                        return varCollection.Count != m_BoundCollectionCount;
                    } else if (varObj == null || varObj is string || varObj.GetType().IsValueType) {
                        return false;
                    } else {
                        return !Equals(varObj, m_BoundObject);
                    }
                }
                return !Equals(varObj, m_BoundObject);
            }

            /// <summary>
            /// Shows the options "right click" menu.
            /// </summary>
            private void ShowOptionsMenu()
            {
                var menu = new GenericMenu();

                m_MenuMousePosition = Event.current.mousePosition;

                // Variable specific options.
                if (m_ElementType == ElementType.Variable) {
                    var variableType = m_VariableContainer.SharedVariables[m_Index].GetType();
                    // References to a project asset cannot be altered.
                    if (m_VariableContainer.SharedVariables[m_Index].Scope != SharedVariable.SharingScope.Project &&
                        variableType != typeof(UnknownSharedVariable)) {
                        bool isPropertyBinding = variableType.IsGenericType &&
                                variableType.GetGenericTypeDefinition().IsAssignableFrom(typeof(SharedVariableBinding<>));
                        menu.AddItem(new GUIContent(isPropertyBinding ? "Disable Property Binding" : "Enable Property Binding"), false, OnTogglePropertyBindings);
                    } else {
                        menu.AddDisabledItem(new GUIContent("Enable Property Binding"));
                    }
                    if (m_RestrictEditing) {
                        menu.AddDisabledItem(new GUIContent("Change Type"), false);
                    } else {
                        menu.AddItem(new GUIContent("Change Type"), false, ChangeType);
                    }
                }
                menu.AddSeparator(string.Empty);

                // Standard options.
                if (m_RestrictEditing || m_LabelTextField == null) {
                    menu.AddDisabledItem(new GUIContent("Rename"), false);
                } else {
                    menu.AddItem(new GUIContent("Rename"), false, Rename);
                }
                if (m_RestrictEditing) {
                    menu.AddDisabledItem(new GUIContent("Duplicate"), false);
                } else {
                    menu.AddItem(new GUIContent("Duplicate"), false, Duplicate);
                }
                if (m_RestrictEditing) {
                    menu.AddDisabledItem(new GUIContent("Remove"), false);
                } else {
                    menu.AddItem(new GUIContent("Remove"), false, Remove);
                }
                menu.ShowAsContext();
            }

            /// <summary>
            /// Changes the type of the shared variable.
            /// </summary>
            private void ChangeType()
            {
                var allowTypeNull = true;
                var type = m_VariableContainer.SharedVariables[m_Index].GetType();
                if (type.IsGenericType) {
                    type = type.GetGenericArguments()[0];
                } else {
                    // Non-generic variable types cannot pick a null type.
                    allowTypeNull = false;
                }
                var position = GUIUtility.GUIToScreenPoint(m_MenuMousePosition);
                FilterWindow.ShowFilterWindow(m_VariablesElement.m_EditorWindow, new SearchWindowContext(position),
                                                                new Type[] { typeof(SharedVariable) }, FilterWindow.FilterType.Class,
                                                                c_AddVariableSearchTitle, allowTypeNull, type, OnChangeType);
            }

            /// <summary>
            /// The variable type has been selected.
            /// </summary>
            /// <param name="selectedObject">The object that has been selected.</param>
            /// <param name="baseType">The base variable type.</param>
            /// <param name="position">The popup position.</param>
            private void OnChangeType(object selectedObject, Type baseType, Vector2 position)
            {
                var currentType = m_VariableContainer.SharedVariables[m_Index].GetType();
                var targetType = (Type)selectedObject;

                // No need to update if the same type.
                if (currentType == targetType) {
                    return;
                }

                // The current wrapper kind, plain or binding, is kept when the value type changes.
                var variableType = currentType.IsGenericType && currentType.GetGenericTypeDefinition().IsAssignableFrom(typeof(SharedVariableBinding<>)) ?
                                        typeof(SharedVariableBinding<>) : typeof(SharedVariable<>);

                Type sharedVariableType;
                if (typeof(SharedVariable).IsAssignableFrom(targetType)) {
                    sharedVariableType = targetType;
                } else {
                    sharedVariableType = variableType.MakeGenericType(new Type[] { targetType });
                }

                m_VariablesElement.ChangeVariableType(m_VariableContainer, m_Index, sharedVariableType);
            }

            /// <summary>
            /// Enables/Disables the shared variable property binding.
            /// </summary>
            private void OnTogglePropertyBindings()
            {
                m_VariablesElement.TogglePropertyBindings(m_Index);
            }

            /// <summary>
            /// Renames the sharedvariable.
            /// </summary>
            private void Rename()
            {
                m_LabelTextField?.ShowTextField(true);
            }

            /// <summary>
            /// Duplicates the variable or the group.
            /// </summary>
            private void Duplicate()
            {
                if (m_ElementType == ElementType.Variable) {
                    m_VariablesElement.DuplicateVariable(m_Index);
                } else if (m_ElementType == ElementType.Group) {
                    m_VariablesElement.DuplicateGroup(m_Index);
                }
            }

            /// <summary>
            /// Removes the variable or the group.
            /// </summary>
            private void Remove()
            {
                if (m_ElementType == ElementType.Variable) {
                    m_VariablesElement.RemoveVariable(m_Index);
                } else if (m_ElementType == ElementType.Group) {
                    m_VariablesElement.RemoveGroup(m_Index);
                }
            }

            /// <summary>
            /// Removes the bound object.
            /// </summary>
            public void ClearBoundObject()
            {
                m_BoundObject = null;
                m_BoundCollectionCount = -1;
            }
        }

        #endregion
    }
}
