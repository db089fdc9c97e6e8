/*
 * Every call goes through Load, which reads and parses the whole JSON file again, so nothing is
 * cached in memory and each getter costs one file read. The setter and ClearTokens change that
 * dictionary and then write the whole file back with Save. Entries are keyed by game id and
 * environment. A missing file reads as an empty dictionary.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix
{
    /// <summary>
    /// Keeps the access token, refresh token and user id per game id and environment across runs,
    /// in one JSON file under persistentDataPath.
    /// </summary>
    internal static class Settings
    {
        private const string FILE = "/Elrolix/Settings.json";

        private class Tokens
        {
            public string AccessToken;
            public string RefreshToken;
            public string UserId;
        }

        public static void SetAccessTokenAndUserId(string gameId, Constants.Environment environment, string token,
            string userId, string refreshToken)
        {
            var all = Load();
            // The new entry replaces any earlier one for the same key as a whole, so a null
            // refresh token is stored as null and does not keep the old value.
            all[GetKey(gameId, environment)] = new Tokens
            {
                AccessToken = token,
                RefreshToken = refreshToken,
                UserId = userId,
            };
            Save(all);
        }

        /// <summary>
        /// Forgets the tokens and the user id, so the user is no longer signed in.
        /// </summary>
        public static void ClearTokens(string gameId, Constants.Environment environment)
        {
            var all = Load();
            // Save runs only when an entry was actually removed, so clearing an unknown pair never
            // writes or creates the file.
            if (all.Remove(GetKey(gameId, environment)))
                Save(all);
        }

        public static string GetAccessToken(string gameId, Constants.Environment environment)
        {
            return Get(gameId, environment)?.AccessToken;
        }

        public static string GetRefreshToken(string gameId, Constants.Environment environment)
        {
            return Get(gameId, environment)?.RefreshToken;
        }

        public static string GetUserId(string gameId, Constants.Environment environment)
        {
            return Get(gameId, environment)?.UserId;
        }

        public static bool HasUserId(string gameId, Constants.Environment environment)
        {
            return !string.IsNullOrEmpty(GetUserId(gameId, environment));
        }

        private static string GetKey(string gameId, Constants.Environment environment)
        {
            // The environment is appended by its enum name through string concatenation, so game
            // id "g1" with a member named X gives the key "g1_X".
            return gameId + "_" + environment;
        }

        private static Tokens Get(string gameId, Constants.Environment environment)
        {
            // When the key is absent, TryGetValue leaves tokens null, so the getters return null
            // and HasUserId returns false.
            Load().TryGetValue(GetKey(gameId, environment), out var tokens);
            return tokens;
        }

        private static string GetPath()
        {
            // persistentDataPath has no trailing separator, and FILE begins with one.
            return Application.persistentDataPath + FILE;
        }

        private static Dictionary<string, Tokens> Load()
        {
            var path = GetPath();
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Tokens>>(File.ReadAllText(path))
                : new Dictionary<string, Tokens>();
        }

        private static void Save(Dictionary<string, Tokens> all)
        {
            var path = GetPath();
            UnityUtils.CheckAndCreateDirectoryForFile(path);
            File.WriteAllText(path, JsonConvert.SerializeObject(all));
        }
    }
}
