// Stand-in for UnityEngine.Rendering (Unity engine and SRP core): volumes keep their profiles and parameters; command buffers and capture hooks run nothing; GPU readbacks read a texture's blank pixels (nothing is drawn here).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21
    }

    public struct RenderTargetIdentifier
    {
        private readonly int _nameId;
        private readonly Texture _texture;

        private RenderTargetIdentifier(int nameID)
        {
            _nameId = nameID;
            _texture = null;
        }

        private RenderTargetIdentifier(Texture texture)
        {
            _nameId = 0;
            _texture = texture;
        }

        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);
    }

    // Records nothing: no command is ever executed here.
    public class CommandBuffer
    {
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter,
            RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
        }

        public void ReleaseTemporaryRT(int nameID)
        {
        }

        public void RequestAsyncReadback(Texture src, int mipIndex, TextureFormat dstFormat,
            Action<AsyncGPUReadbackRequest> callback)
        {
        }
    }

    public static class CameraCaptureBridge
    {
        private static readonly Dictionary<Camera, List<Action<RenderTargetIdentifier, CommandBuffer>>> Actions =
            new Dictionary<Camera, List<Action<RenderTargetIdentifier, CommandBuffer>>>();

        // Kept, but never called: no frame is rendered here.
        public static void AddCaptureAction(Camera camera, Action<RenderTargetIdentifier, CommandBuffer> action)
        {
            if (camera == null || action == null)
                return;
            if (!Actions.TryGetValue(camera, out var list))
                Actions[camera] = list = new List<Action<RenderTargetIdentifier, CommandBuffer>>();
            list.Add(action);
        }

        public static void RemoveCaptureAction(Camera camera, Action<RenderTargetIdentifier, CommandBuffer> action)
        {
            if (camera != null && Actions.TryGetValue(camera, out var list))
            {
                list.Remove(action);
                if (list.Count == 0)
                    Actions.Remove(camera);
            }
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        public bool done { get; internal set; }
        public bool hasError { get; internal set; }
        internal int byteLength;

        // The texture's blank pixels (nothing is drawn here): zeros, as many as the texture holds.
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct =>
            new NativeArray<T>(byteLength / System.Runtime.CompilerServices.Unsafe.SizeOf<T>(), Allocator.None);
    }

    // No GPU here: a render texture holds nothing drawn, so a readback of a texture reads its blank (zero) pixels;
    // without a texture it ends with an error. The callback hears of it on the next frame.
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat,
            Action<AsyncGPUReadbackRequest> callback) => Read(src, callback);

        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src,
            int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback) where T : struct
        {
            if (src != null && output.IsCreated)
            {
                for (int i = 0; i < output.Length; i++)
                    output[i] = default;
            }
            return Read(src, callback);
        }

        private static AsyncGPUReadbackRequest Read(Texture src, Action<AsyncGPUReadbackRequest> callback)
        {
            // Both dstFormat and mipIndex are ignored, and byteLength always counts four bytes per
            // pixel of the full texture, whereas Unity sizes the returned data by the requested
            // format and mip level.
            var request = src == null
                ? new AsyncGPUReadbackRequest { done = true, hasError = true }
                : new AsyncGPUReadbackRequest { done = true, byteLength = src.width * src.height * 4 };
            if (callback != null)
                Engine.Post(() => callback(request));
            return request;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public class VolumeParameter<T>
    {
        public VolumeParameter(T value, bool overrideState = false)
        {
            this.value = value;
            this.overrideState = overrideState;
        }

        public T value { get; set; }
        public bool overrideState { get; set; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class TextureParameter : VolumeParameter<Texture>
    {
        public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var item in components)
            {
                if (item is T typed)
                {
                    component = typed;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
        /// <summary>
        /// A plain stored property: Unity's getter gives the volume its own copy of the shared
        /// profile, so edits stay on this volume, while here the profile set is returned and shared
        /// as is.
        /// </summary>
        public VolumeProfile profile { get; set; }
    }
}
