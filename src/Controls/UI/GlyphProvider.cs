/*
 * Produces glyph markup by writing a Rewired element tag into a helper component, forcing it to
 * update, and reading the result back from a TextMeshPro text on the same object. The sprite asset
 * that text ends up with is then lent to other texts so their copies of the markup display.
 */
using Rewired.Glyphs.UnityUI;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Controls.UI
{
    /// <summary>
    /// Inside scene class, that responsible for the glyph rendering inside TextMeshPro
    /// </summary>
    public class GlyphProvider : BaseBehaviour, IGlyphProvider
    {
        private static IGlyphProvider _instance;
        private TextMeshProUGUI _tmpText;
        private UnityUITextMeshProGlyphHelper _tmpGlyphHelper;

        protected override void Construct()
        {
            _instance = this;
            // Moves this object far along the x axis.
            transform.position = new Vector3(float.MaxValue / 2, 0);
            _tmpText = gameObject.AddComponent<TextMeshProUGUI>();
            _tmpText.text = "";

            _tmpGlyphHelper = gameObject.AddComponent<UnityUITextMeshProGlyphHelper>();
            // Reads the sprite options, multiplies their scale by 1.5 and writes them back, which
            // enlarges the rendered glyphs.
            var scale = _tmpGlyphHelper.spriteOptions;
            scale.scale *= 1.5f;
            _tmpGlyphHelper.spriteOptions = scale;
            DontDestroyOnLoad(gameObject);
        }

        public string GetGlyphTag(GameKey key)
        {
            return GetGlyphTag(key.ToString());
        }

        public string GetGlyphTag(string key)
        {
            _tmpGlyphHelper.text = GetHelperTagFor(key);
            _tmpGlyphHelper.ForceUpdate();
            return _tmpText.text;   
        }

        /// <summary>
        /// If the target has no sprite asset, the provider's asset becomes its main one. Otherwise
        /// it is added to the target's fallback list once, unless it is already the main asset.
        /// </summary>
        public void ApplySpriteAsset(TextMeshProUGUI tmpText)
        {
            var spriteAsset = _tmpText.spriteAsset;
            if (tmpText.spriteAsset == null)
            {
                if (spriteAsset)
                {
                    tmpText.spriteAsset = spriteAsset;
                }
                return;
            }
            
            if (spriteAsset && tmpText.spriteAsset != spriteAsset &&
                !tmpText.spriteAsset.fallbackSpriteAssets.Contains(spriteAsset))
            {
                tmpText.spriteAsset.fallbackSpriteAssets.Add(spriteAsset);
            }
        }

        /// <summary>
        /// MovementForward and MovementVertical both ask for the positive side of the
        /// MovementVertical action. Any other key is used directly as the action name, so Continue
        /// gives actionName Continue.
        /// </summary>
        private string GetHelperTagFor(string key)
        {
            if (key == "MovementForward" ||
                key == "MovementVertical")
            {
                return @$"<rewiredElement playerName=""Player"" actionRange=""positive"" actionName=""MovementVertical"">";
            }
            return @$"<rewiredElement playerName=""Player"" actionName=""{key}"">";
        }
    }
}
