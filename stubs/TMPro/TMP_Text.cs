// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro (TextMesh Pro): keeps the text; builds a simple text info
// (rich-text tags stripped, fixed-width glyphs of 0.5 x fontSize, lines of 1.2 x fontSize); nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private const float GlyphWidth = 0.5f;
        private const float LineHeight = 1.2f;
        private const float Ascender = 0.8f;
        private const float Descender = -0.2f;

        [SerializeField]
        protected string m_text = string.Empty;

        [SerializeField]
        protected TMP_FontAsset m_fontAsset;

        [SerializeField]
        protected Material m_sharedMaterial;

        [SerializeField]
        protected TMP_SpriteAsset m_spriteAsset;

        [SerializeField]
        protected float m_fontSize = 36f;

        [SerializeField]
        protected FontStyles m_fontStyle = FontStyles.Normal;

        [SerializeField]
        protected Vector4 m_margin;

        private TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= string.Empty;
                if (m_text == value)
                {
                    return;
                }
                m_text = value;
                havePropertiesChanged = true;
                // Rebuilds textInfo at once, so it matches the new text straight away. TMP only
                // marks the text dirty and rebuilds at the next canvas update or ForceMeshUpdate.
                GenerateTextMesh();
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public virtual Material fontSharedMaterial
        {
            get => m_sharedMaterial;
            set => m_sharedMaterial = value;
        }

        public TMP_SpriteAsset spriteAsset
        {
            get => m_spriteAsset;
            set => m_spriteAsset = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set
            {
                if (m_fontSize == value)
                {
                    return;
                }
                m_fontSize = value;
                havePropertiesChanged = true;
                GenerateTextMesh();
            }
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            // Stored only, because the layout ignores the style. TMP applies bold, case and other
            // styles on its next rebuild.
            set => m_fontStyle = value;
        }

        public virtual Vector4 margin
        {
            get => m_margin;
            set => m_margin = value;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public bool havePropertiesChanged { get; set; }

        [SerializeField]
        protected int m_maxVisibleCharacters = 99999;

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                {
                    GenerateTextMesh();
                }
                return m_textInfo;
            }
        }

        public virtual float preferredWidth => GetPreferredValues(m_text, 0f, 0f).x;

        public Bounds textBounds
        {
            get
            {
                var info = textInfo;
                var found = false;
                Vector2 min = default, max = default;
                for (var i = 0; i < info.characterCount; i++)
                {
                    var c = info.characterInfo[i];
                    if (!c.isVisible)
                    {
                        continue;
                    }
                    if (!found)
                    {
                        min = c.bottomLeft;
                        max = c.topRight;
                        found = true;
                        continue;
                    }
                    min = new Vector2(Mathf.Min(min.x, c.bottomLeft.x), Mathf.Min(min.y, c.bottomLeft.y));
                    max = new Vector2(Mathf.Max(max.x, c.topRight.x), Mathf.Max(max.y, c.topRight.y));
                }
                if (!found)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return new Bounds((Vector3)((min + max) * 0.5f), (Vector3)(max - min));
            }
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var glyph = m_fontSize * GlyphWidth;
            var perLine = width > 0f && glyph > 0f ? Mathf.Max(1, (int)(width / glyph)) : int.MaxValue;
            var longest = 0;
            var lines = 0;
            foreach (var line in StripTags(text ?? string.Empty).Split('\n'))
            {
                var length = line.Length;
                // Lines break at a fixed character count, unlike TMP's word wrap by glyph widths.
                // At fontSize 36 and width 100, glyph is 18 and perLine is 5, so a 12-character
                // line counts (12 - 1) / 5 + 1 = 3 lines and longest is 5.
                var wrapped = length <= perLine ? 1 : (length - 1) / perLine + 1;
                lines += wrapped;
                longest = Mathf.Max(longest, Mathf.Min(length, perLine));
            }
            return new Vector2(longest * glyph + m_margin.x + m_margin.z, lines * m_fontSize * LineHeight + m_margin.y + m_margin.w);
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored and the rebuild always runs. In TMP, ignoreActiveState
            // lets an inactive object update and forceTextReparsing makes it re-read the text.
            GenerateTextMesh();
        }

        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        public void UpdateGeometry(Mesh mesh, int index)
        {
        }

        public override void SetVerticesDirty()
        {
            base.SetVerticesDirty();
            if (havePropertiesChanged)
            {
                GenerateTextMesh();
            }
        }

        private static string StripTags(string source)
        {
            var builder = new StringBuilder(source.Length);
            foreach (var element in Parse(source))
            {
                builder.Append(element.character);
            }
            return builder.ToString();
        }

        private struct ParsedElement
        {
            public char character;
            public int index;
            public bool sprite;
        }

        private static List<ParsedElement> Parse(string source)
        {
            var result = new List<ParsedElement>(source.Length);
            for (var i = 0; i < source.Length; i++)
            {
                var c = source[i];
                if (c == '<')
                {
                    var close = source.IndexOf('>', i + 1);
                    // Any bracketed run with no inner '<' is dropped as a tag, whether or not it
                    // names one. TMP shows bracketed text that is not a tag it knows.
                    if (close > i + 1 && source.IndexOf('<', i + 1, close - i - 1) < 0)
                    {
                        var tag = source.Substring(i + 1, close - i - 1).Trim();
                        if (tag.StartsWith("sprite"))
                        {
                            result.Add(new ParsedElement { character = '\u25A1', index = i, sprite = true });
                        }
                        i = close;
                        continue;
                    }
                }
                result.Add(new ParsedElement { character = c, index = i });
            }
            return result;
        }

        private void GenerateTextMesh()
        {
            havePropertiesChanged = false;
            var elements = Parse(m_text ?? string.Empty);
            var info = m_textInfo ??= new TMP_TextInfo();
            info.characterCount = elements.Count;
            if (info.characterInfo == null || info.characterInfo.Length < elements.Count)
            {
                info.characterInfo = new TMP_CharacterInfo[Mathf.Max(8, elements.Count)];
            }
            var glyph = m_fontSize * GlyphWidth;
            var lineHeight = m_fontSize * LineHeight;
            var tint = (Color32)color;
            var x = m_margin.x;
            var baseline = -m_margin.y - m_fontSize * Ascender;
            var visibleCount = 0;
            for (var i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                var visible = element.sprite || !char.IsWhiteSpace(element.character);
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = element.character,
                    index = element.index,
                    elementType = element.sprite ? TMP_TextElementType.Sprite : TMP_TextElementType.Character,
                    isVisible = visible,
                    vertexIndex = visibleCount * 4,
                    materialReferenceIndex = 0,
                    color = tint,
                    bottomLeft = new Vector3(x, baseline + m_fontSize * Descender, 0f),
                    topRight = new Vector3(x + glyph, baseline + m_fontSize * Ascender, 0f),
                    ascender = baseline + m_fontSize * Ascender,
                    descender = baseline + m_fontSize * Descender
                };
                if (visible)
                {
                    visibleCount++;
                }
                if (element.character == '\n')
                {
                    x = m_margin.x;
                    baseline -= lineHeight;
                }
                else
                {
                    x += glyph;
                }
            }
            var vertices = new Vector3[visibleCount * 4];
            var colors = new Color32[visibleCount * 4];
            for (var i = 0; i < elements.Count; i++)
            {
                var c = info.characterInfo[i];
                if (!c.isVisible)
                {
                    continue;
                }
                vertices[c.vertexIndex] = c.bottomLeft;
                vertices[c.vertexIndex + 1] = new Vector3(c.bottomLeft.x, c.topRight.y, 0f);
                vertices[c.vertexIndex + 2] = c.topRight;
                vertices[c.vertexIndex + 3] = new Vector3(c.topRight.x, c.bottomLeft.y, 0f);
                for (var v = 0; v < 4; v++)
                {
                    colors[c.vertexIndex + v] = tint;
                }
            }
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = vertices, colors32 = colors, mesh = new Mesh() } };
            TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
