// Stand-in for the Unity editor: the editor's UI toolkit toolbar and toolbar button.
using System;
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public class Toolbar : VisualElement
    {
        public static readonly string ussClassName = "unity-toolbar";

        public Toolbar()
        {
            AddToClassList(ussClassName);
            // The default stylesheet lays a toolbar's items out in a row.
            style.flexDirection = FlexDirection.Row;
        }
    }

    public class ToolbarButton : Button
    {
        public static new readonly string ussClassName = "unity-toolbar-button";

        public ToolbarButton() : this(null) { }

        public ToolbarButton(Action clickEvent) : base(clickEvent)
        {
            AddToClassList(ussClassName);
        }
    }
}
