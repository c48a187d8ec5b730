// Stand-in for UnityEngine.Time (Unity engine): frame and fixed-step clocks advanced by the stand-in engine's Step, never by the wall clock.
namespace UnityEngine
{
    public class Time
    {
        internal static double s_Time;
        internal static float s_DeltaTime;
        internal static double s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static double s_FixedTime;
        internal static float s_FixedDeltaTime = 0.02f;
        internal static float s_TimeScale = 1f;
        internal static float s_MaximumDeltaTime = 1f / 3f;
        internal static double s_Realtime;
        internal static int s_FrameCount;
        internal static bool s_InFixedTimeStep;

        public Time()
        {
        }

        public static float time => (float)(s_InFixedTimeStep ? s_FixedTime : s_Time);

        public static float deltaTime => s_InFixedTimeStep ? s_FixedDeltaTime : s_DeltaTime;

        public static float unscaledTime => (float)s_UnscaledTime;

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        public static float fixedTime => (float)s_FixedTime;

        public static float fixedDeltaTime
        {
            get => s_FixedDeltaTime;
            set => s_FixedDeltaTime = value < 0.0001f ? 0.0001f : value;
        }

        public static float timeScale
        {
            get => s_TimeScale;
            // Negative values become 0 and there is no upper limit in this stub; Unity reports
            // values outside 0 to 100 as out of range.
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        public static float maximumDeltaTime
        {
            get => s_MaximumDeltaTime;
            set => s_MaximumDeltaTime = value;
        }

        public static float realtimeSinceStartup => (float)s_Realtime;

        public static int frameCount => s_FrameCount;

        internal static void ResetClock()
        {
            s_Time = 0;
            s_DeltaTime = 0f;
            s_UnscaledTime = 0;
            s_UnscaledDeltaTime = 0f;
            s_FixedTime = 0;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_MaximumDeltaTime = 1f / 3f;
            s_Realtime = 0;
            s_FrameCount = 0;
            s_InFixedTimeStep = false;
        }
    }
}
