// Stand-in for the Unity engine: the UI toolkit's text fields (string, float and integer).
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class TextField : TextInputBaseField<string>
    {
        public static new readonly string ussClassName = "unity-text-field";

        public TextField() : this(null) { }

        public TextField(string label) : base(label, -1)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(string.Empty);
        }

        protected override string ValueToString(string value) { return value ?? string.Empty; }
        protected override string StringToValue(string str) { return str; }
    }

    public class FloatField : TextInputBaseField<float>
    {
        public static new readonly string ussClassName = "unity-float-field";

        public FloatField() : this(null) { }

        public FloatField(string label) : base(label, -1)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0f);
        }

        protected override string ValueToString(float value) { return value.ToString(CultureInfo.InvariantCulture); }

        // Text that is not a number leaves the value as it was.
        protected override float StringToValue(string str)
        {
            float result;
            // Only plain numbers parse here. Unity's float field also evaluates typed arithmetic
            // such as "2*3", which this stub treats as not a number.
            return float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : rawValue;
        }
    }

    public class IntegerField : TextInputBaseField<int>
    {
        public static new readonly string ussClassName = "unity-integer-field";

        public IntegerField() : this(null) { }

        public IntegerField(string label) : base(label, -1)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0);
        }

        protected override string ValueToString(int value) { return value.ToString(CultureInfo.InvariantCulture); }

        protected override int StringToValue(string str)
        {
            int result;
            return int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : rawValue;
        }
    }
}
