// Stand-in for UnityEngine.Screen and Resolution (Unity engine): keeps the values it is given; a 1920x1080 display at 60 Hz
// that lists a few common modes (smallest first, as Unity lists them) and keeps the one set.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }

        public int refreshRate => (int)System.Math.Round(refreshRateRatio.value);

        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio.value + "Hz";
    }

    public static class Screen
    {
        private static FullScreenMode _mode = FullScreenMode.FullScreenWindow;

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static Resolution[] resolutions => new[] { Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080) };

        public static bool fullScreen
        {
            get => _mode != FullScreenMode.Windowed;
            set => _mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static FullScreenMode fullScreenMode
        {
            get => _mode;
            set => _mode = value;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Width and height change at once here; Unity applies a new resolution only when the
            // current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        private static Resolution Mode(int width, int height) => new Resolution
        {
            width = width,
            height = height,
            refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 }
        };
    }
}
