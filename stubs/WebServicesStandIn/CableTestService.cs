// Stand-in only (no real cable-test cloud): the endpoints of cabletest-api.example that the app's LinkWare Live
// sign-in and project browser call, served from a folder (BELNENOR_CABLETEST_FOLDER). Layout; ids are the folder
// and file names:
//   users.json                         [{ "id": "1001", "email": "tech@example.com", "password": "…",
//                                         "organizations": ["acme"] }]
//   <org>/organization.json            { "name": "Acme Networks" }
//   <org>/<project>/project.json       { "name": "Building 1", "status": "active" }   (status defaults to active)
//   <org>/<project>/<setup>/testsetup.json   { "description": "Cat 6A Permanent Link" }
//   <org>/<project>/<setup>/<set>.json       a label set, either { "type": "Sequential", "start": "A001", "stop": "A050" }
//                                      (labels A001 … A050: the last run of digits counts, its width kept) or
//                                      { "type": "List", "name": "Panel B", "labels": ["B-01", "B-02"] }
// Endpoints:
//   POST /v1/users/login {email, password, remember_me}: the user's id and a remember_token for the run; a wrong
//        email or password gets 401 Unauthorized.
//   GET  /v1/users/{id}/personas (Basic "syranex-{id}:{remember_token}"): a persona per organisation of the user,
//        {items: [{id, remember_token, organization: {id, name}}]}.
//   GET  /v1/projects?status=, /v1/testsetups?project_id=, /v1/labelsets?test_setup_id= and
//        /v1/labelsets/{id}/labels (Basic "syranex-{persona id}:{persona remember_token}"): the persona's
//        organisation's projects, test setups, label sets ({items: […]}) and a label set's labels ({labels: […]}).
//   A missing or unknown token gets 401; tokens live as long as the stand-in runs.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebServicesStandIn
{
    public sealed class CableTestService
    {
        readonly string _folder;
        // remember_token -> (the id it was given to, the user, the persona's organisation or null for the user's own)
        readonly Dictionary<string, (string Id, string UserId, string Organization)> _tokens = new Dictionary<string, (string, string, string)>();
        readonly Dictionary<string, string> _personaTokens = new Dictionary<string, string>();

        public CableTestService(string folder)
        {
            _folder = folder;
        }

        public StandInResponse Handle(StandInRequest request)
        {
            var path = request.Path.Trim('/').Split('/');
            if (request.Method == "POST" && request.Path == "/v1/users/login")
                return Login(request);
            if (request.Method != "GET" || path.Length < 2 || path[0] != "v1")
                return NotFound();
            if (path is [_, "users", var userId, "personas"])
                return Personas(request, userId);
            var persona = Signed(request);
            if (persona?.Organization == null)
                return Unauthorized();
            var org = Path.Combine(_folder, persona.Value.Organization);
            return path switch
            {
                [_, "projects"] => Items(Projects(org)
                    .Where(p => request.Query["status"] == null || (string)p["status"] == request.Query["status"])),
                [_, "testsetups"] => Items(TestSetups(org)
                    .Where(t => request.Query["project_id"] == null || (string)t.Item["project_id"] == request.Query["project_id"])
                    .Select(t => t.Item)),
                [_, "labelsets"] => Items(LabelSets(org)
                    .Where(s => request.Query["test_setup_id"] == null || (string)s.Item["test_setup_id"] == request.Query["test_setup_id"])
                    .Select(s => s.Item)),
                [_, "labelsets", var id, "labels"] => LabelSets(org).FirstOrDefault(s => (string)s.Item["id"] == id) is { Item: not null } set
                    ? StandInResponse.Json(new { labels = set.Labels })
                    : NotFound(),
                _ => NotFound(),
            };
        }

        StandInResponse Login(StandInRequest request)
        {
            JsonNode body;
            try
            {
                body = JsonNode.Parse(request.BodyText);
            }
            catch (JsonException)
            {
                return StandInResponse.Error(400, "Bad Request", "The body is not JSON.");
            }
            var email = (string)body?["email"];
            var password = (string)body?["password"];
            var user = Users().FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
            if (email == null || password == null || user == null || (string)user["password"] != password)
                return Unauthorized("Invalid email or password.");
            var id = (string)user["id"];
            return StandInResponse.Json(new { id, email = (string)user["email"], remember_token = Issue(id, id, null) });
        }

        StandInResponse Personas(StandInRequest request, string userId)
        {
            var signed = Signed(request);
            if (signed == null || signed.Value.Organization != null || signed.Value.Id != userId)
                return Unauthorized();
            var user = Users().FirstOrDefault(u => (string)u["id"] == userId);
            if (user == null)
                return NotFound();
            var items = new List<object>();
            foreach (var organization in user["organizations"]?.AsArray().Select(o => (string)o) ?? Enumerable.Empty<string>())
            {
                var file = Path.Combine(_folder, organization, "organization.json");
                if (!File.Exists(file))
                    continue;
                var personaId = userId + "-" + organization;
                string token;
                lock (_tokens)
                {
                    if (!_personaTokens.TryGetValue(personaId, out token))
                        _personaTokens[personaId] = token = Issue(personaId, userId, organization);
                }
                items.Add(new
                {
                    id = personaId,
                    remember_token = token,
                    organization = new { id = organization, name = (string)Read(file)["name"] },
                });
            }
            return Items(items);
        }

        string Issue(string id, string userId, string organization)
        {
            var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
            lock (_tokens)
                _tokens[token] = (id, userId, organization);
            return token;
        }

        /// <summary>The holder of the request's Basic "syranex-{id}:{token}" credentials, or null.</summary>
        (string Id, string UserId, string Organization)? Signed(StandInRequest request)
        {
            var header = request.Header("Authorization");
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            var colon = credentials.LastIndexOf(':');
            if (!credentials.StartsWith("syranex-") || colon < 0)
                return null;
            lock (_tokens)
            {
                return _tokens.TryGetValue(credentials[(colon + 1)..], out var holder) && holder.Id == credentials[8..colon]
                    ? holder
                    : null;
            }
        }

        IEnumerable<JsonNode> Users()
        {
            var file = Path.Combine(_folder, "users.json");
            return File.Exists(file) ? Read(file).AsArray() : Enumerable.Empty<JsonNode>();
        }

        static IEnumerable<JsonObject> Projects(string org) =>
            Folders(org, "project.json").Select(p =>
            {
                var project = Read(Path.Combine(p, "project.json"));
                return new JsonObject { ["id"] = Path.GetFileName(p), ["name"] = (string)project["name"], ["status"] = (string)project["status"] ?? "active" };
            });

        static IEnumerable<(string Folder, JsonObject Item)> TestSetups(string org) =>
            Folders(org, "project.json").SelectMany(p => Folders(p, "testsetup.json").Select(t => (t, new JsonObject
            {
                ["id"] = Path.GetFileName(t),
                ["project_id"] = Path.GetFileName(p),
                ["description"] = (string)Read(Path.Combine(t, "testsetup.json"))["description"],
            })));

        static IEnumerable<(JsonObject Item, List<string> Labels)> LabelSets(string org) =>
            TestSetups(org).SelectMany(t => Directory.EnumerateFiles(t.Folder, "*.json")
                .Where(f => Path.GetFileName(f) != "testsetup.json")
                .Order(StringComparer.Ordinal)
                .Select(f =>
                {
                    var set = Read(f);
                    var type = (string)set["type"] ?? "List";
                    var labels = type == "Sequential"
                        ? Sequence((string)set["start"], (string)set["stop"])
                        : set["labels"]?.AsArray().Select(l => (string)l).ToList() ?? new List<string>();
                    var item = new JsonObject
                    {
                        ["id"] = Path.GetFileNameWithoutExtension(f),
                        ["test_setup_id"] = (string)t.Item["id"],
                        ["type"] = type,
                        ["name"] = (string)set["name"] ?? Path.GetFileNameWithoutExtension(f),
                        ["count"] = labels.Count,
                    };
                    if (type == "Sequential")
                    {
                        item["start"] = (string)set["start"];
                        item["stop"] = (string)set["stop"];
                    }
                    return (item, labels);
                }));

        /// <summary>"A001", "A050" gives A001, A002, … A050: the text around the last run of digits must be the same
        /// at both ends; the digits count up (or down) and keep the start's width.</summary>
        static List<string> Sequence(string start, string stop)
        {
            var pattern = new Regex(@"^(.*?)(\d+)(\D*)$");
            var a = pattern.Match(start ?? string.Empty);
            var b = pattern.Match(stop ?? string.Empty);
            if (!a.Success || !b.Success || a.Groups[1].Value != b.Groups[1].Value || a.Groups[3].Value != b.Groups[3].Value)
                throw new InvalidDataException($"The sequence {start} to {stop} has no common number part.");
            long from = long.Parse(a.Groups[2].Value), to = long.Parse(b.Groups[2].Value), step = from <= to ? 1 : -1;
            var labels = new List<string>();
            for (var n = from; n != to + step; n += step)
                labels.Add(a.Groups[1].Value + n.ToString().PadLeft(a.Groups[2].Value.Length, '0') + a.Groups[3].Value);
            return labels;
        }

        static IEnumerable<string> Folders(string parent, string marker) =>
            Directory.Exists(parent)
                ? Directory.EnumerateDirectories(parent).Where(d => File.Exists(Path.Combine(d, marker))).Order(StringComparer.Ordinal)
                : Enumerable.Empty<string>();

        static JsonNode Read(string file) => JsonNode.Parse(File.ReadAllText(file));

        static StandInResponse Items(IEnumerable<object> items) => StandInResponse.Json(new { items = items.ToList() });

        static StandInResponse Unauthorized(string message = "Sign in first.") => StandInResponse.Error(401, "Unauthorized", message);

        static StandInResponse NotFound() => StandInResponse.Error(404, "Not Found", "No such resource.");
    }
}
