// Stand-in for UnityEngine.Sprites.DataUtility (Unity engine): a sprite's outer UVs from its rect in its texture.
namespace UnityEngine.Sprites
{
    public sealed class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null || sprite.texture.width == 0 || sprite.texture.height == 0)
                return Vector4.zero;
            var rect = sprite.textureRect;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(rect.x / w, rect.y / h, (rect.x + rect.width) / w, (rect.y + rect.height) / h);
        }
    }
}
