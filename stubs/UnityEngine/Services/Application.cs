// Stand-in for UnityEngine.Application (Unity engine): a running player whose data folder is set by the start or the tests.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string _dataFolder;

        [ThreadStatic]
        private static bool _raising;

        public static event LogCallback logMessageReceived;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        // Stand-in: set once Quit() has gone through; the start reads it and stops its loop.
        public static bool QuitRequested { get; private set; }

        public static string persistentDataPath => DataFolder;

        // The player's install folder, inside the data folder so that runs don't touch each other.
        public static string dataPath => Path.Combine(DataFolder, "Game_Data");

        // Stand-in: chooses the folder that holds persistent data and PlayerPrefs (created if missing);
        // a run starts with it, so a quit asked for by an earlier run no longer stands.
        public static void SetDataFolder(string path)
        {
            string full = Path.GetFullPath(path);
            Directory.CreateDirectory(full);
            _dataFolder = full;
            QuitRequested = false;
            PlayerPrefs.DataFolderChanged();
        }

        internal static string DataFolder
        {
            get
            {
                if (_dataFolder == null)
                {
                    SetDataFolder(Path.Combine(Directory.GetCurrentDirectory(), "data"));
                }
                return _dataFolder;
            }
        }

        public static void Quit()
        {
            Func<bool> ask = wantsToQuit;
            bool allowed = true;
            if (ask != null)
            {
                foreach (Func<bool> handler in ask.GetInvocationList())
                {
                    allowed &= handler();
                }
            }
            if (!allowed)
            {
                return;
            }
            quitting?.Invoke();
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        internal static bool HasLogListeners => logMessageReceived != null;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback callback = logMessageReceived;
            // A message logged by a handler itself reaches the console only, so handlers can't recurse.
            if (callback == null || _raising)
            {
                return;
            }
            _raising = true;
            try
            {
                callback(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[Error] Application.logMessageReceived handler failed: " + e);
            }
            finally
            {
                _raising = false;
            }
        }
    }
}
