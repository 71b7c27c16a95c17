using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.UIElements.Controls.Types;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Controls
{
	/// <summary>
	/// The SharedVariableControl allows the user to graphically select and assign a SharedVariable.
	/// </summary>
	[ControlType(typeof(SharedVariable))]
	public class SharedVariableControl : TypeControlBase
    {
	    private const string c_NonSelectedVariableName = "(none)";
	    private const string c_DynamicVariableName = "(dynamic)";
	    private const string c_DarkToggleSharedIcon = "27c053db1143b7741afbb8458b4bb383";
	    private const string c_LightToggleSharedIcon = "23488e1f820b3084fa4b5e44f9808132";
	    private static Color s_DarkSelectedToggleSharedButtonBackground = new Color(0.31f, 0.31f, 0.31f, 1.0f);
	    private static Color s_LightSelectedToggleSharedButtonBackground = new Color(0.92f, 0.92f, 0.92f, 1f);

	    public static string DynamicVariableName => c_DynamicVariableName;

	    public override bool UseLabel { get { return false; } }

	    /// <summary>
	    /// Returns the control that is used for the SharedVariable: the variable popup, the dynamic name field, the local value fields and the toggle shared button.
	    /// </summary>
	    /// <param name="input">Container for all of the TypeControl data.</param>
	    /// <returns>The represented value.</returns>
	    protected override VisualElement GetControl(TypeControlInput input)
	    {
		    var typeInput = new TypeInput();
		    typeInput.control = this;
		    typeInput.input = input;
		    typeInput.sharedVariable = input.Value as SharedVariable;
		    typeInput.variableName = typeInput.sharedVariable?.Name;
		    var scope = typeInput.sharedVariable == null ? SharedVariable.SharingScope.Empty : typeInput.sharedVariable.Scope;
		    var fieldName = ObjectNames.NicifyVariableName(input.Field != null ? input.Field.Name : input.Type.Name);
		    var tooltip = input.Field != null ? Opsive.Shared.Editor.Utility.EditorUtility.GetTooltip(input.Field) : null;

		    // A row of an overrides list: the source is a variable of the subgraph, so it is named rather than picked or
		    // toggled, and the override only accepts variables of the source's type.
		    var variableOverride = input.UserData as SharedVariableOverride;
		    if (variableOverride != null && variableOverride.Source != null) {
			    if (input.Value == variableOverride.Source) {
				    return new LabelControl(fieldName, tooltip, new Label(variableOverride.Source.Name), LabelControl.WidthAdjustment.FillWidth);
			    }
			    typeInput.overrideType = variableOverride.Source.ElementType;
		    }

		    var container = new VisualElement();
		    var horizontalContainer = new VisualElement();
		    horizontalContainer.AddToClassList("horizontal-layout");
		    container.Add(horizontalContainer);

		    var choices = GetAllSharedVariables(input.UnityObject as IGraph, typeInput.sharedVariable, input.Type != typeof(SharedVariable), typeInput.overrideType, ref typeInput.selectedIndex);
		    if (scope == SharedVariable.SharingScope.Dynamic) {
			    typeInput.selectedIndex = choices.Count - 1;
		    }
		    typeInput.popupField = new PopupField<string>(choices, typeInput.selectedIndex);
		    typeInput.popupField.RegisterValueChangedCallback(typeInput.OnVariableNameChanged);
		    typeInput.labelPopupControl = new LabelControl(fieldName, tooltip, typeInput.popupField, LabelControl.WidthAdjustment.FillWidth);
		    typeInput.labelPopupControl.style.flexGrow = 1;
		    horizontalContainer.Add(typeInput.labelPopupControl);

		    typeInput.dynamicTextfield = new DynamicVariableTextField(c_DynamicVariableName);
		    typeInput.dynamicTextfield.isDelayed = true;
		    typeInput.dynamicTextfield.SetValueWithoutNotify(scope == SharedVariable.SharingScope.Dynamic ? typeInput.variableName : string.Empty);
		    typeInput.dynamicTextfield.RegisterValueChangedCallback(typeInput.OnDynamicVariableNameChanged);
		    typeInput.labelDynamicTextControl = new LabelControl(fieldName, tooltip, typeInput.dynamicTextfield, LabelControl.WidthAdjustment.FillWidth);
		    typeInput.labelDynamicTextControl.style.flexGrow = 1;
		    horizontalContainer.Add(typeInput.labelDynamicTextControl);

		    typeInput.selfFields = new VisualElement();
		    typeInput.selfFields.style.flexGrow = 1;
		    horizontalContainer.Add(typeInput.selfFields);
		    if (scope == SharedVariable.SharingScope.Self) {
			    AddSelfFields(typeInput.selfFields, input.Field, input.Type, input.UnityObject, typeInput.sharedVariable, input.OnChangeEvent);
		    }
		    typeInput.labelPopupControl.style.display = (scope != SharedVariable.SharingScope.Self && scope != SharedVariable.SharingScope.Dynamic) ? DisplayStyle.Flex : DisplayStyle.None;
		    typeInput.labelDynamicTextControl.style.display = scope == SharedVariable.SharingScope.Dynamic ? DisplayStyle.Flex : DisplayStyle.None;
		    typeInput.selfFields.style.display = scope == SharedVariable.SharingScope.Self ? DisplayStyle.Flex : DisplayStyle.None;

		    typeInput.toggleSharedButton = new IconButton(Opsive.Shared.Editor.Utility.EditorUtility.LoadAsset<Texture>(c_DarkToggleSharedIcon), Opsive.Shared.Editor.Utility.EditorUtility.LoadAsset<Texture>(c_LightToggleSharedIcon));
		    typeInput.toggleSharedButton.name = "toggle-shared";
		    typeInput.toggleSharedButton.tooltip = "Toggle between a shared and a local value.";
		    typeInput.toggleSharedButton.clicked += typeInput.ToggleShared;
		    typeInput.toggleSharedButton.style.display = ((typeInput.requireShared && scope != SharedVariable.SharingScope.Dynamic) || typeInput.sharedVariable == null) ? DisplayStyle.None : DisplayStyle.Flex;
		    if (typeInput.sharedVariable != null) {
			    UpdateToggleSharedButtonBackground(typeInput.toggleSharedButton, typeInput.sharedVariable);
		    }
		    horizontalContainer.Add(typeInput.toggleSharedButton);

		    typeInput.sharedVariableAddAction = typeInput.OnVariableAdded;
		    typeInput.sharedVariableRemovedAction = typeInput.OnVariableRemoved;
		    typeInput.sharedVariableRenameAction = typeInput.OnVariableRenamed;
		    typeInput.sharedVariableChangeTypeAction = typeInput.OnVariableTypeChanged;
		    typeInput.sharedVariableReorderAction = typeInput.OnVariablesReordered;
		    typeInput.sharedVariableToggledAction = typeInput.OnVariableToggled;
		    typeInput.sharedVariableSharedValueChanged = typeInput.OnSharedValueChanged;
		    container.RegisterCallback<AttachToPanelEvent>(typeInput.OnAttachToPanel);
		    container.RegisterCallback<DetachFromPanelEvent>(typeInput.OnDetachFromPanel);
		    return container;
	    }

	    /// <summary>
	    /// Updates the background color for the toggle shared button.
	    /// </summary>
	    private void UpdateToggleSharedButtonBackground(IconButton button, SharedVariable sharedVariable)
	    {
		    // Any scope other than Self counts as shared and gets the highlighted background.
		    if (sharedVariable.Scope != SharedVariable.SharingScope.Self)
		    {
			    button.style.backgroundColor = EditorGUIUtility.isProSkin ? s_DarkSelectedToggleSharedButtonBackground : s_LightSelectedToggleSharedButtonBackground;
		    }
		    else
		    {
			    button.style.backgroundColor = Color.clear;
		    }
	    }

	    /// <summary>
	    /// Builds the self variable fields.
	    /// </summary>
	    /// <param name="container">The container.</param>
	    /// <param name="origField">The original field.</param>
	    /// <param name="variableType">The SharedVariable Type.</param>
	    /// <param name="unityObject">The object assigned to the field.</param>
	    /// <param name="sharedVariable">The SharedVariable whos fields are being built.</param>
	    /// <param name="onChangeEvent">The action to invoke when the value changes.</param>
	    private void AddSelfFields(VisualElement container, FieldInfo origField, Type variableType, UnityEngine.Object unityObject, SharedVariable sharedVariable, Func<object, bool> onChangeEvent)
	    {
		    // Nothing is built for a null variable, and the container keeps its previous children.
		    if (sharedVariable == null) {
			    return;
		    }
		    
		    // Clearing first lets this be called again after a toggle without duplicating fields.
		    container.Clear();

		    var fields = sharedVariable.GetType().GetFields(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
		    for (int i = 0; i < fields.Length; i++) {
			    var field = fields[i];

			    // Only show serialized fields.
			    if ((field.IsPrivate || fields[i].IsFamily) && TypeUtility.GetAttribute<SerializeField>(field) == null) {
				    continue;
			    }
			    
			    // Fields with the HideInInspector attribute are not shown.
			    if (TypeUtility.GetAttribute<HideInInspector>(field) != null) {
				    continue;
			    }

			    // With no original field, the first shown field supplies its own name and tooltip.
			    if (origField == null) {
				    origField = field;
			    }

			    // The first declared field is labelled with the original field's name and tooltip
			    // so the local value reads as the field itself.
			    var name = ObjectNames.NicifyVariableName(i == 0 ? origField.Name : field.Name);
			    var tooltip = Opsive.Shared.Editor.Utility.EditorUtility.GetTooltip(i == 0 ? origField : field);
			    // A field typed as SharedVariable is edited as the control's variable type so the
			    // right value editor is chosen.
			    var type = field.FieldType == typeof(SharedVariable) ? variableType : field.FieldType;
			    FieldInspectorView.AddField(unityObject, sharedVariable, field, null, -1, type, name, tooltip, LabelControl.WidthAdjustment.FillWidth,
				    field.GetValue(sharedVariable), container, (value) =>
				    {
					    if (unityObject != null) {
						    // Undo is recorded before the value is set so the change can be
						    // reverted in the editor.
						    Undo.RecordObject(unityObject, "Change " + ObjectNames.NicifyVariableName(field.Name));
					    }
					    field.SetValue(sharedVariable, value);
					    if (onChangeEvent != null) {
						    onChangeEvent(sharedVariable);
					    }
				    }, null, false);
		    }
	    }

	    /// <summary>
	    /// Returns all of the array of allowable names.
	    /// </summary>
	    /// <param name="graph">The graph that the variables are assigned to.</param>
	    /// <param name="sharedVariable">The currently selected variable.</param>
	    /// <param name="selectedIndex">The index of the currently selected variable.</param>
	    /// <returns>The array of allowable names.</returns>
	    public static List<string> GetAllSharedVariables(IGraph graph, SharedVariable sharedVariable, ref int selectedIndex)
	    {
		    // The dynamic entry is offered exactly when a variable is passed, which also turns off
		    // type filtering in AddSharedVariables.
		    return GetAllSharedVariables(graph, sharedVariable, sharedVariable != null, null, ref selectedIndex);
	    }

	    /// <summary>
	    /// Returns all of the array of allowable names.
	    /// </summary>
	    /// <param name="graph">The graph that the variables are assigned to.</param>
	    /// <param name="sharedVariable">The currently selected variable.</param>
	    /// <param name="addDynamicSelection">Adds the dynamic selection.</param>
	    /// <param name="overrideType">Overrides the given type.</param>
	    /// <param name="selectedIndex">The index of the currently selected variable.</param>
	    /// <returns>The array of allowable names.</returns>
	    public static List<string> GetAllSharedVariables(IGraph graph, SharedVariable sharedVariable, bool addDynamicSelection, Type overrideType, ref int selectedIndex)
	    {
		    var variableNames = new List<string>();
		    variableNames.Add(c_NonSelectedVariableName);
		    // A given variable decides the index; without one the caller's index is kept.
		    if (sharedVariable != null) {
			    selectedIndex = 0;
		    }
		    
		    if (graph != null) {
			    // Containers are scanned graph, GameObject, scene, then project, and that order
			    // fixes the popup order that selectedIndex points into.
			    AddSharedVariables(graph as ISharedVariableContainer, sharedVariable, !addDynamicSelection, overrideType, variableNames, ref selectedIndex);
			    var gameObject = graph.Parent as GameObject;
			    if (gameObject != null) {
				    var gameObjectSharedVariables = gameObject.GetComponent<GameObjectSharedVariables>();
				    AddSharedVariables(gameObjectSharedVariables, sharedVariable, !addDynamicSelection, overrideType, variableNames, ref selectedIndex);
			    }
		    }
		    // Only the first SceneSharedVariables found is used; other instances in the loaded
		    // scenes are ignored.
		    var sceneSharedVariables = GameObject.FindFirstObjectByType<SceneSharedVariables>();
		    if (sceneSharedVariables != null) {
			    AddSharedVariables(sceneSharedVariables, sharedVariable, !addDynamicSelection, overrideType, variableNames, ref selectedIndex);
		    }
		    if (ProjectSharedVariables.Instance != null) {
			    AddSharedVariables(ProjectSharedVariables.Instance, sharedVariable, !addDynamicSelection, overrideType, variableNames, ref selectedIndex);
		    }
		    // "(dynamic)" is always appended last so the indexes of the real variables do not
		    // shift.
		    if (addDynamicSelection) {
			    variableNames.Add(c_DynamicVariableName);
		    }

		    return variableNames;
	    }

	    /// <summary>
	    /// Adds the shared variables to the list.
	    /// </summary>
	    /// <param name="container">The container where the shared variable exists.</param>
	    /// <param name="sharedVariable">The shared variable to match on (if any).</param>
	    /// <param name="showAllVariables">Should all of the variables be shown?</param>
	    /// <param name="overrideType">Overrides the given type.</param>
	    /// <param name="list">The list of strings.</param>
	    /// <param name="selectedIndex">The index of the new variable added.</param>
	    private static void AddSharedVariables(ISharedVariableContainer container, SharedVariable sharedVariable, bool showAllVariables, Type overrideType, List<string> list, ref int selectedIndex)
	    {
		    if (container == null) {
			    return;
		    }

		    // Deserializing first keeps SharedVariables current before the names are read.
		    container.Deserialize(false);
		    SharedVariable[] sharedVariables = container.SharedVariables;
		    if (sharedVariables == null) {
			    return;
		    }

		    // Prefix the name so all variables can be unique.
		    var prefix = "";
		    if (container.VariableScope == SharedVariable.SharingScope.GameObject) {
			    prefix = "GameObject/";
		    } else if (container.VariableScope == SharedVariable.SharingScope.Scene) {
			    prefix = "Scene/";
		    } else if (container.VariableScope == SharedVariable.SharingScope.Project) {
			    prefix = "Project/";
		    }

		    for (int i = 0; i < sharedVariables.Length; ++i) {
			    // Variables of the same type can always be set. If showAllVariables is true then all of the variables should be shown regardless of type.
			    if (!showAllVariables && sharedVariable != null && sharedVariable.ElementType != sharedVariables[i].ElementType) {
				    continue;
			    }
			    // If the override type is specified then only allow the value to be set if the shared variable is of the same type or generic version of the override type.
			    if (overrideType != null && !(overrideType.IsAssignableFrom(sharedVariables[i].ElementType))) {
					continue; 
			    }
			    // Specify if the row is the selected row.
			    if (sharedVariable != null && sharedVariable.Name == sharedVariables[i].Name && sharedVariable.Scope == container.VariableScope) {
				    // The index is the position in the final list, so entry 0 is always "(none)"
				    // and a match in a later container overrides an earlier one with the same name
				    // and scope.
				    selectedIndex = list.Count;
			    }
			    list.Add(prefix + sharedVariables[i].Name);
		    }
	    }

	    /// <summary>
	    /// Returns the SharedVariable with the specified name.
	    /// </summary>
	    /// <param name="graph">The graph that contains the SharedVariable.</param>
	    /// <param name="fullName">The full SharedVariable name.</param>
	    /// <returns>The SharedVariable with the specified name.</returns>
	    public static SharedVariable GetSharedVariable(IGraph graph, string fullName)
	    {
		    var nameAndScope = GetVariableNameAndScope(fullName);
		    var name = nameAndScope.Item1;
		    var scope = nameAndScope.Item2;
		    return GetSharedVariable(graph, name, scope);
	    }

	    /// <summary>
	    /// Gets the name and scope of the variable based on the full name.
	    /// </summary>
	    /// <param name="fullName">The full name of the variable.</param>
	    /// <returns>The variable name and scope.</returns>
	    private static (string,SharedVariable.SharingScope) GetVariableNameAndScope(string fullName)
	    {
		    // Anything without a known prefix, including "(none)", is treated as a graph-scope
		    // name and looked up as is.
		    var name = fullName;
		    var scope = SharedVariable.SharingScope.Graph;
		    if (fullName.StartsWith("GameObject/")) {
			    // 11 = "GameObject/".Length.
			    name = fullName.Substring(11, fullName.Length - 11);
			    scope = SharedVariable.SharingScope.GameObject;
		    } else if (fullName.StartsWith("Scene/")) {
			    // 6 = "Scene/".Length.
			    name = fullName.Substring(6, fullName.Length - 6);
			    scope = SharedVariable.SharingScope.Scene;
		    } else if (fullName.StartsWith("Project/")) {
			    // 8 = "Project/".Length.
			    name = fullName.Substring(8, fullName.Length - 8);
			    scope = SharedVariable.SharingScope.Project;
		    } else if (fullName.Equals(c_DynamicVariableName)) {
			    name = string.Empty;
			    scope = SharedVariable.SharingScope.Dynamic;
		    }
		    return (name, scope);
	    }

	    /// <summary>
	    /// Returns the SharedVariable in the specified scope with the specified name.
	    /// </summary>
	    /// <param name="graph">The graph that contains the SharedVariable.</param>
	    /// <param name="name">The name of the SharedVariable to check for.</param>
	    /// <returns>The SharedVariable within the specified scope with the specified name.</returns>
	    private static SharedVariable GetSharedVariable(IGraph graph, string name, SharedVariable.SharingScope scope)
	    {
		    ISharedVariableContainer sharedVariableContainer = null;
		    // The Dynamic and Self scopes match no branch and always return null.
		    if (scope == SharedVariable.SharingScope.Graph) {
			    sharedVariableContainer = graph as ISharedVariableContainer;
		    } else if (scope == SharedVariable.SharingScope.GameObject) {
			    // The graph is dereferenced here, so a null graph fails for GameObject scope but
			    // not for Graph scope.
			    var gameObject = graph.Parent as GameObject;
			    if (gameObject != null) {
				    var gameObjectSharedVariables = gameObject.GetComponent<GameObjectSharedVariables>();
				    sharedVariableContainer = gameObjectSharedVariables;
			    }
		    } else if (scope == SharedVariable.SharingScope.Scene) {
			    var sceneSharedVariables = GameObject.FindFirstObjectByType<SceneSharedVariables>();
			    if (sceneSharedVariables != null) {
				    sharedVariableContainer = sceneSharedVariables;
			    }
		    } else if (scope == SharedVariable.SharingScope.Project)
		    {
			    sharedVariableContainer = ProjectSharedVariables.Instance;
		    }

		    if (sharedVariableContainer == null) {
			    return null;
		    }

		    return sharedVariableContainer.GetVariable(name);
	    }

	    /// <summary>
	    /// Holds the state that is used by the control's callbacks.
	    /// </summary>
	    private sealed class TypeInput
        {
		    public DynamicVariableTextField dynamicTextfield;
		    public SharedVariable sharedVariable;
		    public LabelControl labelDynamicTextControl;
		    public LabelControl labelPopupControl;
		    public TypeControlInput input;
			public PopupField<string> popupField;
			public string variableName;
			public Type overrideType;
			public int selectedIndex;
			public VisualElement selfFields;
			public IconButton toggleSharedButton;
			public bool requireShared;
			
			public SharedVariableControl control;
            public Action<SharedVariable, int, ISharedVariableContainer> sharedVariableAddAction;
            public Action<SharedVariable, ISharedVariableContainer> sharedVariableRemovedAction;
            public Action<string, SharedVariable, ISharedVariableContainer> sharedVariableRenameAction;
            public Action<int, SharedVariable, ISharedVariableContainer> sharedVariableChangeTypeAction;
            public Action<ISharedVariableContainer> sharedVariableReorderAction;
            public Action<SharedVariable> sharedVariableToggledAction;
            public Action<SharedVariable> sharedVariableSharedValueChanged;

		    /// <summary>
		    /// The variable name has changed.
		    /// </summary>
		    internal void OnVariableNameChanged(ChangeEvent<string> c)
		    {
			    var nameAndScope = SharedVariableControl.GetVariableNameAndScope(c.newValue);
			    var variableName = nameAndScope.Item1;
			    var scope = nameAndScope.Item2;
			    if (scope == SharedVariable.SharingScope.Dynamic) {
				    dynamicTextfield.value = string.Empty;
			    }

			    var prevVariable = sharedVariable;
			    labelDynamicTextControl.style.display = (scope == SharedVariable.SharingScope.Dynamic ? DisplayStyle.Flex : DisplayStyle.None);
			    labelPopupControl.style.display = (scope != SharedVariable.SharingScope.Dynamic ? DisplayStyle.Flex : DisplayStyle.None);

			    var graph = input.UnityObject as IGraph;
			    var changedVariable = SharedVariableControl.GetSharedVariable(graph, variableName, scope);
			    // A name that no longer resolves, such as "(none)", yields a fresh instance of the
			    // field type, or null when that type cannot be instantiated.
			    if (changedVariable == null) {
				    if (input.Type.IsAbstract) {
					    sharedVariable = null;
					    popupField.SetValueWithoutNotify(popupField.choices[0]);
					    input.OnChangeEvent(sharedVariable);
					    return;
				    }

				    sharedVariable = Activator.CreateInstance(input.Type, true) as SharedVariable;
			    } else {
				    sharedVariable = changedVariable;
			    }
			    // Name and scope are written onto the resolved instance itself (a container's variable
			    // already has them); if the change handler rejects it the previous variable is kept.
			    sharedVariable.Name = variableName;
			    sharedVariable.Scope = scope;
			    // The handler's return value decides whether the new selection is kept; on false
			    // the popup reverts without raising another change event.
			    if (input.OnChangeEvent(sharedVariable)) {
				    this.variableName = variableName;
				    GraphEventHandler.Invoke(GraphEventType.SharedVariableSharedValueChanged, sharedVariable);
			    } else {
				    sharedVariable = prevVariable;
				    popupField.SetValueWithoutNotify(c.previousValue);
			    }
			    // Stopping propagation keeps the popup's change event from reaching parent
			    // inspectors, which would treat it as a change of their own.
			    c.StopPropagation();
		    }

		    /// <summary>
		    /// The dynamic variable name has changed.
		    /// </summary>
		    internal void OnDynamicVariableNameChanged(ChangeEvent<string> c)
		    {
			    var prevVarName = sharedVariable?.Name;
			    // variableName and the variable's name move together so the rename and remove
			    // handlers can compare against the current selection.
			    sharedVariable.Name = variableName = c.newValue;
			    if (input.OnChangeEvent(sharedVariable)) {
				    GraphEventHandler.Invoke(GraphEventType.SharedVariableSharedValueChanged, sharedVariable);
			    } else {
				    sharedVariable.Name = variableName = prevVarName;
				    dynamicTextfield.SetValueWithoutNotify(c.previousValue);
			    }
			    c.StopPropagation();
		    }

		    /// <summary>
		    /// A variable has been added to the list.
		    /// </summary>
		    internal void OnVariableAdded(SharedVariable newVariable, int index, ISharedVariableContainer sharedVariableContainer)
		    {
			    var graph = input.UnityObject as IGraph;
			    UIElementsUtility.SetPopupFieldChoices(popupField, SharedVariableControl.GetAllSharedVariables(graph, sharedVariable, input.Type != typeof(SharedVariable), overrideType, ref selectedIndex));
		    }

		    /// <summary>
		    /// A variable has been removed from the list.
		    /// </summary>
		    internal void OnVariableRemoved(SharedVariable removedVariable, ISharedVariableContainer sharedVariableContainer)
		    {
			    var graph = input.UnityObject as IGraph;
			    UIElementsUtility.SetPopupFieldChoices(popupField, SharedVariableControl.GetAllSharedVariables(graph, sharedVariable, input.Type != typeof(SharedVariable), overrideType, ref selectedIndex));

			    // If the removed variable is the selected one then reset the variable back to the None option.
			    if (sharedVariable != null && !string.IsNullOrEmpty(sharedVariable.Name) && sharedVariable.Name == removedVariable.Name) {
				    sharedVariable.Name = variableName = string.Empty;
				    sharedVariable.Scope = SharedVariable.SharingScope.Empty;
				    popupField.SetValueWithoutNotify(c_NonSelectedVariableName);
				    // The handler runs only after the name is cleared, so it does not try to
				    // remove the variable a second time.
				    input.OnChangeEvent(sharedVariable); // Call this after the name has been reset so it doesn't try to remove the variable a second time.
			    }
		    }

		    /// <summary>
		    /// A variable name has changed.
		    /// </summary>
		    internal void OnVariableRenamed(string prevName, SharedVariable updatedVariable, ISharedVariableContainer sharedVariableContainer)
		    {
			    var graph = input.UnityObject as IGraph;
			    var choices = SharedVariableControl.GetAllSharedVariables(graph, sharedVariable, input.Type != typeof(SharedVariable), overrideType, ref selectedIndex);
			    UIElementsUtility.SetPopupFieldChoices(popupField, choices);
			    // Only a control that showed the renamed variable re-selects it; selectedIndex was
			    // just recomputed for the new name.
			    if (variableName == prevName) {
				    popupField.SetValueWithoutNotify(choices[selectedIndex]);
				    input.OnChangeEvent(sharedVariable);
				    // variableName is updated after the handler runs, so the handler still sees
				    // the previous name.
				    variableName = updatedVariable.Name;
			    }
		    }

		    /// <summary>
		    /// A variable type has changed.
		    /// </summary>
		    internal void OnVariableTypeChanged(int index, SharedVariable updatedVariable, ISharedVariableContainer sharedVariableContainer)
		    {
			    // If the selected variable no longer has a compatible type then the selection is reset.
			    List<string> choices;
			    // The selection is reset only when the retyped variable is the one selected and
			    // its new type no longer fits the field.
			    if (sharedVariable != null && sharedVariable.Name == updatedVariable.Name && sharedVariable.Scope == updatedVariable.Scope && !input.Type.IsAssignableFrom(updatedVariable.GetType())) {
				    // This checks the declared field type, while OnVariableNameChanged checks
				    // input.Type; the two can differ.
				    if (input.Field.FieldType.IsAbstract) {
					    sharedVariable = null;
				    } else {
					    sharedVariable = Activator.CreateInstance(input.Type, true) as SharedVariable;
				    }

				    var graph = input.UnityObject as IGraph;
				    // A null variable leaves the index alone, so the reset selects "(none)" itself.
				    selectedIndex = 0;
				    choices = SharedVariableControl.GetAllSharedVariables(graph, sharedVariable, input.Type != typeof(SharedVariable), overrideType, ref selectedIndex);
				    popupField.SetValueWithoutNotify(popupField.choices[0]);
				    input.OnChangeEvent(sharedVariable);
				    variableName = string.Empty;
			    } else {
				    if (sharedVariable != null && sharedVariable.Name == updatedVariable.Name && sharedVariable.Scope == updatedVariable.Scope) {
					    sharedVariable = updatedVariable;
				    }
				    var graph = input.UnityObject as IGraph;
				    choices = SharedVariableControl.GetAllSharedVariables(graph, sharedVariable, input.Type != typeof(SharedVariable), overrideType, ref selectedIndex);
			    }
			    UIElementsUtility.SetPopupFieldChoices(popupField, choices);
			    // selectedIndex comes from the rebuilt list, so the displayed entry follows the
			    // variable's new position.
			    popupField.SetValueWithoutNotify(choices[selectedIndex]);
		    }

		    /// <summary>
		    /// A variable has been reordered in the list.
		    /// </summary>
		    internal void OnVariablesReordered(ISharedVariableContainer sharedVariableContainer)
		    {
			    var graph = input.UnityObject as IGraph;
			    var choices = SharedVariableControl.GetAllSharedVariables(graph, sharedVariable, input.Type != typeof(SharedVariable), overrideType, ref selectedIndex);
			    UIElementsUtility.SetPopupFieldChoices(popupField, choices);
			    popupField.SetValueWithoutNotify(choices[selectedIndex]);
		    }

		    /// <summary>
		    /// A variable has toggled its shared state.
		    /// </summary>
		    internal void OnVariableToggled(SharedVariable toggledVariable)
		    {
			    // The toggle event is broadcast to every control, so only the one holding this
			    // exact instance reacts.
			    if (sharedVariable != toggledVariable) {
				    return;
			    }

			    if (sharedVariable.Scope == SharedVariable.SharingScope.Self) {
				    selfFields.style.display = DisplayStyle.Flex;
				    labelDynamicTextControl.style.display = labelPopupControl.style.display = DisplayStyle.None;
			    } else {
				    labelPopupControl.style.display = DisplayStyle.Flex;
				    selfFields.style.display = DisplayStyle.None;
				    // Assigning through value, not SetValueWithoutNotify, sends the reset through
				    // OnVariableNameChanged so the stored variable is cleared.
				    popupField.value = popupField.choices[0]; // Ensure the unshared value is reset.
			    }
			    if (toggleSharedButton != null) {
				    toggleSharedButton.style.display = (requireShared && sharedVariable.Scope != SharedVariable.SharingScope.Dynamic) ? DisplayStyle.None : DisplayStyle.Flex;
			    }
		    }

			/// <summary>
			/// A variable has changed its shared value.
			/// </summary>
			internal void OnSharedValueChanged(SharedVariable changedVariable)
		    {
			    if (sharedVariable != changedVariable) {
				    return;
			    }

			    // The value is read back from the target field because the handler may have stored
			    // a different instance than the one this control holds.
			    var newVariable = input.Field.GetValue(input.Target) as SharedVariable;
			    if (newVariable != null && newVariable.Scope != SharedVariable.SharingScope.Self) {
				    labelDynamicTextControl.style.display = newVariable.Scope == SharedVariable.SharingScope.Dynamic ? DisplayStyle.Flex : DisplayStyle.None;
				    labelPopupControl.style.display = newVariable.Scope != SharedVariable.SharingScope.Dynamic ? DisplayStyle.Flex : DisplayStyle.None;
				    if (toggleSharedButton != null) {
					    toggleSharedButton.style.display = (requireShared && sharedVariable.Scope != SharedVariable.SharingScope.Dynamic) ? DisplayStyle.None : DisplayStyle.Flex;
				    }
				    if (newVariable.Scope != SharedVariable.SharingScope.Dynamic) {
					    popupField.SetValueWithoutNotify(newVariable.Name);
				    } else {
					    dynamicTextfield.SetValueWithoutNotify(newVariable.Name);
				    }
			    }
		    }

		    /// <summary>
		    /// Toggles the variable between the shared and the self value.
		    /// </summary>
		    internal void ToggleShared()
            {
	            // An abstract field type with nothing selected has no concrete type to make a local value of.
	            if (sharedVariable == null) {
		            return;
	            }
	            // When a shared variable is required, the toggle only ever clears the selection
	            // and never switches to a local value.
	            if (sharedVariable.Scope == SharedVariable.SharingScope.Self || requireShared) {
		            // Reset the selected variable.
		            sharedVariable.Scope = SharedVariable.SharingScope.Empty;
		            sharedVariable.Name = variableName = string.Empty;
		            toggleSharedButton.style.display = requireShared ? DisplayStyle.None : DisplayStyle.Flex;
	            } else {
		            // A concrete field type gets a new instance; an abstract one reuses the
		            // concrete type of the current variable.
		            if (!input.Type.IsAbstract) {
			            sharedVariable = Activator.CreateInstance(input.Type) as SharedVariable;
		            } else if (sharedVariable != null && !sharedVariable.GetType().IsAbstract) {
			            sharedVariable = Activator.CreateInstance(sharedVariable.GetType()) as SharedVariable;
		            }

		            sharedVariable.Scope = SharedVariable.SharingScope.Self;
		            // The local value fields are rebuilt for the new instance so edits write to it
		            // rather than the replaced one.
		            control.AddSelfFields(selfFields, input.Field, input.Type, input.UnityObject, sharedVariable, input.OnChangeEvent);
	            }
	            control.UpdateToggleSharedButtonBackground(toggleSharedButton, sharedVariable);

	            // The handler runs before the toggle event so listeners read the stored value
	            // after it has changed.
	            input.OnChangeEvent(sharedVariable);
	            GraphEventHandler.Invoke(GraphEventType.SharedVariableSharedToggled, sharedVariable);
            }

		    /// <summary>
		    /// The control has been attached to the panel.
		    /// </summary>
		    /// <param name="c">The event.</param>
		    internal void OnAttachToPanel(AttachToPanelEvent c)
		    {
			    // Registering on attach and unregistering on detach keeps removed controls from
			    // receiving graph events; each action must be the same delegate instance in both
			    // methods.
			    GraphEventHandler.RegisterEvent<SharedVariable, int, ISharedVariableContainer>(GraphEventType.SharedVariableAdd, sharedVariableAddAction);
			    GraphEventHandler.RegisterEvent<SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRemove, sharedVariableRemovedAction);
			    GraphEventHandler.RegisterEvent<string, SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRename, sharedVariableRenameAction);
			    GraphEventHandler.RegisterEvent<int, SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableChangeType, sharedVariableChangeTypeAction);
			    GraphEventHandler.RegisterEvent<ISharedVariableContainer>(GraphEventType.SharedVariableReorder, sharedVariableReorderAction);
			    GraphEventHandler.RegisterEvent<SharedVariable>(GraphEventType.SharedVariableSharedToggled, sharedVariableToggledAction);
			    GraphEventHandler.RegisterEvent<SharedVariable>(GraphEventType.SharedVariableSharedValueChanged, sharedVariableSharedValueChanged);
		    }

		    /// <summary>
		    /// The control has been removed from the panel.
		    /// </summary>
		    /// <param name="c">The event.</param>
		    internal void OnDetachFromPanel(DetachFromPanelEvent c)
		    {
			    GraphEventHandler.UnregisterEvent<SharedVariable, int, ISharedVariableContainer>(GraphEventType.SharedVariableAdd, sharedVariableAddAction);
			    GraphEventHandler.UnregisterEvent<SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRemove, sharedVariableRemovedAction);
			    GraphEventHandler.UnregisterEvent<string, SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableRename, sharedVariableRenameAction);
			    GraphEventHandler.UnregisterEvent<int, SharedVariable, ISharedVariableContainer>(GraphEventType.SharedVariableChangeType, sharedVariableChangeTypeAction);
			    GraphEventHandler.UnregisterEvent<ISharedVariableContainer>(GraphEventType.SharedVariableReorder, sharedVariableReorderAction);
			    GraphEventHandler.UnregisterEvent<SharedVariable>(GraphEventType.SharedVariableSharedToggled, sharedVariableToggledAction);
			    GraphEventHandler.UnregisterEvent<SharedVariable>(GraphEventType.SharedVariableSharedValueChanged, sharedVariableSharedValueChanged);
		    }
        }
    }
}
