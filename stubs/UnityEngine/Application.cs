// Stand-in for the game engine: the application and device facts, as a Linux player on this machine.
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>
        /// A real folder. Settable (the stand-in's own setter, to be used before the SDK starts);
        /// the default is a folder under the system temp folder. The folder is created when set.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                    persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn", "PersistentData");
                return _persistentDataPath;
            }
            set
            {
                Directory.CreateDirectory(value);
                _persistentDataPath = value;
            }
        }

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        /// <summary>The app version; settable by the host (the stand-in's own setter).</summary>
        public static string version { get; set; } = "1.0";

        public static string identifier => "com.example.game";

        public static string unityVersion => "2021.3.0f1";

        public static SystemLanguage systemLanguage => SystemLanguage.English;
    }

    public static class SystemInfo
    {
        public static string deviceName => System.Environment.MachineName;

        public static string deviceModel => RuntimeInformation.OSDescription;
    }
}
