// Stand-in for UnityEngine.ImageConversion (Unity engine): real PNG encoding (8-bit RGBA) and decoding of plain 8-bit RGB/RGBA PNGs (others give false); JPG/EXR are not done.
using System;
using System.IO;
using System.IO.Compression;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null)
                throw new ArgumentNullException(nameof(tex));
            // Every texture is written as 8-bit RGBA with its alpha channel. Unity leaves alpha
            // out for formats that have none, such as RGB24.
            var pixels = tex.GetPixels32();
            var rgba = new byte[pixels.Length * 4];
            for (var i = 0; i < pixels.Length; i++)
            {
                rgba[i * 4] = pixels[i].r;
                rgba[i * 4 + 1] = pixels[i].g;
                rgba[i * 4 + 2] = pixels[i].b;
                rgba[i * 4 + 3] = pixels[i].a;
            }
            return Png.Encode(rgba, tex.width, tex.height);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (tex == null || data == null)
                return false;
            // markNonReadable is ignored, so the texture stays readable; in Unity, true frees the
            // CPU-side pixel copy after upload. Only 8-bit, non-interlaced RGB or RGBA PNGs load
            // here, while Unity also reads JPG.
            if (!Png.TryDecode(data, out var rgba, out var width, out var height))
                return false;
            tex.SetPixelsFromRgba(rgba, width, height);
            return true;
        }

        public static byte[] EncodeArrayToPNG(Array array, GraphicsFormat format, uint width, uint height,
            uint rowBytes = 0)
        {
            var bytes = ToBytes(array);
            var rgba = ToRgba(bytes, format, (int)width, (int)height, (int)rowBytes);
            return rgba == null ? null : Png.Encode(rgba, (int)width, (int)height);
        }

        public static NativeArray<byte> EncodeNativeArrayToPNG<T>(NativeArray<T> input, GraphicsFormat format,
            uint width, uint height, uint rowBytes = 0) where T : struct
        {
            var encoded = EncodeArrayToPNG(input.ToArray(), format, width, height, rowBytes);
            return new NativeArray<byte>(encoded ?? Array.Empty<byte>(), Allocator.Persistent);
        }

        private static byte[] ToBytes(Array array)
        {
            if (array is byte[] bytes)
                return bytes;
            var size = Buffer.ByteLength(array);
            var result = new byte[size];
            Buffer.BlockCopy(array, 0, result, 0, size);
            return result;
        }

        // Raw rows (from the bottom) in the given format to 8-bit RGBA rows (from the bottom).
        private static byte[] ToRgba(byte[] raw, GraphicsFormat format, int width, int height, int rowBytes)
        {
            int channels;
            var bgr = false;
            switch (format)
            {
                case GraphicsFormat.R8G8B8A8_UNorm:
                case GraphicsFormat.R8G8B8A8_SRGB:
                    channels = 4;
                    break;
                case GraphicsFormat.B8G8R8A8_UNorm:
                case GraphicsFormat.B8G8R8A8_SRGB:
                    channels = 4;
                    bgr = true;
                    break;
                case GraphicsFormat.R8G8B8_UNorm:
                case GraphicsFormat.R8G8B8_SRGB:
                    channels = 3;
                    break;
                default:
                    return null;
            }
            var stride = rowBytes > 0 ? rowBytes : width * channels;
            if (raw.Length < stride * (height - 1) + width * channels)
                return null;
            var rgba = new byte[width * height * 4];
            for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                var source = y * stride + x * channels;
                var target = (y * width + x) * 4;
                rgba[target] = raw[source + (bgr ? 2 : 0)];
                rgba[target + 1] = raw[source + 1];
                rgba[target + 2] = raw[source + (bgr ? 0 : 2)];
                rgba[target + 3] = channels == 4 ? raw[source + 3] : (byte)255;
            }
            return rgba;
        }
    }

    // A small PNG writer/reader. Unity's pixel rows go from the bottom; PNG rows from the top.
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
    
        public static byte[] Encode(byte[] rgba, int width, int height)
        {
            using var output = new MemoryStream();
            output.Write(Signature, 0, Signature.Length);

            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8; // bit depth
            header[9] = 6; // RGBA
            WriteChunk(output, "IHDR", header);

            using (var compressed = new MemoryStream())
            {
                using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                {
                    var rowLength = width * 4;
                    for (var row = height - 1; row >= 0; row--)
                    {
                        zlib.WriteByte(0); // filter: none
                        zlib.Write(rgba, row * rowLength, rowLength);
                    }
                }
                WriteChunk(output, "IDAT", compressed.ToArray());
            }

            WriteChunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        public static bool TryDecode(byte[] data, out byte[] rgba, out int width, out int height)
        {
            rgba = null;
            width = height = 0;
            try
            {
                return Decode(data, ref rgba, ref width, ref height);
            }
            catch (Exception exception) when (exception is InvalidDataException || exception is IOException ||
                                              exception is IndexOutOfRangeException ||
                                              exception is ArgumentException)
            {
                rgba = null;
                return false;
            }
        }

        private static bool Decode(byte[] data, ref byte[] rgba, ref int width, ref int height)
        {
            if (data.Length < 8)
                return false;
            for (var i = 0; i < 8; i++)
                if (data[i] != Signature[i])
                    return false;

            var position = 8;
            int bitDepth = 0, colorType = 0, interlace = 0;
            using var idat = new MemoryStream();
            while (position + 8 <= data.Length)
            {
                var length = (int)ReadBigEndian(data, position);
                var type = System.Text.Encoding.ASCII.GetString(data, position + 4, 4);
                var body = position + 8;
                if (length < 0 || body + length + 4 > data.Length)
                    return false;
                if (type == "IHDR")
                {
                    width = (int)ReadBigEndian(data, body);
                    height = (int)ReadBigEndian(data, body + 4);
                    bitDepth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, body, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                position = body + length + 4;
            }

            if (bitDepth != 8 || interlace != 0 || (colorType != 6 && colorType != 2) || width <= 0 || height <= 0)
                return false;

            var channels = colorType == 6 ? 4 : 3;
            var stride = width * channels;
            var raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (var zlib = new ZLibStream(idat, CompressionMode.Decompress))
            {
                var read = 0;
                while (read < raw.Length)
                {
                    var n = zlib.Read(raw, read, raw.Length - read);
                    if (n == 0)
                        return false;
                    read += n;
                }
            }

            var previous = new byte[stride];
            var current = new byte[stride];
            rgba = new byte[width * height * 4];
            for (var row = 0; row < height; row++)
            {
                var filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, current, 0, stride);
                for (var i = 0; i < stride; i++)
                {
                    int left = i >= channels ? current[i - channels] : 0;
                    int up = previous[i];
                    int upLeft = i >= channels ? previous[i - channels] : 0;
                    current[i] = filter switch
                    {
                        0 => current[i],
                        1 => (byte)(current[i] + left),
                        2 => (byte)(current[i] + up),
                        3 => (byte)(current[i] + (left + up) / 2),
                        4 => (byte)(current[i] + Paeth(left, up, upLeft)),
                        _ => throw new InvalidDataException("PNG filter")
                    };
                }
                var targetRow = height - 1 - row;
                for (var x = 0; x < width; x++)
                {
                    var target = (targetRow * width + x) * 4;
                    rgba[target] = current[x * channels];
                    rgba[target + 1] = current[x * channels + 1];
                    rgba[target + 2] = current[x * channels + 2];
                    rgba[target + 3] = channels == 4 ? current[x * channels + 3] : (byte)255;
                }
                (previous, current) = (current, previous);
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            var p = a + b - c;
            var pa = Math.Abs(p - a);
            var pb = Math.Abs(p - b);
            var pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
                return a;
            return pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream output, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, (uint)body.Length);
            for (var i = 0; i < 4; i++)
                head[4 + i] = (byte)type[i];
            output.Write(head, 0, 8);
            output.Write(body, 0, body.Length);
            var crc = 0xFFFFFFFFu;
            crc = Crc32.Update(crc, head, 4, 4);
            crc = Crc32.Update(crc, body, 0, body.Length);
            var tail = new byte[4];
            WriteBigEndian(tail, 0, crc ^ 0xFFFFFFFFu);
            output.Write(tail, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadBigEndian(byte[] buffer, int offset) =>
            (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
    }
}
