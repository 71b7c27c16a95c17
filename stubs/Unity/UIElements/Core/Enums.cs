// Stand-in for the Unity engine: the UI toolkit's enumerations.
using System;

namespace UnityEngine.UIElements
{
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Position { Relative, Absolute }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Overflow { Visible, Hidden }
    public enum WhiteSpace { Normal, NoWrap }
    public enum PickingMode { Position, Ignore }
    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }
    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }
    public enum PropagationPhase { None = 0, TrickleDown = 1, AtTarget = 2, DefaultActionAtTarget = 5, BubbleUp = 3, DefaultAction = 4 }
    public enum LineCap { Butt, Round }
    public enum LineJoin { Miter, Bevel, Round }
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }

    [Flags]
    public enum UsageHints { None = 0, DynamicTransform = 1, GroupTransform = 2, MaskContainer = 4, DynamicColor = 8 }
}
