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

        private static string _uniqId;
        private static string _uniqIdPath;

        /// <summary>
        /// The device id sent with every sign-in: made once as a Guid and kept in a file under
        /// persistentDataPath, so it stays the same across runs.
        /// </summary>
        public static string GetUniqId()
        {
            var path = Application.persistentDataPath + UNIQ_ID_FILE;
            // Read once per data folder; a test or host that moves the folder gets that folder's
            // id.
            if (_uniqId != null && _uniqIdPath == path)
                return _uniqId;

            var id = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                CheckAndCreateDirectoryForFile(path);
                File.WriteAllText(path, id);
            }

            _uniqId = id;
            _uniqIdPath = path;
            return _uniqId;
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
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
    }
}
