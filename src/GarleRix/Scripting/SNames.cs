/*
 * Turns code identifiers into spaced display labels. SNode.Title uses it when a node type has no
 * SNodeMenu attribute.
 */
using System.Text;

namespace GarleRix.Scripting
{
    public static class SNames
    {
        /// <summary>
        /// Spaces out a code name for display: "SingleSwitchFast" gives "Single Switch Fast" and
        /// "_hp75" gives "Hp 75".
        /// </summary>
        public static string Nicify(string name)
        {
            var sb = new StringBuilder();
            // Leading underscores are dropped, so they add no space and the first real character
            // is the one that gets capitalised.
            string trimmed = name.TrimStart('_');
            for (int i = 0; i < trimmed.Length; i++)
            {
                char c = trimmed[i];
                if (c == '_')
                {
                    // An inner underscore becomes a space, and the check stops a run such as
                    // "a__b" from giving two spaces.
                    if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                        sb.Append(' ');
                    continue;
                }
                char previous = i > 0 ? trimmed[i - 1] : ' ';
                // An uppercase letter after an uppercase one starts a word only when a lowercase
                // letter follows. For "HPBar", P stays with H but B starts a word, giving "HP
                // Bar".
                bool wordStart = i > 0 && previous != '_' &&
                                 (char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous) ||
                                                      (i + 1 < trimmed.Length && char.IsLower(trimmed[i + 1]) && char.IsUpper(previous)))
                                  || char.IsDigit(c) && !char.IsDigit(previous));
                if (wordStart && sb.Length > 0 && sb[sb.Length - 1] != ' ')
                    sb.Append(' ');
                // Only the very first appended character is uppercased; the rest keep their case.
                sb.Append(sb.Length == 0 ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }
    }
}
