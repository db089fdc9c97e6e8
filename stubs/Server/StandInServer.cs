// Stand-in for the SDK's servers: serves the backend API, the CDN and the analytics host from one local address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Elrolix.Stubs
{
    /// <summary>
    /// One HttpListener on http://127.0.0.1:port/. API and analytics paths are answered from in-memory state
    /// (users, saves, purchases, mail, received events); every other GET is a CDN file from the content folder.
    /// Success answers are the bare payload; errors are a 4xx/5xx with {"message": ...}.
    /// </summary>
    public sealed partial class StandInServer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<JsonObject> _analyticsBatches = new List<JsonObject>();
        private readonly List<JsonNode> _analyticsEvents = new List<JsonNode>();
        private readonly List<JsonObject> _errorReports = new List<JsonObject>();
        private HttpListener _listener;

        /// <summary>Called with one line per request when set.</summary>
        public Action<string> Log;

        public string BaseUrl { get; private set; }
        public string ContentDir { get; private set; }

        /// <summary>The content folder copied next to the server's (or a referencing test's) binaries.</summary>
        public static string DefaultContentDir => Path.Combine(AppContext.BaseDirectory, "content");

        /// <summary>Analytics batches received (POST /v2.1/event/aggregated_event), oldest first.</summary>
        public JsonObject[] AnalyticsBatches { get { lock (_lock) return _analyticsBatches.ToArray(); } }

        /// <summary>Every item of every batch's "events" array, oldest first.</summary>
        public JsonNode[] AnalyticsEvents { get { lock (_lock) return _analyticsEvents.ToArray(); } }

        /// <summary>Error reports received (POST /v2/event/error/unity), oldest first.</summary>
        public JsonObject[] ErrorReports { get { lock (_lock) return _errorReports.ToArray(); } }

        /// <summary>Starts listening; port 0 takes any free one. Returns the base URL with a trailing slash.</summary>
        public string Start(int port, string contentDir)
        {
            ContentDir = Path.GetFullPath(contentDir ?? DefaultContentDir);
            for (var attempt = 0; _listener == null; attempt++)
            {
                var chosen = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{chosen}/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    listener.Close();
                    continue;
                }
                _listener = listener;
                BaseUrl = $"http://127.0.0.1:{chosen}/";
            }
            var running = _listener;
            Task.Run(() => Serve(running));
            return BaseUrl;
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        public void Dispose() => Stop();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private sealed class Reply
        {
            public int Status;
            public byte[] Body;
            public string ContentType;
        }

        private sealed class BadRequest : Exception
        {
            public BadRequest(string message) : base(message) { }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var raw = request.RawUrl ?? "/";
            var cut = raw.IndexOf('?');
            var path = Uri.UnescapeDataString(cut < 0 ? raw : raw.Substring(0, cut));
            Reply reply;
            try
            {
                var query = ParseQuery(cut < 0 ? "" : raw.Substring(cut + 1));
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var auth = request.Headers["Authorization"];
                var token = auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : null;
                lock (_lock)
                    reply = Route(request.HttpMethod, path, query, token, request.Headers["data-version"], body);
            }
            catch (BadRequest e)
            {
                reply = Error(400, e.Message);
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }

            Log?.Invoke($"{request.HttpMethod} {raw} -> {reply.Status}");
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private Reply Route(string method, string path, Dictionary<string, string> query, string token,
            string dataVersion, string body)
        {
            switch (method + " " + path)
            {
                case "POST /v2/auth/device": return SignIn(Body(body), token, "device", "device_id");
                case "POST /v2/auth/name": return SignInByName(Body(body), token);
                case "POST /v2/auth/firebase": return SignIn(Body(body), token, "firebase", "token");
                case "POST /v2/auth/fb": return SignIn(Body(body), token, "fb", "token");
                case "POST /v2/auth/nutaku": return SignIn(Body(body), token, "nutaku", "user_id");
                case "POST /v2/link/name": return WithUser(token, user => LinkName(user, Body(body)));
                case "POST /v2/resolve": return Resolve(Body(body));
                case "POST /v2/firebase/token": return WithUser(token, user => SetFirebaseToken(user, Body(body)));
                case "POST /v1/saves": return WithUser(token, user => SaveOne(user, Body(body), dataVersion));
                case "POST /v1.1/saves": return WithUser(token, user => SaveSeveral(user, Body(body)));
                case "GET /v1/saves": return WithUser(token, user => LoadSaves(user, query));
                case "DELETE /v2/saves/collections": return WithUser(token, user => DeleteCollection(user, Body(body)));
                case "DELETE /v2/saves/collections/keys": return WithUser(token, user => DeleteKeys(user, Body(body)));
                case "GET /v2.1/payments/products": return GetProducts(query);
                case "GET /v2.1/payments/purchases": return WithUser(token, user => GetPurchases(user, query));
                case "POST /v2.3/payments/unity/validate":
                case "POST /v2.3/payments/all/validate":
                case "POST /v2.3/payments/unity/restore":
                case "POST /v2.3/payments/all/bypass":
                    return WithUser(token, user => Validate(user, Body(body)));
                case "POST /v2/payments/all/complete": return WithUser(token, user => Complete(user, Body(body)));
                case "POST /v2/payments/all/claim": return WithUser(token, user => Claim(user, Body(body)));
                case "GET /v1/mail": return WithUser(token, user => GetMail(user, query));
                case "POST /v2.1/event/aggregated_event": return AcceptAnalytics(Body(body));
                case "POST /v2/event/error/unity": return AcceptErrorReport(Body(body));
            }
            return method == "GET" ? Cdn(path) : Error(404, "no such endpoint: " + method + " " + path);
        }

        // ---- analytics host ----

        private Reply AcceptAnalytics(JsonObject body)
        {
            _analyticsBatches.Add(body);
            if (body["events"] is JsonArray events)
                _analyticsEvents.AddRange(events.Select(e => e?.DeepClone()));
            return Json(new JsonObject());
        }

        private Reply AcceptErrorReport(JsonObject body)
        {
            _errorReports.Add(body);
            return Json(new JsonObject());
        }

        // ---- CDN ----

        private Reply Cdn(string path)
        {
            var file = Path.GetFullPath(Path.Combine(ContentDir, path.TrimStart('/')));
            if (!file.StartsWith(ContentDir + Path.DirectorySeparatorChar) || !File.Exists(file))
                return Error(404, "not found: " + path);
            var type = Path.GetExtension(file).ToLowerInvariant() switch
            {
                ".json" => "application/json",
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".txt" => "text/plain",
                _ => "application/octet-stream"
            };
            return new Reply {Status = 200, Body = File.ReadAllBytes(file), ContentType = type};
        }

        /// <summary>A content file parsed as JSON, or null when it does not exist.</summary>
        private JsonNode ContentJson(string relativePath)
        {
            var file = Path.Combine(ContentDir, relativePath);
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
        }

        // ---- helpers ----

        private static Reply Json(JsonNode payload, int status = 200)
        {
            return new Reply
            {
                Status = status,
                Body = Encoding.UTF8.GetBytes(payload.ToJsonString()),
                ContentType = "application/json"
            };
        }

        private static Reply Error(int status, string message)
        {
            return Json(new JsonObject {["message"] = message}, status);
        }

        private static JsonObject Body(string body)
        {
            try
            {
                if (JsonNode.Parse(body) is JsonObject parsed)
                    return parsed;
            }
            catch (Exception)
            {
                // reported below
            }
            throw new BadRequest("the body must be a JSON object");
        }

        /// <summary>A required non-empty string field of a body.</summary>
        private static string Text(JsonObject body, string field)
        {
            if (body[field] is JsonValue value && value.TryGetValue<string>(out var text) && text != "")
                return text;
            throw new BadRequest(field + " is required");
        }

        private static int Number(string text, string name, int fallback)
        {
            if (string.IsNullOrEmpty(text))
                return fallback;
            if (int.TryParse(text, out var number))
                return number;
            throw new BadRequest(name + " must be an integer");
        }

        /// <summary>The client does not URL-escape its query, so values are split as they come.</summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = eq < 0 ? pair : pair.Substring(0, eq);
                result[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return result;
        }
    }
}
