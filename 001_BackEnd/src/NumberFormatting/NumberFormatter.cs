/*
 * Turns float and double values into invariant-culture round-trip strings, with any exponent
 * expanded into plain decimal digits. NaN and infinities keep their "R" text, and longs only get
 * invariant formatting.
 */
namespace NumberFormatting
{
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    internal static class NumberFormatter
    {
        internal static string FormatDouble(double value)
        {
            if (Double.IsNaN(value) || Double.IsInfinity(value))
            {
                return value.ToString("R", CultureInfo.InvariantCulture);
            }
            return ExpandExponentNotation(value.ToString("R", CultureInfo.InvariantCulture));
        }
        
        internal static string ToInvariantString(long value) => value.ToString(CultureInfo.InvariantCulture);

        internal static string FormatFloat(float value)
        {
            if (Single.IsNaN(value) || Single.IsInfinity(value))
            {
                return value.ToString("R", CultureInfo.InvariantCulture);
            }
            return ExpandExponentNotation(value.ToString("R", CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Splits the text at E into sign, significand and exponent, removes the decimal point,
        /// then puts the point back after shift digits, where shift = point - index + exp.
        /// </summary>
        private static string ExpandExponentNotation(string s)
        {
            int indexOfE = s.IndexOf('E');
            if (indexOfE < 0)    // fast path: no "E" notation
                return s;
            // consume/alter any leading minus sign
            bool neg = false;
            if (s[0] == '-')
            {
                s = s.Substring(1);
                indexOfE--;
                neg = true;
            }
            string significand = s.Substring(0, indexOfE);
            int exp = Int32.Parse(s.Substring(indexOfE + 1), CultureInfo.InvariantCulture);
            int indexOfPoint = significand.IndexOf('.');
            string digits = indexOfPoint < 0 ? significand : significand.Remove(indexOfPoint, 1);
            int point = indexOfPoint < 0 ? significand.Length : indexOfPoint;
            // trim off redundant leading zeros (adjust exponent accordingly)
            int index = 0;
            // Leading zeros are dropped, but at least one digit is kept; each dropped zero lowers
            // shift by one.
            while (index < digits.Length-1 && digits[index] == '0')
                index++;
            digits = digits.Substring(index);
            int shift = point - index + exp;
            string treatedValue;
            // Example: "-1.5E-05" loses its sign, gives digits "15", point 1 and exp -5, so shift
            // is -4 and the result is "0.000015" before the minus is restored.
            if (shift >= digits.Length) // no fraction part
            {
                // For "1E+20", shift is 21 against a single digit, so twenty zeros are appended.
                treatedValue = digits + new string('0', shift-digits.Length);
            }
            else if (shift > 0)  // both parts non-empty
            {
                treatedValue = digits.Substring(0, shift) + "." + digits.Substring(shift);
            }
            else // empty int part
            {
                treatedValue = "0." + new string('0', -shift) + digits;
            }
            return neg ? "-" + treatedValue : treatedValue;
        }
    }
}
