// Stand-in for UnityEngine's immediate-mode drawing (GUI, GUIStyle, GUIContent, GUIUtility, Gizmos, GL, Graphics) (Unity engine): nothing is drawn; GUI keeps what each OnGUI pass drew and gives a typed press to a button; set values are kept.
using System.Collections.Generic;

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

    // The engine stand-in runs one OnGUI pass a frame, between BeginPass and EndPass. Stand-in members (not Unity API)
    // for the start: Drawn, the labels and texts of the controls the last pass drew, in order; Press(label), a click
    // that the next pass gives to the first button drawn with that label (PressTaken tells whether one took it).
    public static class GUI
    {
        private static List<string> s_Drawing = new List<string>();
        private static string s_Press;

        public static IReadOnlyList<string> Drawn { get; private set; } = new List<string>();

        public static bool PressTaken { get; private set; }

        public static void Press(string label)
        {
            s_Press = label;
            PressTaken = false;
        }

        internal static void BeginPass()
        {
            s_Drawing = new List<string>();
        }

        internal static void EndPass()
        {
            Drawn = s_Drawing;
            s_Press = null;
        }

        public static bool Button(Rect position, string text)
        {
            s_Drawing.Add(text);
            if (s_Press == null || s_Press != text)
            {
                return false;
            }

            s_Press = null;
            PressTaken = true;
            return true;
        }

        public static void Label(Rect position, string text)
        {
            s_Drawing.Add(text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            s_Drawing.Add(text);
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
