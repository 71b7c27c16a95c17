// Stand-in for the Unity engine: the UI toolkit's list views (one row made and bound for each item of a list).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum SelectionType { None, Single, Multiple }

    public abstract class BaseVerticalCollectionView : BindableElement
    {
        public static readonly string ussClassName = "unity-collection-view";
        public static readonly string itemUssClassName = ussClassName + "__item";
        public static readonly string itemSelectedVariantUssClassName = itemUssClassName + "--selected";

        private readonly ScrollView m_ScrollView;
        private readonly List<VisualElement> m_Rows = new List<VisualElement>();
        private IList m_ItemsSource;
        private float m_FixedItemHeight = 22;
        private SelectionType m_SelectionType = SelectionType.Single;
        private int m_SelectedIndex = -1;

        protected BaseVerticalCollectionView()
        {
            AddToClassList(ussClassName);
            m_ScrollView = new ScrollView(ScrollViewMode.Vertical);
            hierarchy.Add(m_ScrollView);
        }

        // Elements added to the list go into its scroll view, where the rows are.
        public override VisualElement contentContainer { get { return m_ScrollView.contentContainer; } }

        public IList itemsSource {
            get { return m_ItemsSource; }
            set { m_ItemsSource = value; RefreshItems(); }
        }

        public float fixedItemHeight {
            get { return m_FixedItemHeight; }
            set { m_FixedItemHeight = value; RefreshItems(); }
        }

        public SelectionType selectionType {
            get { return m_SelectionType; }
            set {
                m_SelectionType = value;
                if (value == SelectionType.None) {
                    selectedIndex = -1;
                }
            }
        }

        // Selecting a row (-1 for none) marks it; a list without selection keeps none.
        public int selectedIndex {
            get { return m_SelectedIndex; }
            // Unity raises its selection-changed events when the selection changes; this stub
            // raises none and only moves the selected class between rows.
            set {
                if (m_SelectionType == SelectionType.None || m_ItemsSource == null || value < 0 || value >= m_ItemsSource.Count) {
                    value = -1;
                }
                m_SelectedIndex = value;
                for (int i = 0; i < m_Rows.Count; ++i) {
                    if (i == value) {
                        m_Rows[i].AddToClassList(itemSelectedVariantUssClassName);
                    } else {
                        m_Rows[i].RemoveFromClassList(itemSelectedVariantUssClassName);
                    }
                }
            }
        }

        // Throws the rows away and makes and binds one for each item.
        public void Rebuild()
        {
            m_ScrollView.contentContainer.Clear();
            m_Rows.Clear();
            var count = m_ItemsSource != null ? m_ItemsSource.Count : 0;
            // Unity's list view makes rows only for the items in view and reuses them while
            // scrolling; this stub makes one row for every item, so a row's index is always its
            // item's index.
            for (int i = 0; i < count; ++i) {
                var row = MakeItem();
                var index = i;
                row.AddToClassList(itemUssClassName);
                row.style.height = m_FixedItemHeight;
                row.RegisterCallback<MouseDownEvent>(evt => {
                    if (evt.button == 0 && enabledInHierarchy) {
                        // A left click selects only this row, even in Multiple mode; in Unity,
                        // Ctrl and Shift clicks add to the selection there.
                        selectedIndex = index;
                    }
                });
                m_ScrollView.contentContainer.Add(row);
                m_Rows.Add(row);
                BindItem(row, i);
            }
            selectedIndex = m_SelectedIndex;
        }

        // Binds the rows again, remaking them when the number of items changed or rows were removed.
        public void RefreshItems()
        {
            var count = m_ItemsSource != null ? m_ItemsSource.Count : 0;
            if (count != m_Rows.Count || m_Rows.Exists(row => row.parent != m_ScrollView.contentContainer)) {
                Rebuild();
                return;
            }
            for (int i = 0; i < m_Rows.Count; ++i) {
                m_Rows[i].style.height = m_FixedItemHeight;
                BindItem(m_Rows[i], i);
            }
        }

        internal abstract VisualElement MakeItem();
        internal abstract void BindItem(VisualElement element, int index);
    }

    public class ListView : BaseVerticalCollectionView
    {
        public static new readonly string ussClassName = "unity-list-view";

        private Func<VisualElement> m_MakeItem;
        private Action<VisualElement, int> m_BindItem;

        public ListView()
        {
            AddToClassList(ussClassName);
        }

        public Func<VisualElement> makeItem {
            get { return m_MakeItem; }
            set { m_MakeItem = value; Rebuild(); }
        }

        public Action<VisualElement, int> bindItem {
            get { return m_BindItem; }
            set { m_BindItem = value; RefreshItems(); }
        }

        // Without makeItem/bindItem a row is a label showing the item.
        internal override VisualElement MakeItem()
        {
            return m_MakeItem != null ? m_MakeItem() : new Label();
        }

        internal override void BindItem(VisualElement element, int index)
        {
            if (m_BindItem != null) {
                m_BindItem(element, index);
            } else if (element is Label label) {
                var item = itemsSource[index];
                label.text = item != null ? item.ToString() : "null";
            }
        }
    }
}
