// Stand-in for the SDK's servers: sign-in, account linking and cloud saves, kept in memory per user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Elrolix.Stubs
{
    public sealed partial class StandInServer
    {
        // Constants.AuthStatus
        private const int Created = 1;
        private const int Linked = 2;
        private const int Loaded = 3;

        private sealed class User
        {
            public string Id;
            public string Game;
            public string Scope;
            public string AccessToken;
            public string RefreshToken;
            public string FirebaseToken;
            public readonly HashSet<string> Logins = new HashSet<string>();
            public readonly Dictionary<string, Dictionary<string, Save>> Saves = new Dictionary<string, Dictionary<string, Save>>();
            public readonly List<JsonObject> Purchases = new List<JsonObject>();
            public readonly Dictionary<string, JsonObject> PurchasesByReceipt = new Dictionary<string, JsonObject>();
            public JsonArray Mail;
        }

        private sealed class Save
        {
            public int Version;
            public JsonNode Value;
        }

        /// <summary>Login key ("{game}|{env}|{kind}:{id}") -> user.</summary>
        private readonly Dictionary<string, User> _logins = new Dictionary<string, User>();
        /// <summary>Name login key -> password.</summary>
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        private int _lastUserId;

        private Reply WithUser(string token, Func<User, Reply> handler)
        {
            if (token != null && _tokens.TryGetValue(token, out var user))
                return handler(user);
            return Error(401, token == null ? "an access token is required" : "unknown access token");
        }

        /// <summary>Users are kept apart per game and environment.</summary>
        private string ScopeOf(JsonObject body)
        {
            var game = Text(body, "game_id");
            if (!File.Exists(Path.Combine(ContentDir, "settings", game, "settings.json")))
                throw new BadRequest("unknown game: " + game);
            return game + "|" + (body["env"]?.ToJsonString() ?? "0") + "|";
        }

        private User NewUser(string game, string scope)
        {
            var user = new User
            {
                Id = (++_lastUserId).ToString(),
                Game = game,
                Scope = scope,
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                Mail = ContentJson("mail.json") as JsonArray ?? new JsonArray()
            };
            _tokens[user.AccessToken] = user;
            return user;
        }

        private void Link(User user, string login)
        {
            if (_logins.TryGetValue(login, out var previous))
                previous.Logins.Remove(login);
            _logins[login] = user;
            user.Logins.Add(login);
        }

        private static Reply AuthReply(User user, int status)
        {
            // Parsed by the SDK without an envelope; an empty country keeps the profile's own.
            return Json(new JsonObject
            {
                ["accessToken"] = user.AccessToken,
                ["refreshToken"] = user.RefreshToken,
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["userId"] = user.Id,
                ["status"] = status,
                ["country"] = ""
            });
        }

        /// <summary>/v2/auth/device|firebase|fb|nutaku: the id finds its user, or is a new login (NewLogin).</summary>
        private Reply SignIn(JsonObject body, string token, string kind, string idField)
        {
            var scope = ScopeOf(body);
            var login = scope + kind + ":" + Text(body, idField);
            if (_logins.TryGetValue(login, out var user))
                return AuthReply(user, Loaded);
            return NewLogin(body, token, scope, login);
        }

        private Reply SignInByName(JsonObject body, string token)
        {
            var scope = ScopeOf(body);
            var login = scope + "name:" + Text(body, "name");
            var password = Text(body, "password");
            if (_logins.TryGetValue(login, out var user))
                return _passwords[login] == password ? AuthReply(user, Loaded) : Error(401, "wrong password");
            _passwords[login] = password;
            return NewLogin(body, token, scope, login);
        }

        /// <summary>A login no user has yet: sent with a signed-in user's token it joins that user (account linking), else a new user.</summary>
        private Reply NewLogin(JsonObject body, string token, string scope, string login)
        {
            var linked = token != null && _tokens.ContainsKey(token);
            var user = linked ? _tokens[token] : NewUser(Text(body, "game_id"), scope);
            Link(user, login);
            return AuthReply(user, linked ? Linked : Created);
        }

        /// <summary>Gives the signed-in user a name and password; a name of another user moves only with "force".</summary>
        private Reply LinkName(User user, JsonObject body)
        {
            var login = user.Scope + "name:" + Text(body, "name");
            var force = body["force"] is JsonValue value && value.TryGetValue<bool>(out var flag) && flag;
            if (_logins.TryGetValue(login, out var owner) && owner != user && !force)
                return Error(409, "the name belongs to another user");
            foreach (var old in user.Logins.Where(l => l.StartsWith(user.Scope + "name:") && l != login).ToList())
            {
                user.Logins.Remove(old);
                _logins.Remove(old);
                _passwords.Remove(old);
            }
            Link(user, login);
            _passwords[login] = Text(body, "password");
            return AuthReply(user, Linked);
        }

        /// <summary>Account conflict: every login of the source user now leads to the target user.</summary>
        private Reply Resolve(JsonObject body)
        {
            if (!_tokens.TryGetValue(Text(body, "token_source"), out var source)
                || !_tokens.TryGetValue(Text(body, "token_target"), out var target))
                return Error(401, "unknown access token");
            if (source.Scope != target.Scope)
                return Error(400, "the users belong to different games or environments");
            foreach (var login in source.Logins.ToList())
                Link(target, login);
            return Json(new JsonObject());
        }

        private Reply SetFirebaseToken(User user, JsonObject body)
        {
            user.FirebaseToken = Text(body, "token");
            return Json(new JsonObject());
        }

        // ---- cloud saves: collection -> key -> {version, value}, value kept as the JSON token it came as ----

        private static Dictionary<string, Save> Collection(User user, string name)
        {
            if (!user.Saves.TryGetValue(name, out var collection))
                user.Saves[name] = collection = new Dictionary<string, Save>();
            return collection;
        }

        /// <summary>-1 skips the check; otherwise the version must be the stored one (0 for a new key).</summary>
        private static bool IsStale(Dictionary<string, Save> collection, string key, int version)
        {
            return version != -1 && version != (collection.TryGetValue(key, out var save) ? save.Version : 0);
        }

        private static int Store(Dictionary<string, Save> collection, string key, JsonNode value)
        {
            var version = (collection.TryGetValue(key, out var save) ? save.Version : 0) + 1;
            collection[key] = new Save {Version = version, Value = value?.DeepClone()};
            return version;
        }

        private Reply SaveOne(User user, JsonObject body, string dataVersion)
        {
            var collection = Collection(user, Text(body, "collection"));
            var key = Text(body, "key");
            if (IsStale(collection, key, Number(dataVersion, "data-version", -1)))
                return Error(409, "StorageRejectedVersion");
            return Json(new JsonObject {["version"] = Store(collection, key, body["value"])});
        }

        private Reply SaveSeveral(User user, JsonObject body)
        {
            var collection = Collection(user, Text(body, "collection"));
            if (!(body["data"] is JsonArray data) || data.Any(d => !(d is JsonObject)))
                throw new BadRequest("data must be an array of objects");
            var items = data.Cast<JsonObject>().ToList();
            foreach (var item in items)
                if (IsStale(collection, Text(item, "key"), Number(item["version"]?.ToJsonString(), "version", -1)))
                    return Error(409, "StorageRejectedVersion");
            var versions = new JsonArray();
            foreach (var item in items)
            {
                var key = Text(item, "key");
                versions.Add(new JsonObject {["key"] = key, ["version"] = Store(collection, key, item["value"])});
            }
            return Json(new JsonObject {["versions"] = versions});
        }

        private Reply LoadSaves(User user, Dictionary<string, string> query)
        {
            if (!query.TryGetValue("collection", out var name) || name == "")
                throw new BadRequest("collection is required");
            query.TryGetValue("key", out var key);
            var result = new JsonArray();
            if (user.Saves.TryGetValue(name, out var collection))
                foreach (var pair in collection.Where(p => string.IsNullOrEmpty(key) || p.Key == key))
                    result.Add(new JsonObject
                    {
                        ["key"] = pair.Key,
                        ["version"] = pair.Value.Version,
                        ["value"] = pair.Value.Value?.DeepClone()
                    });
            return Json(result);
        }

        private Reply DeleteCollection(User user, JsonObject body)
        {
            user.Saves.Remove(Text(body, "collection"));
            return Json(new JsonObject());
        }

        private Reply DeleteKeys(User user, JsonObject body)
        {
            var name = Text(body, "collection");
            if (!(body["keys"] is JsonArray keys))
                throw new BadRequest("keys must be an array");
            if (user.Saves.TryGetValue(name, out var collection))
                foreach (var key in keys)
                    collection.Remove(key?.ToString() ?? "");
            return Json(new JsonObject());
        }
    }
}
