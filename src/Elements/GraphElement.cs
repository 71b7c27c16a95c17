using Opsive.GraphDesigner.Editor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Base element which can be found in a graph.
    /// </summary>
    public abstract class GraphElement : VisualElement, ISelectable
    {
        protected int m_Layer;
        protected GraphView m_GraphView;
        protected bool m_Selected;

        public int Layer { get => m_Layer; }
        public virtual bool CanSelect { get => true; }
        /// <summary>
        /// Selects the visual element.
        /// </summary>
        public bool Selected {
            get {
                return m_Selected;
            }
            set {
                // Setting the current value does nothing, so Select runs only on a real change.
                if (m_Selected == value) {
                    return;
                }
                Select(value);
            }
        }
        public ITransform Transform { get => transform; }

        /// <summary>
        /// Initializes the GraphElement. 
        /// </summary>
        public GraphElement(GraphView graphView)
        {
            m_GraphView = graphView;
            RegisterCallback<MouseDownEvent>(OnMouseDown);
        }

        /// <summary>
        /// Determines if the element is selecteds or deselected.
        /// </summary>
        /// <param name="select">True if the element should be selected.</param>
        protected virtual void Select(bool select)
        {
            // Unselectable elements never change state or gain the "selected" class, even when the
            // setter asks.
            if (!CanSelect) {
                return;
            }

            m_Selected = select;
            if (m_Selected) {
                AddToClassList("selected");
            } else {
                RemoveFromClassList("selected");
            }
        }

        /// <summary>
        /// Toggles the element as being selected or deselected.
        /// </summary>
        /// <param name="evt">The event that triggered the call to this method.</param>
        protected virtual void OnMouseDown(MouseDownEvent evt)
        {
            // Only the left button selects, and not while the window holds exclusive selection;
            // other clicks still propagate to the graph view.
            if (evt.button != (int)MouseButton.LeftMouse || m_GraphView.GraphWindow.ExclusiveSelection || !CanSelect) {
                return;
            }

            // The click is consumed before the already-selected check so a second click on a
            // selected element does not reach the graph view and clear the selection.
            evt.StopPropagation();
            if (Selected) {
                return;
            }

            // Only a pure Shift modifier adds to the selection; Shift with any other modifier
            // replaces it.
            if (evt.modifiers != EventModifiers.Shift) {
                m_GraphView.ClearSelection();
            }
            m_GraphView.AddToSelection(this);
        }

        /// <summary>
        /// Returns the location of the element.
        /// </summary>
        public virtual Vector2 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Move the visual element to the new location.
        /// </summary>
        /// <param name="newPos">The new location of the element.</param>
        public virtual void SetPosition(Vector3 newPos)
        {
            transform.position = newPos;
        }

        /// <summary>
        /// Sets the location and size of the element.
        /// </summary>
        /// <param name="rect">The new rect of the element.</param>
        public virtual void SetRect(Rect rect)
        {
            transform.position = rect.position;
            style.width = rect.width;
            style.height = rect.height;
        }

        /// <summary>
        /// Returns the rect of the element.
        /// </summary>
        /// <returns>The rect of the element.</returns>
        public virtual Rect GetRect()
        {
            // Reads back the width and height set by SetRect; lengths in other units or unset
            // styles do not give the laid-out size.
            return new Rect(transform.position, new Vector2(style.width.value.value, style.height.value.value));
        }

        ~GraphElement()
        {
            UnregisterCallback<MouseDownEvent>(OnMouseDown);
        }
    }
}
