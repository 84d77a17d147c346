/*
 * Tests whether text is a digit string, a 32-bit integer or a date; the digit test takes no sign
 * and any length, so "-5" fails it and a 20-digit string passes.
 */
using System;
using System.Text.RegularExpressions;

namespace SharePint.Code
{
    /// <summary>
    /// 格式校验
    /// </summary>
    public class ValidateHelper
    {
        public static bool IsNumber(string s)
        {
            return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"^\d+$");
        }

        public static bool IsValidInt(string s)
        {
            int n;
            return int.TryParse(s, out n);
        }

        public static bool IsDate(string s)
        {
            DateTime d;
            return DateTime.TryParse(s, out d);
        }
    }
}
