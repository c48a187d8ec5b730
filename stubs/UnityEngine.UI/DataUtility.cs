// Stand-in for UnityEngine.Sprites.DataUtility (sprite data for UI meshes): the outer UVs from the sprite's rect in its texture.
namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null || sprite.texture.width <= 0 || sprite.texture.height <= 0)
            {
                return new Vector4(0f, 0f, 1f, 1f);
            }
            var rect = sprite.rect;
            float width = sprite.texture.width;
            float height = sprite.texture.height;
            return new Vector4(rect.x / width, rect.y / height, (rect.x + rect.width) / width, (rect.y + rect.height) / height);
        }
    }
}
