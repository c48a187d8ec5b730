// Stand-in for UnityEngine.Debug (Unity engine): logs to the console and raises Application.logMessageReceived; drawing does nothing.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum LogOption
    {
        None = 0,
        NoStacktrace = 1
    }

    public static class Debug
    {
        // A player build made for release, unless the environment variable UNITY_DEVELOPMENT_BUILD is 1 (a development build).
        public static bool isDebugBuild => Environment.GetEnvironmentVariable("UNITY_DEVELOPMENT_BUILD") == "1";

        public static void Log(object message) => Write(LogType.Log, LogOption.None, Text(message), null);
        /// <summary>
        /// The context argument is ignored here and in every other overload that takes one; Unity
        /// links the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, LogOption.None, Text(message), null);
        public static void LogWarning(object message) => Write(LogType.Warning, LogOption.None, Text(message), null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, LogOption.None, Text(message), null);
        public static void LogError(object message) => Write(LogType.Error, LogOption.None, Text(message), null);
        public static void LogError(object message, Object context) => Write(LogType.Error, LogOption.None, Text(message), null);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                Write(LogType.Exception, LogOption.None, "Exception: null", null);
                return;
            }
            Write(LogType.Exception, LogOption.None, exception.GetType().Name + ": " + exception.Message, exception);
        }

        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args)
        {
            Write(logType, logOptions, string.Format(format, args), null);
        }

        /// <summary>
        /// Both DrawLine overloads draw nothing in this stub, unlike Unity, which draws the line in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true)
        {
        }

        private static string Text(object message) => message == null ? "Null" : message.ToString();

        private static readonly object _consoleLock = new object();

        private static void Write(LogType type, LogOption options, string condition, Exception exception)
        {
            string prefix = type switch
            {
                LogType.Warning => "[Warning] ",
                LogType.Log => "",
                _ => "[Error] "
            };
            lock (_consoleLock)
            {
                Console.Out.WriteLine(prefix + (exception != null ? exception.ToString() : condition));
            }
            if (!Application.HasLogListeners)
            {
                return;
            }
            string stackTrace = "";
            if (exception != null)
            {
                stackTrace = exception.StackTrace ?? "";
            }
            else if (options != LogOption.NoStacktrace)
            {
                stackTrace = new StackTrace(2, false).ToString();
            }
            Application.RaiseLogMessage(condition, stackTrace, type);
        }
    }
}
