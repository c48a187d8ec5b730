/*
 * Wraps a string in a rich-text color tag; AddRedColorTag applies a fixed red.
 */
namespace Extensions
{
    public static class TextExtensions
    {
        public static string AddRedColorTag(this string str) => AddColorTag(str, "C60000");

        private static string AddColorTag(this string str, string color)
        {
            return "<color=#" + color + ">" + str + "</color>";
        }
    }
}
