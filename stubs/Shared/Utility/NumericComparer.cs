// Replacement for part of the maker's shared library: natural (number-aware) string comparison.
using System;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Compares strings so that runs of digits compare by their numeric value ("Agent2" before "Agent10").
    /// </summary>
    public static class NumericComparer
    {
        /// <summary>
        /// Compares the two strings naturally.
        /// </summary>
        /// <returns>Less than zero if x comes first, zero if equal, more than zero if y comes first.</returns>
        public static int Compare(string x, string y)
        {
            if (x == null || y == null) {
                return x == null ? (y == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length) {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j])) {
                    var startX = i;
                    var startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) { i++; }
                    while (j < y.Length && char.IsDigit(y[j])) { j++; }
                    var numberX = x.Substring(startX, i - startX).TrimStart('0');
                    var numberY = y.Substring(startY, j - startY).TrimStart('0');
                    // A longer run of significant digits is the larger number.
                    if (numberX.Length != numberY.Length) {
                        return numberX.Length - numberY.Length;
                    }
                    var result = string.CompareOrdinal(numberX, numberY);
                    if (result != 0) {
                        return result;
                    }
                } else {
                    var result = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.OrdinalIgnoreCase);
                    if (result != 0) {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            return (x.Length - i) - (y.Length - j);
        }
    }
}
