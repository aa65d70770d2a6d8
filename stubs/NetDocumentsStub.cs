// Stand-in for the NetDocuments REST API: sign-in, cabinets, lookup values, workspaces, folders,
// documents and search, kept in memory from the seed file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class Seed
    {
        public string ClientId, ClientSecret, Repository, PLCompanyId, PLSecurityKey;
        public List<string> RefreshTokens = new List<string>();
        public List<StubCabinet> Cabinets = new List<StubCabinet>();
        public List<StubLookup> Lookups = new List<StubLookup>();
        public List<StubItem> Workspaces = new List<StubItem>(), Folders = new List<StubItem>(), Documents = new List<StubItem>();
        public List<JObject> Matters = new List<JObject>();
        public List<string> Sql = new List<string>();
        [JsonIgnore] public HashSet<string> AccessTokens = new HashSet<string>();
        [JsonIgnore] public string BaseUrl;
        [JsonIgnore] public SqliteConnection Database;
    }

    public class StubAttribute
    {
        public int ID;
        public string Name;
        public int? Parent;
    }

    public class StubCabinet
    {
        public string Id;
        public List<StubAttribute> Attributes = new List<StubAttribute>();
        public int WorkspaceAttribute;
        public int? WorkspaceAttributeParent;
    }

    public class StubLookup
    {
        public int AttrNum;
        public string Key, Parent, Description, Type;
        public JToken Access;
    }

    public class StubItem
    {
        public string EnvId, Name, Cabinet, Folder, Content;
        public Dictionary<int, string> Profile = new Dictionary<int, string>();
    }

    public class NetDocumentsStub
    {
        private readonly Seed seed;
        private int nextId = 1;

        public NetDocumentsStub(Seed seed)
        {
            this.seed = seed;
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string route = request.HttpMethod + " " + string.Join("/", path.Take(2));

            if (route == "POST v1/OAuth")
            {
                SignIn(context);
                return;
            }
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !seed.AccessTokens.Contains(authorization.Substring(7)))
            {
                StandIns.Reply(context, 401, new { error = "invalid_token" });
                return;
            }

            switch (route)
            {
                case "GET v1/Cabinet":
                    StubCabinet cabinet = seed.Cabinets.FirstOrDefault(c => c.Id == path[2]);
                    if (cabinet == null)
                        StandIns.Reply(context, 404, new { error = "No such cabinet" });
                    else
                        StandIns.Reply(context, 200, new
                        {
                            cabinet.Attributes,
                            WorkspaceAttribute = cabinet.Attributes.First(a => a.ID == cabinet.WorkspaceAttribute),
                            WorkspaceAttributeParent = cabinet.Attributes.FirstOrDefault(a => a.ID == cabinet.WorkspaceAttributeParent)
                        });
                    break;
                case "GET v1/attributes":
                case "PUT v1/attributes":
                    Lookup(context, path);
                    break;
                case "GET v1/Workspace":
                    FindWorkspace(context, path);
                    break;
                case "POST v1/Workspace":
                    CreateWorkspace(context, Form(request));
                    break;
                case "PUT v1/Workspace":
                    Profile(context, seed.Workspaces, path[2]);
                    break;
                case "GET v1/Folder":
                case "PUT v1/Folder":
                    Profile(context, seed.Folders, path[2]);
                    break;
                case "POST v1/Document":
                    Upload(context);
                    break;
                case "GET v1/Document":
                case "PUT v1/Document":
                    Profile(context, seed.Documents, path[2]);
                    break;
                case "GET v1/Search":
                    Match match = Regex.Match(request.QueryString["q"] ?? "", @"^=(\d+)\((.*)\)$");
                    Func<StubItem, bool> found = i => i.Cabinet == path[2] && match.Success
                        && i.Profile.TryGetValue(int.Parse(match.Groups[1].Value), out string value) && value == match.Groups[2].Value;
                    StandIns.Reply(context, 200, new
                    {
                        folders = seed.Folders.Where(found).Select(Json),
                        documents = seed.Documents.Where(found).Select(Json)
                    });
                    break;
                default:
                    StandIns.Reply(context, 404, new { error = "No such call: " + route });
                    break;
            }
        }

        private void SignIn(HttpListenerContext context)
        {
            string[] basic = Encoding.UTF8.GetString(Convert.FromBase64String((context.Request.Headers["Authorization"] ?? "Basic ").Substring(6))).Split(new[] { ':' }, 2);
            string[] client = basic[0].Split('|');
            NameValueCollection form = Form(context.Request);
            string grant = form["grant_type"];

            if (basic.Length != 2 || client[0] != seed.ClientId || basic[1] != seed.ClientSecret)
                StandIns.Reply(context, 401, new { error = "invalid_client" });
            else if (grant == "client_credentials" && (client.Length != 2 || client[1] != seed.Repository))
                StandIns.Reply(context, 401, new { error = "invalid_client" });
            else if (grant == "refresh_token" && !seed.RefreshTokens.Contains(form["refresh_token"] ?? ""))
                StandIns.Reply(context, 400, new { error = "invalid_grant" });
            else if (grant != "client_credentials" && grant != "refresh_token")
                StandIns.Reply(context, 400, new { error = "unsupported_grant_type" });
            else
            {
                string token = Guid.NewGuid().ToString("N");
                seed.AccessTokens.Add(token);
                StandIns.Reply(context, 200, new { access_token = token, token_type = "bearer", expires_in = 3600 });
            }
        }

        // v1/attributes/{repository}/{attribute}[/{parent}]/{key}
        private void Lookup(HttpListenerContext context, string[] path)
        {
            if (path.Length < 5 || path[2] != seed.Repository)
            {
                StandIns.Reply(context, 404, new { error = "No such repository" });
                return;
            }
            int attrNum = int.Parse(path[3]);
            string parent = path.Length > 5 ? path[4] : null, key = path[path.Length - 1];
            StubLookup lookup = seed.Lookups.FirstOrDefault(l => l.AttrNum == attrNum && l.Parent == parent && l.Key == key);

            if (context.Request.HttpMethod == "PUT")
            {
                StubAttribute attr = seed.Cabinets.SelectMany(c => c.Attributes).FirstOrDefault(a => a.ID == attrNum);
                if (attr == null)
                {
                    StandIns.Reply(context, 404, new { error = "No such attribute" });
                    return;
                }
                if (attr.Parent != null && !seed.Lookups.Any(l => l.AttrNum == attr.Parent && l.Key == parent))
                {
                    StandIns.Reply(context, 400, new { error = "The parent value " + parent + " does not exist" });
                    return;
                }
                JObject body = JObject.Parse(StandIns.Body(context.Request));
                if (lookup == null)
                    seed.Lookups.Add(lookup = new StubLookup { AttrNum = attrNum, Parent = parent, Key = key });
                lookup.Description = (string)body["description"];
                lookup.Type = (string)body["type"];
                lookup.Access = body["access"];
            }

            if (lookup == null)
                StandIns.Reply(context, 404, new { error = "Not Found" });
            else
                StandIns.Reply(context, 200, new { key = lookup.Key, parent = lookup.Parent, description = lookup.Description, type = lookup.Type, access = lookup.Access });
        }

        // v1/Workspace/{cabinet}[/{parent}]/{key}/info
        private void FindWorkspace(HttpListenerContext context, string[] path)
        {
            StubCabinet cabinet = seed.Cabinets.FirstOrDefault(c => c.Id == path[2]);
            string parent = path.Length > 5 ? path[3] : null, key = path[path.Length - 2];
            StubItem workspace = cabinet == null ? null : seed.Workspaces.FirstOrDefault(w => w.Cabinet == cabinet.Id
                && w.Profile.TryGetValue(cabinet.WorkspaceAttribute, out string value) && value == key
                && (parent == null || (w.Profile.TryGetValue(cabinet.WorkspaceAttributeParent ?? 0, out value) && value == parent)));

            if (workspace == null)
                StandIns.Reply(context, 404, new { error = "Not Found" });
            else
                StandIns.Reply(context, 200, Json(workspace));
        }

        // application/x-www-form-urlencoded fields (System.Web is left out: under Mono it swaps the
        // configuration of the AppDomain it runs in).
        private static NameValueCollection Form(HttpListenerRequest request)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (string[] field in StandIns.Body(request).Split('&').Select(f => f.Split(new[] { '=' }, 2)))
                form[Uri.UnescapeDataString(field[0].Replace('+', ' '))] = field.Length > 1 ? Uri.UnescapeDataString(field[1].Replace('+', ' ')) : "";
            return form;
        }

        private void CreateWorkspace(HttpListenerContext context, NameValueCollection form)
        {
            StubCabinet cabinet = seed.Cabinets.FirstOrDefault(c => c.Id == form["cabinet"]);
            if (cabinet == null)
            {
                StandIns.Reply(context, 404, new { error = "No such cabinet" });
                return;
            }
            StubItem workspace = new StubItem { EnvId = NewId("workspace"), Cabinet = cabinet.Id };
            SetProfile(workspace, form["profile"]);
            if (!workspace.Profile.TryGetValue(cabinet.WorkspaceAttribute, out string key))
            {
                StandIns.Reply(context, 400, new { error = "The workspace attribute is missing" });
                return;
            }
            workspace.Profile.TryGetValue(cabinet.WorkspaceAttributeParent ?? 0, out string parent);
            StubLookup lookup = seed.Lookups.FirstOrDefault(l => l.AttrNum == cabinet.WorkspaceAttribute && l.Key == key && l.Parent == parent);
            workspace.Name = key + (string.IsNullOrEmpty(lookup?.Description) ? "" : " - " + lookup.Description);
            seed.Workspaces.Add(workspace);
            StandIns.Reply(context, 200, Json(workspace));
        }

        // The body is read whole and split on the boundary; Latin-1 keeps every byte as it was.
        private void Upload(HttpListenerContext context)
        {
            string boundary = "--" + context.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            Dictionary<string, string> fields = new Dictionary<string, string>();
            string fileName = null;
            string body;
            using (var reader = new System.IO.StreamReader(context.Request.InputStream, Encoding.GetEncoding(28591)))
                body = reader.ReadToEnd();
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                    continue;
                string headers = part.Substring(0, split);
                string name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
                Match file = Regex.Match(headers, "filename=\"([^\"]*)\"");
                if (file.Success)
                    fileName = file.Groups[1].Value;
                fields[name] = Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(part.Substring(split + 4, part.Length - split - 6)));
            }

            StubItem folder = seed.Folders.FirstOrDefault(f => fields.TryGetValue("destination", out string destination) && f.EnvId == destination);
            if (folder == null || fileName == null)
            {
                StandIns.Reply(context, 400, new { error = "A file and an existing destination folder are needed" });
                return;
            }
            StubItem document = new StubItem { EnvId = NewId("document"), Name = fileName, Cabinet = folder.Cabinet, Folder = folder.EnvId, Content = fields["file"] };
            fields.TryGetValue("profile", out string profile);
            SetProfile(document, profile);
            seed.Documents.Add(document);
            StandIns.Reply(context, 200, Json(document));
        }

        private void Profile(HttpListenerContext context, List<StubItem> items, string envId)
        {
            StubItem item = items.FirstOrDefault(i => i.EnvId == envId);
            if (item == null)
            {
                StandIns.Reply(context, 404, new { error = "Not Found" });
                return;
            }
            if (context.Request.HttpMethod == "PUT")
                SetProfile(item, JObject.Parse(StandIns.Body(context.Request))["customAttributes"]?.ToString());
            StandIns.Reply(context, 200, Json(item));
        }

        private static void SetProfile(StubItem item, string customAttributes)
        {
            foreach (JToken attr in JArray.Parse(customAttributes ?? "[]"))
                item.Profile[(int)attr["ID"]] = (string)attr["Value"];
        }

        private string NewId(string kind)
        {
            return kind + "-" + nextId++;
        }

        private object Json(StubItem item)
        {
            return new
            {
                ID = item.EnvId,
                StandardAttributes = new { EnvId = item.EnvId, item.Name, Url = seed.BaseUrl + "neWeb2/goid.aspx?id=" + item.EnvId, modified = DateTime.UtcNow.ToString("o") },
                CustomAttributes = item.Profile.Select(p => new { ID = p.Key, Value = p.Value })
            };
        }
    }
}
