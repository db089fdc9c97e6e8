using System;
using System.IO;
using UnityEngine;

namespace Elrolix
{
    /// <summary>
    /// Device and engine helpers.
    /// </summary>
    internal static class UnityUtils
    {
        private const string UNIQ_ID_FILE = "/Elrolix/DeviceId";

        /// <summary>
        /// The device id sent with every sign-in: made once as a Guid and kept in a file under
        /// persistentDataPath, so it stays the same across runs.
        /// </summary>
        public static string GetUniqId()
        {
            var path = Application.persistentDataPath + UNIQ_ID_FILE;
            if (File.Exists(path))
                return File.ReadAllText(path);

            var id = Guid.NewGuid().ToString();
            CheckAndCreateDirectoryForFile(path);
            File.WriteAllText(path, id);
            return id;
        }

        /// <summary>
        /// The SDK's own version, sent as engine_version next to the engine's unity_version.
        /// </summary>
        public static string GetEngineVersion()
        {
            return Constants.GeneralConstants.PLUGIN_VERSION;
        }

        public static void CheckAndCreateDirectoryForFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }
    }
}
