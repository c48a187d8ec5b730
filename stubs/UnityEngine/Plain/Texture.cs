// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity engine): Texture2D keeps real pixels in memory (no GPU: ReadPixels reads nothing); RenderTexture keeps its settings and holds nothing drawn.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB32 = 5,
        RGB24 = 3,
        RGBA32 = 4,
        RGBAHalf = 17,
        RGBAFloat = 20
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        DefaultHDR = 9
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        /// <summary>
        /// A fixed value that RenderTexture doesn't override, so it reports this whatever
        /// RenderTextureFormat it was made with, unlike Unity, which reports the texture's actual
        /// format.
        /// </summary>
        public virtual GraphicsFormat graphicsFormat => GraphicsFormat.R8G8B8A8_SRGB;
    }

    public sealed class Texture2D : Texture
    {
        private Color[] _pixels;
        private readonly bool _linear;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// mipChain is ignored and only the base level is kept, unlike Unity, which allocates the
        /// smaller mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            _linear = linear;
            name = string.Empty;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        private static Texture2D _white;

        // A 4x4 opaque white texture, as Unity gives.
        public static Texture2D whiteTexture
        {
            get
            {
                if (_white == null)
                {
                    _white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (var i = 0; i < _white._pixels.Length; i++)
                        _white._pixels[i] = Color.white;
                }
                return _white;
            }
        }

        public override int width
        {
            get => base.width;
            set { }
        }

        public override int height
        {
            get => base.height;
            set { }
        }

        public override GraphicsFormat graphicsFormat => format switch
        {
            TextureFormat.RGB24 => _linear ? GraphicsFormat.R8G8B8_UNorm : GraphicsFormat.R8G8B8_SRGB,
            TextureFormat.RGBA32 or TextureFormat.ARGB32 => _linear
                ? GraphicsFormat.R8G8B8A8_UNorm
                : GraphicsFormat.R8G8B8A8_SRGB,
            TextureFormat.RGBAFloat => GraphicsFormat.R32G32B32A32_SFloat,
            TextureFormat.RGBAHalf => GraphicsFormat.R16G16B16A16_SFloat,
            _ => GraphicsFormat.None
        };

        private void Allocate(int w, int h)
        {
            base.width = Math.Max(0, w);
            base.height = Math.Max(0, h);
            _pixels = new Color[base.width * base.height];
        }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width ||
                y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            var result = new Color[blockWidth * blockHeight];
            for (var row = 0; row < blockHeight; row++)
                Array.Copy(_pixels, (y + row) * width + x, result, row * blockWidth, blockWidth);
            return result;
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[_pixels.Length];
            for (var i = 0; i < result.Length; i++)
                result[i] = _pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (var i = 0; i < colors.Length; i++)
                _pixels[i] = Quantize(colors[i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (var i = 0; i < colors.Length; i++)
                _pixels[i] = colors[i];
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Nothing is uploaded, and makeNoLongerReadable is ignored, so pixels can still be read
        /// afterwards, unlike Unity, where reading such a texture then fails.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        // 8-bit formats give their bytes (rows from the bottom); RGBA32 and ARGB32 are laid out R,G,B,A.
        public byte[] GetRawTextureData()
        {
            // RGBAHalf and RGBAFloat also give four bytes per pixel here, whereas Unity's raw data
            // for them is 8 and 16 bytes per pixel.
            var channels = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : 4;
            var bytes = new byte[_pixels.Length * channels];
            for (var i = 0; i < _pixels.Length; i++)
            {
                Color32 c = _pixels[i];
                if (channels == 1)
                {
                    bytes[i] = c.a;
                    continue;
                }
                bytes[i * channels] = c.r;
                bytes[i * channels + 1] = c.g;
                bytes[i * channels + 2] = c.b;
                if (channels == 4)
                    bytes[i * channels + 3] = c.a;
            }
            return bytes;
        }

        public void LoadRawTextureData(byte[] data)
        {
            var channels = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : 4;
            if (data == null || data.Length < _pixels.Length * channels)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (var i = 0; i < _pixels.Length; i++)
            {
                _pixels[i] = channels switch
                {
                    1 => new Color32(255, 255, 255, data[i]),
                    3 => new Color32(data[i * 3], data[i * 3 + 1], data[i * 3 + 2], 255),
                    _ => new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3])
                };
            }
        }

        public void LoadRawTextureData<T>(Unity.Collections.NativeArray<T> data) where T : struct
        {
            LoadRawTextureData(System.Runtime.InteropServices.MemoryMarshal.AsBytes(data.ToArray().AsSpan()).ToArray());
        }

        /// <summary>
        /// mipLevel is ignored, and the array is a fresh copy of the raw bytes, unlike Unity, whose
        /// array points into the texture's own memory so that writes to it change the texture.
        /// </summary>
        public Unity.Collections.NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct
        {
            var bytes = GetRawTextureData();
            var size = System.Runtime.InteropServices.Marshal.SizeOf<T>();
            var items = new T[bytes.Length / size];
            System.Runtime.InteropServices.MemoryMarshal.Cast<byte, T>(bytes).CopyTo(items);
            return new Unity.Collections.NativeArray<T>(items, Unity.Collections.Allocator.None);
        }

        internal void SetPixelsFromRgba(byte[] rgba, int w, int h)
        {
            Allocate(w, h);
            for (var i = 0; i < _pixels.Length; i++)
                _pixels[i] = new Color32(rgba[i * 4], rgba[i * 4 + 1], rgba[i * 4 + 2], rgba[i * 4 + 3]);
        }

        private Color Quantize(Color color)
        {
            if (format == TextureFormat.RGBAFloat || format == TextureFormat.RGBAHalf)
                return color;
            Color32 c = color;
            return c;
        }
    }

    public class RenderTexture : Texture
    {
        private bool _created;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format,
            RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            name = string.Empty;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }

        public bool Create()
        {
            _created = true;
            return true;
        }

        public bool IsCreated() => _created;

        public void Release() => _created = false;
    }
}
