// Stand-in for UnityEngine's immediate-mode drawing (GUI, GUIStyle, GUIContent, GUIUtility, Gizmos, GL, Graphics) (Unity engine): nothing is drawn and no GUI control is ever clicked; set values are kept.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = string.Empty;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        // No fonts here to measure text with: the size is zero.
        public Vector2 CalcSize(GUIContent content) => Vector2.zero;
    }

    public static class GUI
    {
        // Nothing is shown, so no button is ever pressed.
        public static bool Button(Rect position, string text) => false;

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    public class GUIUtility
    {
        // A clipboard kept in memory for this process (no system clipboard here).
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }
    }

    public sealed class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    public sealed class Graphics
    {
        // No GPU: nothing is copied.
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }
}
