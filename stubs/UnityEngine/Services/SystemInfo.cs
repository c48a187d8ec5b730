// Stand-in for UnityEngine.SystemInfo and HDROutputSettings (Unity engine): a machine with no graphics device and no HDR display.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    [Flags]
    public enum HDRDisplaySupportFlags
    {
        None = 0,
        Supported = 1
    }

    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;

        public static HDRDisplaySupportFlags hdrDisplaySupportFlags => HDRDisplaySupportFlags.None;
    }

    public class HDROutputSettings
    {
        private HDROutputSettings()
        {
        }

        public static HDROutputSettings main { get; } = new HDROutputSettings();

        public bool active => false;
    }
}
