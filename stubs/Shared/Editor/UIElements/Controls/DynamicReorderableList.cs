// Replacement for part of the maker's shared library: a list of rows made and bound by callbacks, reordered by dragging a row.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Opsive.Shared.Editor.UIElements.Controls
{
    /// <summary>
    /// A list with one row for each item of the items source. A row is made once (makeItem) and bound on every Refresh (bindItem).
    /// Dragging a row moves it with the mouse (and, with reorder callbacks, the rows of its group after it); dropping it calls
    /// the reorder callbacks' mouse up, moves the item in the source (ReorderItemSource) and calls onReorder(start, target).
    /// </summary>
    public class DynamicReorderableList : VisualElement
    {
        private const float c_DragThreshold = 4;
        private const float c_DropBarHeight = 2;
        private const string c_SelectedClassName = "reorderable-list-item-selected";
        private const string c_HoveredClassName = "reorderable-list-item-hovered";
        private const string c_DraggedClassName = "reorderable-list-item-dragged";

        private readonly Object m_UnityObject;
        private readonly Action<VisualElement, int> m_MakeItem;
        private readonly Action<VisualElement, int> m_BindItem;
        private readonly Action<int, int> m_OnReorder;
        private readonly Action<int, VisualElement> m_OnDrawDragBackground;
        private readonly VisualElement m_Content;
        private readonly VisualElement m_DropBar;
        private readonly List<ReorderableListItem> m_ListItems = new List<ReorderableListItem>();

        private IList m_ItemsSource;
        private int m_SelectedIndex = -1;
        private bool m_ShowReorderKnob = true;
        private bool m_EnableReorder = true;
        private float m_ElementHeightBuffer;

        // The drag in progress.
        private int m_PressIndex = -1;
        private bool m_Dragging;
        private float m_PressY;
        private float m_LastY;
        private float m_DragTop;
        private int m_GroupCount;
        private int m_HoverIndex;
        private Rect[] m_Slots;
        private VisualElement m_Placeholder;

        public IList ItemsSource { get => m_ItemsSource; }
        public List<ReorderableListItem> ListItems { get => m_ListItems; }
        public VisualElement DropBar { get => m_DropBar; }
        public bool HighlightSelectedItem { get; set; } = true;
        public bool HighlightHoveredItem { get; set; }
        public bool EnableReorder { get => m_EnableReorder; set { m_EnableReorder = value; UpdateRowStyles(); } }
        public bool ReorderItemSource { get; set; } = true;
        public ReorderableListReorderCallbacks ReorderCallbacks { get; set; }
        public float ElementHeightBuffer { get => m_ElementHeightBuffer; set { m_ElementHeightBuffer = value; UpdateRowStyles(); } }
        public bool ShowReorderKnob { get => m_ShowReorderKnob; set { m_ShowReorderKnob = value; UpdateRowStyles(); } }

        /// <summary>
        /// DynamicReorderableList constructor.
        /// </summary>
        /// <param name="window">The window the list is shown in (may be null).</param>
        /// <param name="unityObject">The object that owns the items (undo target when the list moves items itself).</param>
        /// <param name="itemsSource">The items (may be null: no rows).</param>
        /// <param name="makeItem">Fills a new row's contents (parent, index).</param>
        /// <param name="bindItem">Shows the item at the index in a row's contents (parent, index).</param>
        /// <param name="header">Fills the header above the rows (may be null).</param>
        /// <param name="onSelection">Passed null by every caller; unused.</param>
        /// <param name="onAdd">Passed null by every caller; unused.</param>
        /// <param name="onRemove">Passed null by every caller; unused.</param>
        /// <param name="onReorder">Called after a row has been dropped at another index (start index, target index).</param>
        /// <param name="onDrawDragBackground">Fills the space a dragged row leaves (index, element) (may be null).</param>
        public DynamicReorderableList(EditorWindow window, Object unityObject, IList itemsSource, Action<VisualElement, int> makeItem, Action<VisualElement, int> bindItem,
                                      Action<VisualElement> header, Action<int> onSelection, Action onAdd, Action<int> onRemove, Action<int, int> onReorder,
                                      Action<int, VisualElement> onDrawDragBackground)
        {
            m_UnityObject = unityObject;
            m_ItemsSource = itemsSource;
            m_MakeItem = makeItem;
            m_BindItem = bindItem;
            m_OnReorder = onReorder;
            m_OnDrawDragBackground = onDrawDragBackground;
            AddToClassList("reorderable-list");

            if (header != null) {
                var headerElement = new VisualElement();
                headerElement.AddToClassList("reorderable-list-header");
                header(headerElement);
                Add(headerElement);
            }

            m_Content = new VisualElement();
            m_Content.AddToClassList("reorderable-list-content");
            Add(m_Content);
            m_DropBar = new VisualElement();
            m_DropBar.AddToClassList("reorderable-list-drop-bar");
            m_DropBar.pickingMode = PickingMode.Ignore;
            m_DropBar.style.position = Position.Absolute;
            m_DropBar.style.height = c_DropBarHeight;
            m_DropBar.style.backgroundColor = new Color(0.24f, 0.49f, 0.91f, 1);
            m_DropBar.style.display = DisplayStyle.None;
            m_Content.Add(m_DropBar);

            m_Content.RegisterCallback<MouseDownEvent>(OnMouseDown, TrickleDown.TrickleDown);
            m_Content.RegisterCallback<MouseMoveEvent>(OnMouseMove, TrickleDown.TrickleDown);
            m_Content.RegisterCallback<MouseUpEvent>(OnMouseUp, TrickleDown.TrickleDown);

            Refresh();
        }

        /// <summary>
        /// Replaces the items source (null clears the list) and rebinds the rows.
        /// </summary>
        public void Refresh(IList itemsSource)
        {
            m_ItemsSource = itemsSource;
            Refresh();
        }

        /// <summary>
        /// Makes or removes rows so that there is one an item, then binds every row to its item.
        /// </summary>
        public void Refresh()
        {
            var count = m_ItemsSource != null ? m_ItemsSource.Count : 0;
            while (m_ListItems.Count > count) {
                m_ListItems[m_ListItems.Count - 1].RemoveFromHierarchy();
                m_ListItems.RemoveAt(m_ListItems.Count - 1);
            }
            while (m_ListItems.Count < count) {
                var row = new ReorderableListItem();
                m_ListItems.Add(row);
                m_Content.Add(row);
                row.RegisterCallback<MouseEnterEvent>(c => {
                    if (HighlightHoveredItem) {
                        row.AddToClassList(c_HoveredClassName);
                    }
                });
                row.RegisterCallback<MouseLeaveEvent>(c => row.RemoveFromClassList(c_HoveredClassName));
                m_MakeItem?.Invoke(row.ItemContents, m_ListItems.Count - 1);
            }
            if (m_SelectedIndex >= count) {
                m_SelectedIndex = -1;
            }
            UpdateRowStyles();
            for (int i = 0; i < count; ++i) {
                m_BindItem?.Invoke(m_ListItems[i].ItemContents, i);
            }
        }

        /// <summary>
        /// Applies the knob visibility, the height buffer and the selection highlight to the rows.
        /// </summary>
        private void UpdateRowStyles()
        {
            for (int i = 0; i < m_ListItems.Count; ++i) {
                m_ListItems[i].Knob.style.display = m_ShowReorderKnob && EnableReorder ? DisplayStyle.Flex : DisplayStyle.None;
                m_ListItems[i].style.paddingBottom = m_ElementHeightBuffer;
                if (HighlightSelectedItem && i == m_SelectedIndex) {
                    m_ListItems[i].AddToClassList(c_SelectedClassName);
                } else {
                    m_ListItems[i].RemoveFromClassList(c_SelectedClassName);
                }
            }
        }

        /// <summary>
        /// Remembers the row a left button press is on: a click selects it, a drag moves it.
        /// </summary>
        private void OnMouseDown(MouseDownEvent evt)
        {
            m_PressIndex = -1;
            if (evt.button != 0 || !enabledInHierarchy) {
                return;
            }
            for (var element = evt.target as VisualElement; element != null && element != m_Content; element = element.parent) {
                if (element is ReorderableListItem row && row.parent == m_Content) {
                    m_PressIndex = m_ListItems.IndexOf(row);
                    break;
                }
            }
            m_PressY = m_LastY = m_Content.WorldToLocal(evt.mousePosition).y;
        }

        /// <summary>
        /// Starts the drag once the mouse has moved far enough, then moves the dragged row and shows where it would drop.
        /// </summary>
        private void OnMouseMove(MouseMoveEvent evt)
        {
            if (m_PressIndex < 0) {
                return;
            }
            var y = m_Content.WorldToLocal(evt.mousePosition).y;
            if (!m_Dragging) {
                if (!EnableReorder || Math.Abs(y - m_PressY) < c_DragThreshold) {
                    return;
                }
                StartDrag();
            }
            evt.StopPropagation();

            var delta = y - m_LastY;
            m_LastY = y;
            m_DragTop += delta;
            m_ListItems[m_PressIndex].style.top = m_DragTop;
            m_HoverIndex = GetHoverIndex(y);
            var canReorder = ReorderCallbacks?.CanReorder == null || ReorderCallbacks.CanReorder(m_PressIndex, m_HoverIndex);
            m_DropBar.style.display = canReorder ? DisplayStyle.Flex : DisplayStyle.None;
            m_DropBar.style.top = (m_HoverIndex > m_PressIndex ? m_Slots[m_HoverIndex].yMax : m_Slots[m_HoverIndex].y) - c_DropBarHeight / 2;
            if (ReorderCallbacks?.OnMouseMove != null) {
                // The callback moves the rows of the group itself.
                ReorderCallbacks.OnMouseMove(delta, m_PressIndex, m_HoverIndex);
            } else {
                for (int i = 1; i <= m_GroupCount; ++i) {
                    m_ListItems[m_PressIndex + i].style.top = m_Slots[m_PressIndex + i].y + m_DragTop - m_Slots[m_PressIndex].y;
                }
            }
        }

        /// <summary>
        /// Drops the dragged row, or selects the clicked row.
        /// </summary>
        private void OnMouseUp(MouseUpEvent evt)
        {
            if (m_PressIndex < 0 || evt.button != 0) {
                return;
            }
            var index = m_PressIndex;
            m_PressIndex = -1;
            if (!m_Dragging) {
                m_SelectedIndex = index;
                UpdateRowStyles();
                return;
            }
            evt.StopPropagation();

            var hoverIndex = m_HoverIndex;
            var groupCount = m_GroupCount;
            // The callback still sees the drag as it was (rows and drop bar) when it runs.
            ReorderCallbacks?.OnMouseUp?.Invoke(index, hoverIndex);
            EndDrag();
            if (hoverIndex == index) {
                return;
            }
            if (ReorderItemSource && m_ItemsSource != null) {
                if (m_UnityObject != null) {
                    Undo.RecordObject(m_UnityObject, "Reorder");
                }
                // The dragged item and the rows of its group move as a block.
                var block = new List<object>();
                for (int i = 0; i <= groupCount; ++i) {
                    block.Add(m_ItemsSource[index]);
                    m_ItemsSource.RemoveAt(index);
                }
                var target = hoverIndex > index ? hoverIndex - groupCount : hoverIndex;
                for (int i = 0; i < block.Count; ++i) {
                    m_ItemsSource.Insert(target + i, block[i]);
                }
            }
            m_OnReorder?.Invoke(index, hoverIndex);
            if (ReorderItemSource) {
                Refresh();
            }
        }

        /// <summary>
        /// Takes the dragged row (and the rows of its group) out of the flow, leaving a placeholder of their height.
        /// </summary>
        private void StartDrag()
        {
            m_Dragging = true;
            m_Content.CaptureMouse();
            m_Slots = new Rect[m_ListItems.Count];
            for (int i = 0; i < m_ListItems.Count; ++i) {
                m_Slots[i] = m_ListItems[i].layout;
            }
            m_GroupCount = ReorderCallbacks?.GroupCount != null ? Mathf.Clamp(ReorderCallbacks.GroupCount(m_PressIndex), 0, m_ListItems.Count - 1 - m_PressIndex) : 0;
            m_HoverIndex = m_PressIndex;
            m_DragTop = m_Slots[m_PressIndex].y;

            m_Placeholder = new VisualElement();
            m_Placeholder.AddToClassList("reorderable-list-placeholder");
            m_Placeholder.pickingMode = PickingMode.Ignore;
            m_Placeholder.style.height = m_Slots[m_PressIndex + m_GroupCount].yMax - m_Slots[m_PressIndex].y;
            m_Placeholder.style.opacity = 0.5f;
            m_OnDrawDragBackground?.Invoke(m_PressIndex, m_Placeholder);
            m_Content.Insert(m_Content.IndexOf(m_ListItems[m_PressIndex]), m_Placeholder);

            for (int i = 0; i <= m_GroupCount; ++i) {
                var row = m_ListItems[m_PressIndex + i];
                row.AddToClassList(c_DraggedClassName);
                row.style.position = Position.Absolute;
                row.style.left = m_Slots[m_PressIndex + i].x;
                row.style.top = m_Slots[m_PressIndex + i].y;
                row.style.width = m_Slots[m_PressIndex + i].width;
                row.BringToFront();
            }
            m_DropBar.style.left = 0;
            m_DropBar.style.width = m_Content.layout.width;
            m_DropBar.BringToFront();
        }

        /// <summary>
        /// Puts the dragged rows back in the flow and removes the placeholder and the drop bar.
        /// </summary>
        private void EndDrag()
        {
            m_Dragging = false;
            m_Content.ReleaseMouse();
            m_DropBar.style.display = DisplayStyle.None;
            m_Placeholder?.RemoveFromHierarchy();
            m_Placeholder = null;
            for (int i = 0; i < m_ListItems.Count; ++i) {
                var row = m_ListItems[i];
                if (!row.ClassListContains(c_DraggedClassName)) {
                    continue;
                }
                row.RemoveFromClassList(c_DraggedClassName);
                row.style.position = Position.Relative;
                row.style.left = StyleKeyword.Null;
                row.style.top = StyleKeyword.Null;
                row.style.width = StyleKeyword.Null;
            }
            // The rows go back in list order (bringing them to the front moved them to the end).
            for (int i = 0; i < m_ListItems.Count; ++i) {
                m_ListItems[i].BringToFront();
            }
            m_DropBar.BringToFront();
        }

        /// <summary>
        /// The index of the row slot under the y position (slots as they were when the drag started); the dragged row's own group counts as its index.
        /// </summary>
        private int GetHoverIndex(float y)
        {
            var hoverIndex = m_Slots.Length - 1;
            for (int i = 0; i < m_Slots.Length; ++i) {
                if (y < m_Slots[i].yMax) {
                    hoverIndex = i;
                    break;
                }
            }
            if (hoverIndex > m_PressIndex && hoverIndex <= m_PressIndex + m_GroupCount) {
                hoverIndex = m_PressIndex;
            }
            return hoverIndex;
        }
    }

    /// <summary>
    /// A row of the DynamicReorderableList: the reorder knob and the contents made by makeItem.
    /// </summary>
    public class ReorderableListItem : VisualElement
    {
        private readonly VisualElement m_ItemContents;

        /// <summary>
        /// The row's contents (child 0 is the element made by makeItem).
        /// </summary>
        public VisualElement ItemContents { get => m_ItemContents; }

        internal Label Knob { get; }

        internal ReorderableListItem()
        {
            AddToClassList("reorderable-list-item");
            style.flexDirection = FlexDirection.Row;
            Knob = new Label("=");
            Knob.AddToClassList("reorderable-list-knob");
            Add(Knob);
            m_ItemContents = new VisualElement();
            m_ItemContents.AddToClassList("reorderable-list-item-contents");
            m_ItemContents.style.flexGrow = 1;
            Add(m_ItemContents);
        }
    }

    /// <summary>
    /// Callbacks that customise the drag of a DynamicReorderableList (used to drag groups of rows).
    /// </summary>
    public class ReorderableListReorderCallbacks
    {
        internal Action<float, int, int> OnMouseMove { get; }
        internal Action<int, int> OnMouseUp { get; }
        internal Func<int, int, bool> CanReorder { get; }
        internal Func<int, int> GroupCount { get; }

        /// <summary>
        /// ReorderableListReorderCallbacks constructor.
        /// </summary>
        /// <param name="reserved">Passed null by every caller; unused.</param>
        /// <param name="onMouseMove">Called while dragging (vertical mouse movement since the last call, dragged index, hovered index); it moves the group's rows.</param>
        /// <param name="onMouseUp">Called when the row is dropped (dragged index, hovered index), before onReorder.</param>
        /// <param name="canReorder">Can the dragged row drop at the hovered index? The drop bar shows only when it can.</param>
        /// <param name="groupCount">The number of rows after the dragged row that move with it.</param>
        public ReorderableListReorderCallbacks(object reserved, Action<float, int, int> onMouseMove, Action<int, int> onMouseUp, Func<int, int, bool> canReorder, Func<int, int> groupCount)
        {
            OnMouseMove = onMouseMove;
            OnMouseUp = onMouseUp;
            CanReorder = canReorder;
            GroupCount = groupCount;
        }
    }
}
