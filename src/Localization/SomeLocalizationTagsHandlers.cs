/*
 * Turns key-card tags into sprite markup. A tag that mentions key_card and ends with red, blue or
 * yellow becomes the matching sprite at double size.
 */
using System.Linq;

namespace Localization
{
    public class SomeLocalizationTagsHandlers : ILocalizationTagHandler
    {
        public bool TryHandleLocalizationTag(string raw, out string result)
        {
            if (raw.Contains("key_card"))
            {
                var color = raw.Split(' ').Last();
                result = "<size=200%>" + (color switch
                {
                    "red" => "<sprite=2>",
                    "blue" => "<sprite=3>",
                    "yellow" => "<sprite=4>",
                    _ => raw
                }) + "</size>";
            }
            else result = raw;

            // A key_card tag with any other last word is wrapped in size tags, so it differs from
            // raw and is still reported as handled.
            return result != raw;
        }
    }
}
