// Stand-in for the Unity editor: display names made from field and object names.
using System;
using System.Text;

namespace UnityEditor
{
    public sealed class ObjectNames
    {
        /// <summary>"m_MyField" → "My Field", "myFieldName" → "My Field Name", "kConstant" → "Constant", "HTMLParser" → "HTML Parser".</summary>
        public static string NicifyVariableName(string name)
        {
            if (string.IsNullOrEmpty(name)) { return string.Empty; }
            if (name.StartsWith("m_", StringComparison.Ordinal)) {
                name = name.Substring(2);
            } else if (name.StartsWith("_", StringComparison.Ordinal)) {
                name = name.Substring(1);
            } else if (name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1])) {
                name = name.Substring(1);
            }
            var result = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; ++i) {
                var c = name[i];
                if (i > 0 && result[result.Length - 1] != ' ') {
                    var previous = name[i - 1];
                    var upperStart = char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && i + 1 < name.Length && char.IsLower(name[i + 1])));
                    var digitStart = char.IsDigit(c) && char.IsLetter(previous);
                    if (upperStart || digitStart) { result.Append(' '); }
                }
                result.Append(result.Length == 0 ? char.ToUpperInvariant(c) : c);
            }
            return result.ToString();
        }

        /// <summary>The name, or "name (n)" with the lowest n that no existing name uses.</summary>
        public static string GetUniqueName(string[] existingNames, string name)
        {
            if (Array.IndexOf(existingNames, name) < 0) { return name; }
            var baseName = name;
            var open = name.LastIndexOf(" (", StringComparison.Ordinal);
            if (open > 0 && name.EndsWith(")", StringComparison.Ordinal) && int.TryParse(name.Substring(open + 2, name.Length - open - 3), out _)) {
                baseName = name.Substring(0, open);
            }
            for (int i = 1; ; ++i) {
                var candidate = baseName + " (" + i + ")";
                if (Array.IndexOf(existingNames, candidate) < 0) { return candidate; }
            }
        }
    }
}
