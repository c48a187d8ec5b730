// Stand-in for the TextMesh Pro text layout data (TMP_TextInfo, TMP_CharacterInfo, TMP_MeshInfo and their enums).
using UnityEngine;

namespace TMPro
{
    public enum TMP_TextElementType
    {
        Character = 0,
        Sprite = 1
    }

    [System.Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Uv4 = 8,
        Colors32 = 16,
        All = 255
    }

    /// <summary>
    /// Holds only a few of the fields that TextMesh Pro's TMP_CharacterInfo has.
    /// </summary>
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public TMP_TextElementType elementType;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public Color32 color;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public float ascender;
        public float descender;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }
}
