// Stand-in for the product's web service (velvono.example), which cannot be had here.
// Serves http://127.0.0.1:{port}/api/v2/ from a data file of accounts and projects:
//   POST auth/signin                  {"username","password"} -> {"token"} | 400 non_field_errors
//   GET  projects?limit=L&offset=O    {"data":[project...], "pagination":{"total","limit","offset"}} (no or no positive L: the whole list)
//   GET  projects/{id}                {"data": project}
//   GET  users/me                     {"data": {id, is_owner, is_admin, created_at, email, first_name}}
//   POST projects/{id}/geometry[?building_type=x]  keeps the body as {uploadDir}/{seq:D4}-project-{id}.json
// All but auth/signin need "Authorization: Token <token>" (else 401); anything else is 404.
// Requests are answered one at a time on one background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelvonoApi
{
    public sealed class VelvonoServer : IDisposable
    {
        const string Root = "/api/v2/";
        readonly HttpListener listener = new HttpListener();
        readonly JArray accounts, projects;
        readonly Dictionary<string, JObject> tokens = new Dictionary<string, JObject>();
        readonly Thread thread;
        int sequence;

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/api/v2/";
        public string UploadDir { get; }

        VelvonoServer(int port, string dataFile, string uploadDir)
        {
            var data = (JObject)Parse(File.ReadAllText(dataFile));
            accounts = data["accounts"] as JArray ?? new JArray();
            projects = data["projects"] as JArray ?? new JArray();
            UploadDir = Path.GetFullPath(uploadDir);
            Directory.CreateDirectory(UploadDir);
            // Numbering carries on after uploads already in the folder.
            sequence = Directory.GetFiles(UploadDir, "*-project-*.json")
                .Select(f => int.TryParse(Path.GetFileName(f).Split('-')[0], out int n) ? n : 0)
                .DefaultIfEmpty(0).Max();
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            thread = new Thread(Loop) { IsBackground = true, Name = "VelvonoServer" };
        }

        /// <summary>Starts serving on 127.0.0.1:port (0 = a free port).</summary>
        public static VelvonoServer Start(int port, string dataFile, string uploadDir)
        {
            var server = new VelvonoServer(port, dataFile, uploadDir);
            server.listener.Start();
            server.thread.Start();
            return server;
        }

        public void Dispose()
        {
            listener.Close();
            thread.Join(2000);
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // listener closed
                try { Handle(context); }
                catch (Exception ex) { Console.Error.WriteLine($"VelvonoServer: {ex.Message}"); }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status;
            JToken reply;
            try { (status, reply) = Route(request); }
            catch (Exception ex) { (status, reply) = (500, Detail(ex.Message)); }
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}");
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        (int, JToken) Route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (!path.StartsWith(Root)) return NotFound();
            string route = path.Substring(Root.Length).TrimEnd('/');
            string[] p = route.Split('/');
            string method = request.HttpMethod;
            if (method == "POST" && route == "auth/signin") return SignIn(ReadBody(request));

            string kind =
                method == "GET" && route == "projects" ? "list" :
                method == "GET" && route == "users/me" ? "me" :
                method == "GET" && p.Length == 2 && p[0] == "projects" ? "detail" :
                method == "POST" && p.Length == 3 && p[0] == "projects" && p[2] == "geometry" ? "geometry" : null;
            if (kind == null) return NotFound();

            string header = request.Headers["Authorization"] ?? "";
            string token = header.StartsWith("Token ", StringComparison.OrdinalIgnoreCase) ? header.Substring(6).Trim() : "";
            if (!tokens.TryGetValue(token, out JObject account)) return (401, Detail("Invalid token."));

            if (kind == "me")
            {
                return (200, new JObject
                {
                    ["data"] = new JObject
                    {
                        ["id"] = account["id"] ?? 0,
                        ["is_owner"] = account["is_owner"] ?? false,
                        ["is_admin"] = account["is_admin"] ?? false,
                        ["created_at"] = account["created_at"] ?? "",
                        ["email"] = account["email"] ?? account["username"],
                        ["first_name"] = account["first_name"] ?? "",
                    }
                });
            }

            var own = OwnProjects(account);
            if (kind == "list")
            {
                int limit = int.TryParse(request.QueryString["limit"], out int l) && l > 0 ? l : own.Count;
                int offset = int.TryParse(request.QueryString["offset"], out int o) ? Math.Max(0, o) : 0;
                return (200, new JObject
                {
                    ["data"] = new JArray(own.Skip(offset).Take(limit).Select(Shape)),
                    ["pagination"] = new JObject { ["total"] = own.Count, ["limit"] = limit, ["offset"] = offset },
                });
            }

            var project = own.FirstOrDefault(x => (string)x["id"] == p[1]);
            if (project == null) return NotFound();
            if (kind == "detail") return (200, new JObject { ["data"] = Shape(project) });

            JToken body;
            try { body = Parse(ReadBody(request)); }
            catch (JsonException) { return (400, Detail("Request body is not valid JSON.")); }
            var upload = new JObject
            {
                ["project_id"] = project["id"],
                ["username"] = account["username"],
                ["query"] = request.Url.Query.TrimStart('?'),
                ["body"] = body,
            };
            string file = Path.Combine(UploadDir, $"{++sequence:D4}-project-{project["id"]}.json");
            File.WriteAllText(file, upload.ToString(Formatting.Indented));
            return (200, new JObject { ["status"] = "ok" });
        }

        (int, JToken) SignIn(string text)
        {
            JObject credentials = null;
            try { credentials = Parse(text) as JObject; } catch (JsonException) { }
            string username = (credentials?["username"] as JValue)?.Value as string;
            string password = (credentials?["password"] as JValue)?.Value as string;
            var account = string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) ? null
                : accounts.OfType<JObject>().FirstOrDefault(a =>
                    string.Equals((string)a["username"], username, StringComparison.OrdinalIgnoreCase) &&
                    (string)a["password"] == password);
            if (account == null)
                return (400, new JObject { ["non_field_errors"] = new JArray("Unable to log in with provided credentials.") });

            var bytes = new byte[20];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            string token = string.Concat(bytes.Select(b => b.ToString("x2")));
            tokens[token] = account;
            return (200, new JObject { ["token"] = token });
        }

        List<JObject> OwnProjects(JObject account)
        {
            var ids = new HashSet<string>((account["projects"] as JArray ?? new JArray()).Select(t => (string)t));
            return projects.OfType<JObject>().Where(x => ids.Contains((string)x["id"]))
                .OrderBy(x => (long)x["id"]).ToList();
        }

        // The fields the add-in reads (Models/CoveProject, Models/Project), with defaults for those the data file leaves out.
        static JObject Shape(JObject x) => new JObject
        {
            ["id"] = x["id"],
            ["name"] = x["name"] ?? "",
            ["number"] = x["number"] ?? "",
            ["si_units"] = x["si_units"] ?? false,
            ["created_by_id"] = x["created_by_id"] ?? 0,
            ["business_id"] = x["business_id"] ?? 0,
            ["building_types"] = x["building_types"] ?? new JArray(),
            ["eui"] = x["eui"],
            ["cbecs_eui"] = x["cbecs_eui"],
            ["read_only"] = x["read_only"] ?? false,
            ["created_at"] = x["created_at"] ?? "2024-01-01T00:00:00Z",
            ["updated_at"] = x["updated_at"] ?? x["created_at"] ?? "2024-01-01T00:00:00Z",
            ["run_set"] = x["run_set"] ?? new JArray(),
        };

        static (int, JToken) NotFound() => (404, Detail("Not found."));
        static JObject Detail(string message) => new JObject { ["detail"] = message };

        static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        // Reads one JSON value, keeping date strings as they are and skipping comments.
        static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                var token = JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
                while (reader.Read())
                    if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Additional text after the JSON value.");
                return token;
            }
        }
    }
}
