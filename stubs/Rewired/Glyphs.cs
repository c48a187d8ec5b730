// Stand-in for Rewired's glyph helpers (Rewired input system) and the Rewired namespaces the game
// names in `using` lines only. There are no glyph sprites: the TextMeshPro glyph helper writes, for
// each <rewiredElement actionName="..." [actionRange="positive|negative"]> tag of its text, the name
// of the first element bound to that action in the enabled maps of the last active controller
// (keyboard and mouse count together), or nothing, into the TMP text on its GameObject.
// GlyphTools.OverriddenLastActiveController is the game's own addition to its copy of Rewired.
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Rewired.Glyphs
{
    public static class GlyphTools
    {
        public static Controller OverriddenLastActiveController;
    }
}

namespace Rewired.Glyphs.UnityUI
{
    public class UnityUITextMeshProGlyphHelper : MonoBehaviour
    {
        [System.Serializable]
        public struct SpriteOptions
        {
            public float scale;
        }

        private static readonly Regex TagPattern = new Regex("<rewiredElement\\s*([^>]*)>");
        private static readonly Regex AttributePattern = new Regex("(\\w+)\\s*=\\s*\"([^\"]*)\"");

        public SpriteOptions spriteOptions = new SpriteOptions { scale = 1f };

        public string text { get; set; } = "";

        public void ForceUpdate()
        {
            var output = TagPattern.Replace(text ?? "", match => ElementName(match.Groups[1].Value));
            var target = GetComponent<TMP_Text>();
            if (target != null)
            {
                target.text = output;
            }
        }

        private static string ElementName(string attributes)
        {
            string actionName = null;
            string actionRange = null;
            foreach (Match attribute in AttributePattern.Matches(attributes))
            {
                if (attribute.Groups[1].Value == "actionName")
                {
                    actionName = attribute.Groups[2].Value;
                }
                else if (attribute.Groups[1].Value == "actionRange")
                {
                    actionRange = attribute.Groups[2].Value;
                }
            }
            var player = ReInput.players.GetPlayer(0);
            var action = ReInput.FindAction(actionName);
            if (player == null || action == null)
            {
                return "";
            }
            var controller = Glyphs.GlyphTools.OverriddenLastActiveController ?? player.controllers.Keyboard;
            var keyboardAndMouse = controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse;
            foreach (var map in player.controllers.maps.GetAllMaps())
            {
                var matches = keyboardAndMouse ? map.controllerType == ControllerType.Keyboard || map.controllerType == ControllerType.Mouse : map.controller == controller;
                if (!map.enabled || !matches)
                {
                    continue;
                }
                foreach (var element in map.GetElementMaps())
                {
                    if (element.actionId != action.id)
                    {
                        continue;
                    }
                    if (actionRange == "positive" && element.axisContribution != Pole.Positive || actionRange == "negative" && element.axisContribution != Pole.Negative)
                    {
                        continue;
                    }
                    return element.elementIdentifierName;
                }
            }
            return "";
        }
    }
}

namespace Rewired.UI.ControlMapper
{
    internal static class Placeholder
    {
    }
}

namespace Rewired.Utils.Interfaces
{
    internal static class Placeholder
    {
    }
}
