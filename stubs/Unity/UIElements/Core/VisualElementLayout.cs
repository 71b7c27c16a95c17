// Stand-in for the Unity engine: the element's geometry (plain layout pass, transform, bounds, coordinate changes, picking, repaint).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>A 2D affine matrix: x' = a x + c y + tx, y' = b x + d y + ty.</summary>
    internal struct Affine2D
    {
        public float a, b, c, d, tx, ty;

        public static Affine2D Identity { get { return new Affine2D { a = 1, d = 1 }; } }
        public static Affine2D Translate(float x, float y) { return new Affine2D { a = 1, d = 1, tx = x, ty = y }; }

        public static Affine2D RotateScale(float radians, float sx, float sy)
        {
            var cos = (float)Math.Cos(radians);
            var sin = (float)Math.Sin(radians);
            return new Affine2D { a = cos * sx, b = sin * sx, c = -sin * sy, d = cos * sy };
        }

        public static Affine2D operator *(Affine2D m, Affine2D n)
        {
            return new Affine2D {
                a = m.a * n.a + m.c * n.b, b = m.b * n.a + m.d * n.b,
                c = m.a * n.c + m.c * n.d, d = m.b * n.c + m.d * n.d,
                tx = m.a * n.tx + m.c * n.ty + m.tx, ty = m.b * n.tx + m.d * n.ty + m.ty
            };
        }

        public Vector2 Apply(Vector2 p) { return new Vector2(a * p.x + c * p.y + tx, b * p.x + d * p.y + ty); }

        public Affine2D Inverse()
        {
            var det = a * d - b * c;
            if (Math.Abs(det) < 1e-12f) { return Identity; }
            var inv = new Affine2D { a = d / det, b = -b / det, c = -c / det, d = a / det };
            inv.tx = -(inv.a * tx + inv.c * ty);
            inv.ty = -(inv.b * tx + inv.d * ty);
            return inv;
        }

        /// <summary>The axis-aligned bounds of the transformed rectangle.</summary>
        public Rect Apply(Rect r)
        {
            var p0 = Apply(new Vector2(r.xMin, r.yMin));
            var p1 = Apply(new Vector2(r.xMax, r.yMin));
            var p2 = Apply(new Vector2(r.xMax, r.yMax));
            var p3 = Apply(new Vector2(r.xMin, r.yMax));
            var xMin = Math.Min(Math.Min(p0.x, p1.x), Math.Min(p2.x, p3.x));
            var yMin = Math.Min(Math.Min(p0.y, p1.y), Math.Min(p2.y, p3.y));
            var xMax = Math.Max(Math.Max(p0.x, p1.x), Math.Max(p2.x, p3.x));
            var yMax = Math.Max(Math.Max(p0.y, p1.y), Math.Max(p2.y, p3.y));
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }

    public partial class VisualElement
    {
        private Rect m_Layout;
        private bool m_LaidOut;
        private Vector3 m_Position;
        private Quaternion m_Rotation;
        private Vector3 m_Scale;
        private bool m_RepaintDirty;
        private Vector2 m_Measured;

        // ---- Transform ----

        public ITransform transform { get { return this; } }
        Vector3 ITransform.position { get { return m_Position; } set { m_Position = value; } }
        Quaternion ITransform.rotation { get { return m_Rotation; } set { m_Rotation = value; } }
        Vector3 ITransform.scale { get { return m_Scale; } set { m_Scale = value; } }
        Matrix4x4 ITransform.matrix { get { return Matrix4x4.TRS(m_Position, m_Rotation, m_Scale); } }

        /// <summary>The rectangle given by the last layout pass, relative to the parent.</summary>
        public Rect layout { get { return m_Layout; } }
        internal bool HostLaidOut { get { return m_LaidOut; } }

        /// <summary>The layout rectangle inside padding and borders, in the element's own coordinates.</summary>
        public Rect contentRect
        {
            get {
                var s = resolvedStyle;
                var left = s.paddingLeft + s.borderLeftWidth;
                var top = s.paddingTop + s.borderTopWidth;
                return new Rect(left, top, Math.Max(0, m_Layout.width - left - s.paddingRight - s.borderRightWidth),
                                Math.Max(0, m_Layout.height - top - s.paddingBottom - s.borderBottomWidth));
            }
        }

        /// <summary>The element's matrix into its parent's space: layout offset, then the transform about its origin.</summary>
        internal Affine2D LocalMatrix()
        {
            var originStyle = style.transformOrigin;
            var origin = originStyle.IsSet ? originStyle.value : TransformOrigin.Initial();
            var ox = origin.x.Resolve(m_Layout.width);
            var oy = origin.y.Resolve(m_Layout.height);
            var angle = 2 * Math.Atan2(m_Rotation.z, m_Rotation.w);
            return Affine2D.Translate(m_Layout.x + m_Position.x + ox, m_Layout.y + m_Position.y + oy) *
                   Affine2D.RotateScale((float)angle, m_Scale.x, m_Scale.y) * Affine2D.Translate(-ox, -oy);
        }

        internal Affine2D WorldMatrix()
        {
            var m = LocalMatrix();
            for (var e = m_Parent; e != null; e = e.m_Parent) {
                m = e.LocalMatrix() * m;
            }
            return m;
        }

        /// <summary>The element's rectangle in panel coordinates.</summary>
        public Rect worldBound { get { return WorldMatrix().Apply(new Rect(0, 0, m_Layout.width, m_Layout.height)); } }

        // src calls these inside element classes without a receiver, so they are instance members too.
        public Vector2 WorldToLocal(Vector2 p) { return VisualElementExtensions.WorldToLocal(this, p); }
        public void AddManipulator(IManipulator manipulator) { VisualElementExtensions.AddManipulator(this, manipulator); }
        public void RemoveManipulator(IManipulator manipulator) { VisualElementExtensions.RemoveManipulator(this, manipulator); }

        public virtual bool ContainsPoint(Vector2 localPoint)
        {
            return new Rect(0, 0, m_Layout.width, m_Layout.height).Contains(localPoint);
        }

        public virtual bool Overlaps(Rect rectangle)
        {
            return new Rect(0, 0, m_Layout.width, m_Layout.height).Overlaps(rectangle, true);
        }

        // ---- Picking ----

        /// <summary>The topmost element of this subtree under the panel point, or null.</summary>
        internal VisualElement Pick(Vector2 worldPoint)
        {
            if (!IsShown()) { return null; }
            for (int i = m_Children.Count - 1; i >= 0; --i) {
                var picked = m_Children[i].Pick(worldPoint);
                if (picked != null) { return picked; }
            }
            if (pickingMode == PickingMode.Position && ContainsPoint(WorldMatrix().Inverse().Apply(worldPoint))) {
                return this;
            }
            return null;
        }

        private bool IsShown()
        {
            if (style.display.IsSet && style.display.value == DisplayStyle.None) { return false; }
            return !(style.visibility.IsSet && style.visibility.value == Visibility.Hidden);
        }

        // ---- Repaint ----

        /// <summary>Called on repaint with a context whose painter draws nothing (headless).</summary>
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public void MarkDirtyRepaint() { m_RepaintDirty = true; }

        /// <summary>Regenerates the content of every dirty, displayed element of the subtree.</summary>
        internal void Repaint()
        {
            if (!IsShown()) { return; }
            if (m_RepaintDirty) {
                m_RepaintDirty = false;
                if (generateVisualContent != null) {
                    generateVisualContent(new MeshGenerationContext(this));
                }
                if (this is ImmediateModeElement immediate) {
                    immediate.RunImmediateRepaint();
                }
            }
            foreach (var child in m_Children.ToArray()) {
                child.Repaint();
            }
        }

        // ---- Layout pass ----

        private bool IsAbsolute { get { return resolvedStyle.position == Position.Absolute; } }
        private bool IsDisplayNone { get { return style.display.IsSet && style.display.value == DisplayStyle.None; } }
        private bool IsRow { get { var d = FlexDirectionValue(); return d == FlexDirection.Row || d == FlexDirection.RowReverse; } }
        private bool IsReverse { get { var d = FlexDirectionValue(); return d == FlexDirection.RowReverse || d == FlexDirection.ColumnReverse; } }

        /// <summary>The value of a property from the style sheets of this element and its ancestors (nearest and last sheet win), or null.</summary>
        internal string SheetValue(string property)
        {
            for (var element = this; element != null; element = element.parent) {
                if (element.m_StyleSheets == null) { continue; }
                for (int i = element.m_StyleSheets.count - 1; i >= 0; --i) {
                    var value = element.m_StyleSheets[i]?.Find(this, property);
                    if (value != null) { return value; }
                }
            }
            return null;
        }

        /// <summary>The inline flex direction, else the style sheets', else column.</summary>
        private FlexDirection FlexDirectionValue()
        {
            if (style.flexDirection.IsSet) { return style.flexDirection.value; }
            switch (SheetValue("flex-direction")) {
                case "row": return FlexDirection.Row;
                case "row-reverse": return FlexDirection.RowReverse;
                case "column-reverse": return FlexDirection.ColumnReverse;
                default: return FlexDirection.Column;
            }
        }

        /// <summary>The inline flex grow, else the style sheets', else 0.</summary>
        private float FlexGrowValue()
        {
            if (style.flexGrow.IsSet) { return style.flexGrow.value; }
            return float.TryParse(SheetValue("flex-grow"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var grow) ? grow : 0;
        }

        /// <summary>The size this element asks for: set sizes, a text's size, the extent of its children, or 16 x 16 when empty.</summary>
        internal virtual Vector2 MeasureContent()
        {
            var size = Vector2.zero;
            var row = IsRow;
            foreach (var child in m_Children) {
                if (child.IsDisplayNone || child.IsAbsolute) { continue; }
                var m = child.m_Measured;
                var w = m.x + ResolvedStyle.Len(child.style.marginLeft, 0, 0) + ResolvedStyle.Len(child.style.marginRight, 0, 0);
                var h = m.y + ResolvedStyle.Len(child.style.marginTop, 0, 0) + ResolvedStyle.Len(child.style.marginBottom, 0, 0);
                if (row) {
                    size.x += w;
                    size.y = Math.Max(size.y, h);
                } else {
                    size.x = Math.Max(size.x, w);
                    size.y += h;
                }
            }
            return size;
        }

        private Vector2 Insets()
        {
            var s = style;
            return new Vector2(ResolvedStyle.Len(s.paddingLeft, 0, 0) + ResolvedStyle.Len(s.paddingRight, 0, 0) + ResolvedStyle.Num(s.borderLeftWidth, 0) + ResolvedStyle.Num(s.borderRightWidth, 0),
                               ResolvedStyle.Len(s.paddingTop, 0, 0) + ResolvedStyle.Len(s.paddingBottom, 0, 0) + ResolvedStyle.Num(s.borderTopWidth, 0) + ResolvedStyle.Num(s.borderBottomWidth, 0));
        }

        /// <summary>Bottom-up pass: the size each element would take on its own.</summary>
        internal void Measure()
        {
            foreach (var child in m_Children) {
                child.Measure();
            }
            if (IsDisplayNone) {
                m_Measured = Vector2.zero;
                return;
            }
            Vector2 size;
            // An empty element that is not a TextElement measures 16 x 16 in this stub. In Unity's
            // layout, an empty element with no set size has a content size of zero.
            if (m_Children.Count == 0 && !(this is TextElement)) {
                size = new Vector2(16, 16);
            } else {
                size = MeasureContent() + Insets();
            }
            if (style.width.IsSet && style.width.value.unit == LengthUnit.Pixel) { size.x = style.width.value.value; }
            if (style.height.IsSet && style.height.value.unit == LengthUnit.Pixel) { size.y = style.height.value.value; }
            m_Measured = Clamp(size, 0, 0);
        }

        private Vector2 Clamp(Vector2 size, float parentWidth, float parentHeight)
        {
            var s = style;
            if (s.maxWidth.IsSet) { size.x = Math.Min(size.x, s.maxWidth.value.Resolve(parentWidth)); }
            if (s.maxHeight.IsSet) { size.y = Math.Min(size.y, s.maxHeight.value.Resolve(parentHeight)); }
            if (s.minWidth.IsSet) { size.x = Math.Max(size.x, s.minWidth.value.Resolve(parentWidth)); }
            if (s.minHeight.IsSet) { size.y = Math.Max(size.y, s.minHeight.value.Resolve(parentHeight)); }
            return size;
        }

        /// <summary>Top-down pass: places the element at the given rect (parent coordinates), then its children; collects changed elements.</summary>
        internal void Arrange(Rect rect, List<VisualElement> changed)
        {
            if (!m_LaidOut || rect != m_Layout) {
                changed.Add(this);
                m_RepaintDirty = true;
            }
            m_Layout = rect;
            m_LaidOut = true;

            // Padding, borders, margins, sizes, justify and align are read only from the inline
            // style here. Only flex-direction and flex-grow also fall back to style sheets. Unity
            // applies style sheets to all of these properties.
            var s = style;
            var padLeft = ResolvedStyle.Len(s.paddingLeft, rect.width, 0) + ResolvedStyle.Num(s.borderLeftWidth, 0);
            var padTop = ResolvedStyle.Len(s.paddingTop, rect.width, 0) + ResolvedStyle.Num(s.borderTopWidth, 0);
            var inner = new Rect(padLeft, padTop,
                                 Math.Max(0, rect.width - padLeft - ResolvedStyle.Len(s.paddingRight, rect.width, 0) - ResolvedStyle.Num(s.borderRightWidth, 0)),
                                 Math.Max(0, rect.height - padTop - ResolvedStyle.Len(s.paddingBottom, rect.width, 0) - ResolvedStyle.Num(s.borderBottomWidth, 0)));

            var row = IsRow;
            var flow = new List<VisualElement>();
            // All flow children go on a single line because flex-wrap is never read. Unity can
            // wrap them onto more lines.
            foreach (var child in m_Children) {
                if (child.IsDisplayNone) {
                    child.ArrangeHidden(changed);
                } else if (child.IsAbsolute) {
                    child.Arrange(child.AbsoluteRect(rect.width, rect.height), changed);
                } else {
                    flow.Add(child);
                }
            }
            if (IsReverse) { flow.Reverse(); }

            // Main-axis sizes, then the free space shared by flex-grow.
            var mainSize = row ? inner.width : inner.height;
            var crossSize = row ? inner.height : inner.width;
            var sizes = new float[flow.Count];
            float used = 0, grow = 0;
            for (int i = 0; i < flow.Count; ++i) {
                var c = flow[i];
                var set = row ? c.style.width : c.style.height;
                sizes[i] = set.IsSet ? set.value.Resolve(mainSize) : (row ? c.m_Measured.x : c.m_Measured.y);
                if (c.style.flexBasis.IsSet) { sizes[i] = c.style.flexBasis.value.Resolve(mainSize); }
                used += sizes[i] + c.MainMargins(row, rect.width);
                grow += c.FlexGrowValue();
            }
            // Negative free space is left as overflow, so children are never shrunk. Unity's
            // flex-shrink, which is 1 by default, shrinks them to fit. For example, two 80 px
            // children in a 100 px row keep 80 px each, and the second one ends 60 px past the
            // edge.
            var free = mainSize - used;
            var offset = 0f;
            if (free > 0 && grow > 0) {
                for (int i = 0; i < flow.Count; ++i) {
                    sizes[i] += free * flow[i].FlexGrowValue() / grow;
                }
            } else if (free > 0) {
                // Only Center and FlexEnd move the children here. SpaceBetween, SpaceAround and
                // any other justify value leave them at the start, while Unity spreads the free
                // space between or around them.
                var justify = ResolvedStyle.En(s.justifyContent, Justify.FlexStart);
                if (justify == Justify.Center) { offset = free / 2; }
                if (justify == Justify.FlexEnd) { offset = free; }
            }

            var alignItems = ResolvedStyle.En(s.alignItems, Align.Stretch);
            for (int i = 0; i < flow.Count; ++i) {
                var c = flow[i];
                var cs = c.style;
                var marginStart = row ? ResolvedStyle.Len(cs.marginLeft, rect.width, 0) : ResolvedStyle.Len(cs.marginTop, rect.width, 0);
                var marginEnd = row ? ResolvedStyle.Len(cs.marginRight, rect.width, 0) : ResolvedStyle.Len(cs.marginBottom, rect.width, 0);
                var crossStart = row ? ResolvedStyle.Len(cs.marginTop, rect.width, 0) : ResolvedStyle.Len(cs.marginLeft, rect.width, 0);
                var crossEnd = row ? ResolvedStyle.Len(cs.marginBottom, rect.width, 0) : ResolvedStyle.Len(cs.marginRight, rect.width, 0);

                var crossSet = row ? cs.height : cs.width;
                var align = ResolvedStyle.En(cs.alignSelf, Align.Auto);
                if (align == Align.Auto) { align = alignItems; }
                float cross;
                if (crossSet.IsSet) {
                    cross = crossSet.value.Resolve(crossSize);
                } else if (align == Align.Stretch) {
                    cross = Math.Max(0, crossSize - crossStart - crossEnd);
                } else {
                    cross = row ? c.m_Measured.y : c.m_Measured.x;
                }
                var crossPos = crossStart;
                if (align == Align.Center) { crossPos = (crossSize - cross) / 2; }
                if (align == Align.FlexEnd) { crossPos = crossSize - cross - crossEnd; }

                offset += marginStart;
                var size = c.Clamp(row ? new Vector2(sizes[i], cross) : new Vector2(cross, sizes[i]), inner.width, inner.height);
                var childRect = row ? new Rect(inner.x + offset, inner.y + crossPos, size.x, size.y)
                                    : new Rect(inner.x + crossPos, inner.y + offset, size.x, size.y);
                c.Arrange(childRect, changed);
                offset += (row ? size.x : size.y) + marginEnd;
            }
        }

        private float MainMargins(bool row, float parentWidth)
        {
            return row ? ResolvedStyle.Len(style.marginLeft, parentWidth, 0) + ResolvedStyle.Len(style.marginRight, parentWidth, 0)
                       : ResolvedStyle.Len(style.marginTop, parentWidth, 0) + ResolvedStyle.Len(style.marginBottom, parentWidth, 0);
        }

        /// <summary>An absolute element sits at left/top (or right/bottom) of its parent; left and right together give its width.</summary>
        private Rect AbsoluteRect(float parentWidth, float parentHeight)
        {
            var s = style;
            var size = m_Measured;
            if (s.width.IsSet) { size.x = s.width.value.Resolve(parentWidth); }
            else if (s.left.IsSet && s.right.IsSet) { size.x = Math.Max(0, parentWidth - s.left.value.Resolve(parentWidth) - s.right.value.Resolve(parentWidth)); }
            if (s.height.IsSet) { size.y = s.height.value.Resolve(parentHeight); }
            else if (s.top.IsSet && s.bottom.IsSet) { size.y = Math.Max(0, parentHeight - s.top.value.Resolve(parentHeight) - s.bottom.value.Resolve(parentHeight)); }
            size = Clamp(size, parentWidth, parentHeight);

            var x = s.left.IsSet ? s.left.value.Resolve(parentWidth) : (s.right.IsSet ? parentWidth - s.right.value.Resolve(parentWidth) - size.x : 0);
            var y = s.top.IsSet ? s.top.value.Resolve(parentHeight) : (s.bottom.IsSet ? parentHeight - s.bottom.value.Resolve(parentHeight) - size.y : 0);
            x += ResolvedStyle.Len(s.marginLeft, parentWidth, 0);
            y += ResolvedStyle.Len(s.marginTop, parentWidth, 0);
            return new Rect(x, y, size.x, size.y);
        }

        /// <summary>An element with display None (and its subtree) gets an empty rect.</summary>
        private void ArrangeHidden(List<VisualElement> changed)
        {
            var rect = new Rect(0, 0, 0, 0);
            if (m_LaidOut && m_Layout != rect) {
                changed.Add(this);
            }
            m_Layout = rect;
            m_LaidOut = true;
            foreach (var child in m_Children) {
                child.ArrangeHidden(changed);
            }
        }
    }
}
