/*
 * Short string helpers: emptiness test, first word, and case-insensitive ordinal comparison.
 */
using System;

namespace Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);

        /// <summary>
        /// Returns the text before the first space, or the whole string if there is none; other
        /// whitespace does not split.
        /// </summary>
        public static string GetFirstWord(this string source)
        {
            var wordEnd = source.IndexOf(' ');
            return wordEnd == -1 ? source : source.Substring(0, wordEnd);
        }
        
        public static bool SafeEquals(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Unlike SafeEquals, a null a throws here.
        /// </summary>
        public static bool SafeContains(this string a, string b) => a.Contains(b, StringComparison.OrdinalIgnoreCase);
    }
}
