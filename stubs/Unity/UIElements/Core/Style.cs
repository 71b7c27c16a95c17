// Stand-in for the Unity engine: an element's inline style (IStyle) and its resolved values (IResolvedStyle).
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Declares only part of Unity's IStyle. Properties such as flexWrap, translate, rotate, scale
    /// and letterSpacing are absent.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleLength bottom { get; set; }
        StyleColor color { get; set; }
        StyleCursor cursor { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleLength flexBasis { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength height { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleLength left { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength minWidth { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength right { get; set; }
        StyleLength top { get; set; }
        StyleTransformOrigin transformOrigin { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleLength width { get; set; }
    }

    /// <summary>The style set in code on one element; every property starts unset (keyword Null).</summary>
    internal class InlineStyle : IStyle
    {
        public StyleEnum<Align> alignItems { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignSelf { get; set; } = StyleKeyword.Null;
        public StyleColor backgroundColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderBottomColor { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get; set; } = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get; set; } = StyleKeyword.Null;
        public StyleColor borderLeftColor { get; set; } = StyleKeyword.Null;
        public StyleFloat borderLeftWidth { get; set; } = StyleKeyword.Null;
        public StyleColor borderRightColor { get; set; } = StyleKeyword.Null;
        public StyleFloat borderRightWidth { get; set; } = StyleKeyword.Null;
        public StyleColor borderTopColor { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get; set; } = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
        public StyleCursor cursor { get; set; } = StyleKeyword.Null;
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleLength flexBasis { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat flexShrink { get; set; } = StyleKeyword.Null;
        public StyleLength fontSize { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleEnum<Justify> justifyContent { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength marginLeft { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength maxHeight { get; set; } = StyleKeyword.Null;
        public StyleLength maxWidth { get; set; } = StyleKeyword.Null;
        public StyleLength minHeight { get; set; } = StyleKeyword.Null;
        public StyleLength minWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleEnum<Overflow> overflow { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleLength paddingLeft { get; set; } = StyleKeyword.Null;
        public StyleLength paddingRight { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleTransformOrigin transformOrigin { get; set; } = StyleKeyword.Null;
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; } = StyleKeyword.Null;
        public StyleEnum<TextAnchor> unityTextAlign { get; set; } = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleEnum<WhiteSpace> whiteSpace { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
    }

    /// <summary>
    /// Declares only part of Unity's IResolvedStyle. Margins, offsets, flex values and others are
    /// absent.
    /// </summary>
    public interface IResolvedStyle
    {
        float borderBottomWidth { get; }
        float borderLeftWidth { get; }
        float borderRightWidth { get; }
        float borderTopWidth { get; }
        Color color { get; }
        DisplayStyle display { get; }
        float height { get; }
        StyleFloat maxWidth { get; }
        StyleFloat minHeight { get; }
        StyleFloat minWidth { get; }
        float paddingBottom { get; }
        float paddingLeft { get; }
        float paddingRight { get; }
        float paddingTop { get; }
        Position position { get; }
        Visibility visibility { get; }
        float width { get; }
    }

    /// <summary>Values as the layout pass used them: the inline style when set, the inherited or initial value otherwise.</summary>
    internal class ResolvedStyle : IResolvedStyle
    {
        /// <summary>The initial text colour (light text, as on the dark editor skin).</summary>
        internal static readonly Color s_DefaultColor = new Color(0.769f, 0.769f, 0.769f, 1f);

        private readonly VisualElement m_Element;

        public ResolvedStyle(VisualElement element) { m_Element = element; }

        /// <summary>
        /// Values come from inline styles only, except that position also consults SheetValue and
        /// height and width come from layout. Unity's resolved style reflects style sheets and the
        /// layout engine for every property.
        /// </summary>
        private IStyle S { get { return m_Element.style; } }
        private float ParentWidth { get { return m_Element.hierarchy.parent != null ? m_Element.hierarchy.parent.layout.width : m_Element.layout.width; } }
        private float ParentHeight { get { return m_Element.hierarchy.parent != null ? m_Element.hierarchy.parent.layout.height : m_Element.layout.height; } }

        internal static float Len(StyleLength s, float size, float initial) { return s.IsSet ? s.value.Resolve(size) : initial; }
        internal static float Num(StyleFloat s, float initial) { return s.IsSet ? s.value : initial; }
        internal static T En<T>(StyleEnum<T> s, T initial) where T : struct, System.IConvertible { return s.IsSet ? s.value : initial; }

        public float borderBottomWidth { get { return Num(S.borderBottomWidth, 0); } }
        public float borderLeftWidth { get { return Num(S.borderLeftWidth, 0); } }
        public float borderRightWidth { get { return Num(S.borderRightWidth, 0); } }
        public float borderTopWidth { get { return Num(S.borderTopWidth, 0); } }
        public Color color {
            get {
                // Text colour is inherited down the hierarchy.
                for (var e = m_Element; e != null; e = e.hierarchy.parent) {
                    if (e.style.color.IsSet) { return e.style.color.value; }
                }
                return s_DefaultColor;
            }
        }
        public DisplayStyle display { get { return En(S.display, DisplayStyle.Flex); } }
        public float height { get { return m_Element.layout.height; } }
        public StyleFloat maxWidth { get { return S.maxWidth.IsSet ? new StyleFloat(S.maxWidth.value.Resolve(ParentWidth)) : new StyleFloat(StyleKeyword.None); } }
        public StyleFloat minHeight { get { return S.minHeight.IsSet ? new StyleFloat(S.minHeight.value.Resolve(ParentHeight)) : new StyleFloat(StyleKeyword.Auto); } }
        public StyleFloat minWidth { get { return S.minWidth.IsSet ? new StyleFloat(S.minWidth.value.Resolve(ParentWidth)) : new StyleFloat(StyleKeyword.Auto); } }
        public float paddingBottom { get { return Len(S.paddingBottom, ParentWidth, 0); } }
        public float paddingLeft { get { return Len(S.paddingLeft, ParentWidth, 0); } }
        public float paddingRight { get { return Len(S.paddingRight, ParentWidth, 0); } }
        public float paddingTop { get { return Len(S.paddingTop, ParentWidth, 0); } }
        public Position position { get { return S.position.IsSet ? S.position.value : m_Element.SheetValue("position") == "absolute" ? Position.Absolute : Position.Relative; } }
        public Visibility visibility {
            get {
                // Visibility is inherited down the hierarchy.
                for (var e = m_Element; e != null; e = e.hierarchy.parent) {
                    if (e.style.visibility.IsSet) { return e.style.visibility.value; }
                }
                return Visibility.Visible;
            }
        }
        public float width { get { return m_Element.HostLaidOut ? m_Element.layout.width : float.NaN; } }
    }
}
