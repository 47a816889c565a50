/*
 * Doubles every underscore in a string, so "a_b" becomes "a__b".
 */
using System;

namespace BribeRen.UI
{
    public static class StringExtensions
    {
        public static string DoubleUnderscores(this string s)
        {
            return s.Replace("_", "__");
        }
    }
}
