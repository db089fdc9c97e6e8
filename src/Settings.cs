using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix
{
    /// <summary>
    /// Keeps the access token, refresh token and user id per game id and environment across runs,
    /// in one JSON file under persistentDataPath. Reads come from memory; every change rewrites the
    /// file.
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

        private static Dictionary<string, Tokens> _tokens;
        private static string _loadedPath;

        public static void SetAccessTokenAndUserId(string gameId, Constants.Environment environment, string token,
            string userId, string refreshToken)
        {
            GetAll()[GetKey(gameId, environment)] = new Tokens
            {
                AccessToken = token,
                RefreshToken = refreshToken,
                UserId = userId,
            };
            Save();
        }

        /// <summary>
        /// Forgets the tokens and the user id, so the user is no longer signed in.
        /// </summary>
        public static void ClearTokens(string gameId, Constants.Environment environment)
        {
            if (GetAll().Remove(GetKey(gameId, environment)))
                Save();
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
            return gameId + "_" + environment;
        }

        private static Tokens Get(string gameId, Constants.Environment environment)
        {
            GetAll().TryGetValue(GetKey(gameId, environment), out var tokens);
            return tokens;
        }

        private static string GetPath()
        {
            return Application.persistentDataPath + FILE;
        }

        /// <summary>
        /// Reads the file once per data folder; an unreadable file is logged and treated as empty.
        /// </summary>
        private static Dictionary<string, Tokens> GetAll()
        {
            var path = GetPath();
            if (_tokens != null && _loadedPath == path)
                return _tokens;

            _tokens = null;
            _loadedPath = path;
            if (File.Exists(path))
            {
                try
                {
                    _tokens = JsonConvert.DeserializeObject<Dictionary<string, Tokens>>(File.ReadAllText(path));
                }
                catch (Exception e)
                {
                    IxvotraLogger.Critical("Settings load failed " + e.Message);
                }
            }

            if (_tokens == null)
                _tokens = new Dictionary<string, Tokens>();

            return _tokens;
        }

        private static void Save()
        {
            var path = GetPath();
            UnityUtils.CheckAndCreateDirectoryForFile(path);
            File.WriteAllText(path, JsonConvert.SerializeObject(_tokens));
        }
    }
}
