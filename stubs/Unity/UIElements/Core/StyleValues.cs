// Stand-in for the Unity engine: the UI toolkit's style values (lengths, keywords, colours, enums, origins).
using System;

namespace UnityEngine.UIElements
{
    public struct Length : IEquatable<Length>
    {
        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }

        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public static Length Percent(float value) { return new Length(value, LengthUnit.Percent); }
        public static implicit operator Length(float value) { return new Length(value); }

        /// <summary>The length in pixels, a percentage taken of the given size.</summary>
        internal float Resolve(float size) { return unit == LengthUnit.Percent ? value * size / 100f : value; }

        public static bool operator ==(Length lhs, Length rhs) { return lhs.value == rhs.value && lhs.unit == rhs.unit; }
        public static bool operator !=(Length lhs, Length rhs) { return !(lhs == rhs); }
        public bool Equals(Length other) { return this == other; }
        public override bool Equals(object obj) { return obj is Length l && this == l; }
        public override int GetHashCode() { return value.GetHashCode() ^ (int)unit; }
        public override string ToString() { return unit == LengthUnit.Percent ? value + "%" : value + "px"; }
    }

    public struct StyleLength : IEquatable<StyleLength>
    {
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }
        /// <summary>True when the style holds a length rather than a keyword.</summary>
        internal bool IsSet { get { return keyword == StyleKeyword.Undefined; } }

        public static implicit operator StyleLength(float v) { return new StyleLength(v); }
        public static implicit operator StyleLength(Length v) { return new StyleLength(v); }
        public static implicit operator StyleLength(StyleKeyword keyword) { return new StyleLength(keyword); }
        public static bool operator ==(StyleLength lhs, StyleLength rhs) { return lhs.keyword == rhs.keyword && lhs.value == rhs.value; }
        public static bool operator !=(StyleLength lhs, StyleLength rhs) { return !(lhs == rhs); }
        public bool Equals(StyleLength other) { return this == other; }
        public override bool Equals(object obj) { return obj is StyleLength s && this == s; }
        public override int GetHashCode() { return value.GetHashCode() ^ (int)keyword; }
        public override string ToString() { return IsSet ? value.ToString() : keyword.ToString(); }
    }

    public struct StyleFloat : IEquatable<StyleFloat>
    {
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0; this.keyword = keyword; }

        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        internal bool IsSet { get { return keyword == StyleKeyword.Undefined; } }

        public static implicit operator StyleFloat(float v) { return new StyleFloat(v); }
        public static implicit operator StyleFloat(StyleKeyword keyword) { return new StyleFloat(keyword); }
        public static bool operator ==(StyleFloat lhs, StyleFloat rhs) { return lhs.keyword == rhs.keyword && lhs.value == rhs.value; }
        public static bool operator !=(StyleFloat lhs, StyleFloat rhs) { return !(lhs == rhs); }
        public bool Equals(StyleFloat other) { return this == other; }
        public override bool Equals(object obj) { return obj is StyleFloat s && this == s; }
        public override int GetHashCode() { return value.GetHashCode() ^ (int)keyword; }
        public override string ToString() { return IsSet ? value.ToString() : keyword.ToString(); }
    }

    /// <summary>
    /// Has no ToString override here, so printing it gives the type name. Unity's StyleColor prints
    /// its keyword or colour.
    /// </summary>
    public struct StyleColor : IEquatable<StyleColor>
    {
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }
        internal bool IsSet { get { return keyword == StyleKeyword.Undefined; } }

        public static implicit operator StyleColor(Color v) { return new StyleColor(v); }
        public static implicit operator StyleColor(StyleKeyword keyword) { return new StyleColor(keyword); }
        public static bool operator ==(StyleColor lhs, StyleColor rhs) { return lhs.keyword == rhs.keyword && lhs.value == rhs.value; }
        public static bool operator !=(StyleColor lhs, StyleColor rhs) { return !(lhs == rhs); }
        public bool Equals(StyleColor other) { return this == other; }
        public override bool Equals(object obj) { return obj is StyleColor s && this == s; }
        public override int GetHashCode() { return value.GetHashCode() ^ (int)keyword; }
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public T value { get; set; }
        public StyleKeyword keyword { get; set; }
        internal bool IsSet { get { return keyword == StyleKeyword.Undefined; } }

        public static implicit operator StyleEnum<T>(T v) { return new StyleEnum<T>(v); }
        public static implicit operator StyleEnum<T>(StyleKeyword keyword) { return new StyleEnum<T>(keyword); }
        public static bool operator ==(StyleEnum<T> lhs, StyleEnum<T> rhs) { return lhs.keyword == rhs.keyword && lhs.value.Equals(rhs.value); }
        public static bool operator !=(StyleEnum<T> lhs, StyleEnum<T> rhs) { return !(lhs == rhs); }
        public bool Equals(StyleEnum<T> other) { return this == other; }
        public override bool Equals(object obj) { return obj is StyleEnum<T> s && this == s; }
        public override int GetHashCode() { return value.GetHashCode() ^ (int)keyword; }
        public override string ToString() { return IsSet ? value.ToString() : keyword.ToString(); }
    }

    public struct Cursor : IEquatable<Cursor>
    {
        public Texture2D texture { get; set; }
        public Vector2 hotspot { get; set; }

        public bool Equals(Cursor other) { return Equals(texture, other.texture) && hotspot == other.hotspot; }
        public override bool Equals(object obj) { return obj is Cursor c && Equals(c); }
        public override int GetHashCode() { return hotspot.GetHashCode(); }
    }

    /// <summary>
    /// Has no equality members or IsSet here, so == between two values does not compile. Unity's
    /// StyleCursor implements IEquatable.
    /// </summary>
    public struct StyleCursor
    {
        public StyleCursor(Cursor v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleCursor(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Cursor value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleCursor(Cursor v) { return new StyleCursor(v); }
        public static implicit operator StyleCursor(StyleKeyword keyword) { return new StyleCursor(keyword); }
    }

    public struct TransformOrigin : IEquatable<TransformOrigin>
    {
        public TransformOrigin(Length x, Length y, float z = 0) { this.x = x; this.y = y; this.z = z; }

        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }

        /// <summary>The centre of the element, the initial origin.</summary>
        public static TransformOrigin Initial() { return new TransformOrigin(Length.Percent(50), Length.Percent(50), 0); }

        public bool Equals(TransformOrigin other) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals(object obj) { return obj is TransformOrigin t && Equals(t); }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }
    }

    public struct StyleTransformOrigin
    {
        public StyleTransformOrigin(TransformOrigin v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTransformOrigin(StyleKeyword keyword) { value = TransformOrigin.Initial(); this.keyword = keyword; }

        public TransformOrigin value { get; set; }
        public StyleKeyword keyword { get; set; }
        internal bool IsSet { get { return keyword == StyleKeyword.Undefined; } }

        public static implicit operator StyleTransformOrigin(TransformOrigin v) { return new StyleTransformOrigin(v); }
        public static implicit operator StyleTransformOrigin(StyleKeyword keyword) { return new StyleTransformOrigin(keyword); }
    }
}
