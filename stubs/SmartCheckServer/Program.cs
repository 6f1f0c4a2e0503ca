// Stands in for the SmartCheck servers (checklist, identity, library, blueprint): one ASP.NET Core
// app serving each server under its own path word (/checklist, /identity, /library, /blueprint),
// as the app's ServerConfig_* classes and the weldeLix request pipeline call them.
// Bodies come on every verb (GET and DELETE too); every success answer carries the TokenJwt header;
// an unknown or expired token gets 200 {"Error":{...,"status":"401"}} (the weldeLix expired-JWT answer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace SmartCheckServer
{
    public static class Program
    {
        private static readonly (string Path, string Table)[] ChecklistTables =
        {
            ("profile", "DO_Profile_ChecklistServer"), ("status", "DO_Status"), ("score", "DO_Score"), ("operator_group", "DO_OperatorGroup"),
            ("unit_group", "DO_UnitGroup"), ("item_type", "DO_ItemType"), ("operator", "DO_Operator"), ("unit", "DO_Unit"),
            ("item_style", "DO_ItemStyle"), ("question_option", "DO_QuestionOption"), ("question_group", "DO_QuestionGroup"),
            ("question_group_option", "DO_QuestionGroupOption"), ("template", "DO_Template"), ("template_zone", "DO_TemplateZone"),
            ("template_binary", "DO_TemplateBinary"), ("template_item", "DO_TemplateItem"), ("template_header_item", "DO_TemplateHeaderItem"),
            ("item", "DO_Item"), ("item_binary", "DO_ItemBinary"), ("report", "DO_Report"), ("report_item", "DO_ReportItem"),
            ("report_header_item", "DO_ReportHeaderItem"), ("report_binary", "DO_ReportBinary"), ("report_item_binary", "DO_ReportItemBinary"),
        };
        private static readonly (string Part, string Table)[] ReportParts =
        {
            ("ReportHeaderItems", "DO_ReportHeaderItem"), ("ReportItems", "DO_ReportItem"), ("ReportItemBinarys", "DO_ReportItemBinary"), ("ReportBinarys", "DO_ReportBinary"),
        };

        /// <summary>Command line: [--data DIR] [--urls URL] (or env SMARTCHECK_SERVER_DATA). Without a data folder it uses a fresh copy of the seed in a temp folder.</summary>
        public static void Main(string[] args)
        {
            var rest = new List<string>();
            var data = Environment.GetEnvironmentVariable("SMARTCHECK_SERVER_DATA");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else rest.Add(args[i]);
            }
            var app = Build(rest.ToArray(), data, false);
            app.Run();
        }

        /// <summary>Starts the servers on <paramref name="url"/> (e.g. http://127.0.0.1:5080) with the data folder given (null: a temp copy of the seed). Dispose to stop.</summary>
        public static WebApplication Start(string url, string dataDir)
        {
            var app = Build(new[] { "--urls", url }, dataDir, true);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static WebApplication Build(string[] args, string dataDir, bool quiet)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (quiet) builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var store = new DataStore(string.IsNullOrEmpty(dataDir) ? Path.Combine(Path.GetTempPath(), "smartcheck-server-" + Guid.NewGuid().ToString("N")) : dataDir);
            new Servers(app, store).MapAll();
            app.Logger.LogInformation("SmartCheck servers stand-in, data folder {Folder}", store.Folder);
            return app;
        }

        private class ApiError : Exception
        {
            public int Status { get; }
            public string Code { get; }
            public ApiError(int status, string code, string detail) : base(detail) { Status = status; Code = code; }
        }

        private class Call
        {
            public HttpContext Http;
            public string Server;
            public JsonNode Body;
            public string Token;
            public JsonObject User;
            public string Str(string name) => (Body as JsonObject)?[name]?.ToString();
            public string Route(string name) => Http.Request.RouteValues[name]?.ToString();
        }

        private class Servers
        {
            private readonly WebApplication app;
            private readonly DataStore store;
            private readonly byte[] signingKey;
            private readonly HashSet<string> revoked = new HashSet<string>();

            /// <summary>The signing key is kept in the data folder, so tokens outlive a restart on the same data.</summary>
            public Servers(WebApplication app, DataStore store)
            {
                this.app = app; this.store = store;
                var keyFile = Path.Combine(store.Folder, "signing.key");
                if (!File.Exists(keyFile)) File.WriteAllBytes(keyFile, RandomNumberGenerator.GetBytes(32));
                signingKey = File.ReadAllBytes(keyFile);
            }

            public void MapAll()
            {
                foreach (var server in new[] { "checklist", "identity", "library", "blueprint" })
                {
                    Map("POST", server, "auth/login", false, Login);
                    Map("POST", server, "auth/logout", false, c => { lock (revoked) revoked.Add(c.Token ?? ""); return new JsonArray(); });
                }

                // Checklist server: master data, templates, reports and actions.
                foreach (var (path, table) in ChecklistTables) Resource("checklist", path, table, true);
                Map("DELETE", "checklist", "report_header_items/{uid}", true, c => Remove(c, "DO_ReportHeaderItem", c.Route("uid")));
                Map("GET", "checklist", "report/GetActionHeaders", true, c => Rows(c, "DO_Report", false, r => DataStore.Bool(r["IsAction"])));
                Map("GET", "checklist", "report/GetAllHeaders", true, c => Rows(c, "DO_Report", false, r => !DataStore.Bool(r["IsAction"])));
                Map("GET", "checklist", "report_item/GetActionItems", true, c => Rows(c, "DO_ReportItem", false, r => DataStore.Bool(r["IsAction"])));
                Map("POST", "checklist", "report/full", true, ReportFull);
                Map("GET", "checklist", "check", false, c => store.Settings["CheckVersion"]?.DeepClone() ?? new JsonArray());

                // Library server: binaries (photos, signatures, documents) and their contents.
                Resource("library", "binary", "DO_Binary", false);
                Map("POST", "library", "binary", true, c => Upsert(c, "DO_Binary"));
                Map("GET", "library", "binary/get", true, BinaryGet);
                Map("POST", "library", "binary/get", true, BinaryGet);
                Map("DELETE", "library", "binary/delete", true, c => Remove(c, "DO_Binary", c.Str("BinaryUid")));
                Map("GET", "library", "externalSharepoint/get", true, c => new JsonObject { ["OrganizationUid"] = store.Settings["ExternalSharepointOrganizationUid"]?.DeepClone() });
                app.MapGet("/library/api/binary/file/{uid}", (string uid) =>
                {
                    var binary = store.Find("DO_Binary", uid);
                    var path = store.ContentPath(uid);
                    if (binary == null || !DataStore.Bool(binary["Enabled"]) || !File.Exists(path)) return Results.NotFound();
                    return Results.File(path, ContentType(binary["BinaryExt"]?.ToString()), binary["BinaryName"] + "." + binary["BinaryExt"]);
                });

                // Blueprint server: zones (the user's zones only).
                Resource("blueprint", "zone", "DO_Zone", true);
                Map("GET", "blueprint", "zone_contract/del", true, c => Rows(c, "DO_Zone", true, null));

                // Identity server: password recovery, and the weldeLix library's own login and device registration.
                Map("POST", "identity", "send_password_recovery_mail", false, Recovery);
                Map("POST", "identity", "servicios/login", false, ServiciosLogin);
                Map("POST", "identity", "servicios/register", false, Register);
            }

            /// <summary>GET path (list), GET path/del (deleted since ChangedAt), DELETE path/{uid}, and POST path (insert or replace) when <paramref name="post"/>.</summary>
            private void Resource(string server, string path, string table, bool post)
            {
                Map("GET", server, path, true, c => Rows(c, table, false, null));
                Map("GET", server, path + "/del", true, c => Rows(c, table, true, null));
                Map("DELETE", server, path + "/{uid}", true, c => Remove(c, table, c.Route("uid")));
                if (post) Map("POST", server, path, true, c => Upsert(c, table));
            }

            private void Map(string method, string server, string path, bool auth, Func<Call, JsonNode> handler)
            {
                app.MapMethods($"/{server}/api/{path}", new[] { method }, async (HttpContext http) =>
                {
                    var call = new Call { Http = http, Server = server };
                    var header = http.Request.Headers.Authorization.ToString();
                    call.Token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
                    try
                    {
                        using (var reader = new StreamReader(http.Request.Body)) { var text = await reader.ReadToEndAsync(); call.Body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
                        if (auth && (call.User = CheckToken(call.Token, server)) == null)
                        {
                            await Write(http, 200, ErrorBody("TokenExpired", 401, "The token is expired or unknown", server));
                            return;
                        }
                        var result = handler(call);
                        http.Response.Headers["TokenJwt"] = call.Token ?? "";
                        await Write(http, 200, result);
                    }
                    catch (ApiError e) { await Write(http, e.Status, ErrorBody(e.Code, e.Status, e.Message, server)); }
                    catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
                    {
                        await Write(http, 400, ErrorBody("BadRequest", 400, e.Message, server));
                    }
                });
            }

            private static JsonObject ErrorBody(string code, int status, string detail, string server) => new JsonObject
            {
                ["Error"] = new JsonObject { ["error"] = code, ["title"] = status == 401 ? "Unauthorized" : status == 404 ? "Not Found" : "Bad Request", ["status"] = status.ToString(), ["detail"] = detail, ["Origin"] = server }
            };

            private static Task Write(HttpContext http, int status, JsonNode body)
            {
                http.Response.StatusCode = status;
                http.Response.ContentType = "application/json; charset=utf-8";
                return http.Response.WriteAsync(body?.ToJsonString() ?? "null");
            }

            /// <summary>Rows of a table: enabled ones (or, for /del, disabled ones), filtered by the body: ChangedAt (changed after it),
            /// StatusUids, and any other field given as a value or a list of values; rows with a ZoneUid only in the user's zones.</summary>
            private JsonArray Rows(Call c, string table, bool deleted, Func<JsonObject, bool> extra)
            {
                DateTime? since = null;
                var fields = new List<(string Field, HashSet<string> Values)>();
                if (c.Body is JsonObject body)
                {
                    foreach (var (key, value) in body)
                    {
                        if (key == "ChangedAt") since = DataStore.Date(value);
                        else if (key != "Enabled")
                            fields.Add((key == "StatusUids" ? "StatusUid" : key, new HashSet<string>(value is JsonArray list ? list.Select(v => v?.ToString()) : new[] { value?.ToString() }, StringComparer.OrdinalIgnoreCase)));
                    }
                }
                var zones = (c.User?["ZoneUids"] as JsonArray)?.Select(z => z.ToString()).ToHashSet(StringComparer.OrdinalIgnoreCase);
                var rows = store.Select(table, r => DataStore.Bool(r["Enabled"]) != deleted
                    && (since == null || DataStore.Date(r["ChangedAt"]) > since)
                    && fields.All(f => f.Values.Contains(r[f.Field]?.ToString()))
                    && (deleted || zones == null || !r.ContainsKey("ZoneUid") || zones.Contains(r["ZoneUid"]?.ToString() ?? ""))
                    && (extra == null || extra(r)));
                return new JsonArray(rows.Select(r => Out(c, r)).ToArray());
            }

            /// <summary>Absolute BinaryUrl for stored contents (relative in the store).</summary>
            private static JsonNode Out(Call c, JsonObject row)
            {
                var url = row["BinaryUrl"]?.ToString();
                if (url != null && url.StartsWith("/")) row["BinaryUrl"] = $"{c.Http.Request.Scheme}://{c.Http.Request.Host}{url}";
                return row;
            }

            private JsonNode Upsert(Call c, string table)
            {
                var rows = (c.Body is JsonArray list ? list.OfType<JsonObject>() : new[] { c.Body as JsonObject ?? throw new ApiError(400, "BadRequest", "A JSON object or array is expected") }).ToList();
                if (table == "DO_Binary") rows = rows.Select(r => { var copy = (JsonObject)r.DeepClone(); store.StoreContent(copy); return copy; }).ToList();
                return new JsonArray(store.Upsert(table, rows).Select(r => Out(c, r)).ToArray());
            }

            private JsonNode Remove(Call c, string table, string uid)
            {
                var row = store.Delete(table, uid ?? "") ?? throw new ApiError(404, "NotFound", $"{table} {uid} not found");
                return new JsonArray(Out(c, row));
            }

            /// <summary>POST /api/report/full: the report with its header items, items, item binaries and report binaries; answers [ReportCompleted].</summary>
            private JsonNode ReportFull(Call c)
            {
                if (c.Body is not JsonObject completed || string.IsNullOrEmpty(completed["ReportUid"]?.ToString()))
                    throw new ApiError(400, "BadRequest", "ReportUid is required");
                var report = (JsonObject)completed.DeepClone();
                foreach (var (part, _) in ReportParts) report.Remove(part);
                var result = store.Upsert("DO_Report", new[] { report })[0];
                foreach (var (part, table) in ReportParts)
                {
                    var rows = (completed[part] as JsonArray)?.OfType<JsonObject>().GroupBy(r => r[DataStore.Key(table)]?.ToString() ?? Guid.NewGuid().ToString()).Select(g => g.Last()).ToList();
                    result[part] = new JsonArray(store.Upsert(table, rows ?? new List<JsonObject>()).ToArray<JsonNode>());
                }
                return new JsonArray(result);
            }

            /// <summary>GET with a bare JSON string (one BinaryUid) or POST with {"Enabled","BinaryUid":[...]}.</summary>
            private JsonNode BinaryGet(Call c)
            {
                if (c.Body is JsonValue uid) c.Body = new JsonObject { ["BinaryUid"] = uid.ToString() };
                return Rows(c, "DO_Binary", false, null);
            }

            private static string ContentType(string ext) => ext?.Trim('.').ToLowerInvariant() switch
            {
                "png" => "image/png", "jpg" or "jpeg" => "image/jpeg", "pdf" => "application/pdf", "txt" => "text/plain", _ => "application/octet-stream",
            };

            // ---- identity: users, tokens, recovery, weldeLix login/registration ----

            private JsonObject Authenticate(string alias, string password)
            {
                var user = store.Select("Users", r => DataStore.Bool(r["Enabled"]) && string.Equals(r["UserAlias"]?.ToString(), alias?.Trim(), StringComparison.OrdinalIgnoreCase)).FirstOrDefault()
                    ?? throw new ApiError(401, "UserNotFound", "User not found");
                if (user["Password"]?.ToString() != password) throw new ApiError(401, "PasswordIncorrect", "Password incorrect");
                return user;
            }

            /// <summary>POST /api/auth/login {"UserAlias","Password"}: [DO_UserAuthServicios_Mod] and a token for this server.</summary>
            private JsonNode Login(Call c)
            {
                var user = Authenticate(c.Str("UserAlias"), c.Str("Password"));
                c.Token = Issue(user["UserUid"].ToString(), c.Server);
                var answer = new JsonObject();
                foreach (var name in new[] { "UserUid", "UserName", "UserSurname", "UserAlias", "UserMail", "OrganizationUid", "Services" })
                    answer[name] = user[name]?.DeepClone();
                return new JsonArray(answer);
            }

            /// <summary>weldeLix LoginConfigServicios: LoginServiciosSendPackage (user_code, user_password, product_*) or LoginSendPackage (user_uid, password); answers DO_UserAuthServicios.</summary>
            private JsonNode ServiciosLogin(Call c)
            {
                var user = Authenticate(c.Str("user_code") ?? c.Str("user_uid"), c.Str("user_password") ?? c.Str("password"));
                c.Token = Issue(user["UserUid"].ToString(), c.Server);
                var checklist = user["Services"]?["Checklist"];
                var profiles = (checklist?["Profiles"] as JsonArray ?? new JsonArray()).Select(p => store.Find("DO_Profile_ChecklistServer", p.ToString())).Where(p => p != null)
                    .Select(p => (JsonNode)new JsonObject
                    {
                        ["module_profile_uid"] = p["ProfileUid"]?.DeepClone(), ["profile_name"] = p["ProfileName"]?.DeepClone(), ["profile_description"] = p["ProfileDescription"]?.DeepClone(),
                        ["module_profile_code"] = p["ProfileName"]?.DeepClone(), ["module_uid"] = checklist?["ServiceUid"]?.DeepClone(),
                    });
                return new JsonObject
                {
                    ["user_uid"] = user["UserUid"]?.DeepClone(), ["user_name"] = user["UserName"]?.DeepClone(), ["user_surname"] = user["UserSurname"]?.DeepClone(),
                    ["user_email"] = user["UserMail"]?.DeepClone(), ["user_description"] = user["UserDescription"]?.DeepClone(), ["user_code"] = user["UserAlias"]?.DeepClone(),
                    ["organization_uid"] = user["OrganizationUid"]?.DeepClone(), ["profiles_data"] = new JsonArray(profiles.ToArray()),
                    ["organization_name"] = user["OrganizationName"]?.DeepClone(), ["organization_description"] = user["OrganizationDescription"]?.DeepClone(),
                    ["organization_code"] = user["OrganizationCode"]?.DeepClone(), ["Ottoken"] = c.Token,
                };
            }

            /// <summary>weldeLix RegistrationManager: RegistrationPackage (Device_*) → RegistrationResponse {ApiToken, Enabled}; the device is kept.</summary>
            private JsonNode Register(Call c)
            {
                var device = c.Body as JsonObject ?? throw new ApiError(400, "BadRequest", "A RegistrationPackage is expected");
                device = (JsonObject)device.DeepClone();
                device["ApiToken"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
                var stored = store.Upsert("Devices", new[] { device })[0];
                return new JsonObject { ["ApiToken"] = stored["ApiToken"]?.DeepClone(), ["Enabled"] = true };
            }

            /// <summary>POST /api/send_password_recovery_mail {"UserMail"}: ["Email sent to …"] for a known mail (the request is kept), 404 otherwise.</summary>
            private JsonNode Recovery(Call c)
            {
                var mail = c.Str("UserMail")?.Trim();
                var user = store.Select("Users", r => DataStore.Bool(r["Enabled"]) && string.Equals(r["UserMail"]?.ToString(), mail, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()
                    ?? throw new ApiError(404, "UserNotFound", "User not found");
                store.Upsert("PasswordRecoveries", new[] { new JsonObject { ["UserUid"] = user["UserUid"]?.DeepClone(), ["UserMail"] = mail } });
                return new JsonArray("Email sent to " + mail);
            }

            /// <summary>An HS256 JWT for one server (aud), valid Settings.TokenMinutes (default 480).</summary>
            private string Issue(string userUid, string server)
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var minutes = store.Settings["TokenMinutes"]?.GetValue<double>() ?? 480;
                var payload = new JsonObject { ["sub"] = userUid, ["aud"] = server, ["iat"] = now, ["exp"] = now + (long)(minutes * 60), ["jti"] = Guid.NewGuid().ToString() };
                var signed = Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64Url(payload.ToJsonString());
                return signed + "." + System.Buffers.Text.Base64Url.EncodeToString(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(signed)));
            }

            /// <summary>The user of a valid token of this server; null for a missing, unknown, revoked or expired one.</summary>
            private JsonObject CheckToken(string token, string server)
            {
                var parts = token?.Split('.');
                if (parts == null || parts.Length != 3) return null;
                lock (revoked) if (revoked.Contains(token)) return null;
                try
                {
                    var signature = HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
                    if (!CryptographicOperations.FixedTimeEquals(signature, System.Buffers.Text.Base64Url.DecodeFromChars(parts[2]))) return null;
                    var payload = JsonNode.Parse(System.Buffers.Text.Base64Url.DecodeFromChars(parts[1]));
                    if (payload["aud"]?.ToString() != server || payload["exp"].GetValue<long>() <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
                    var user = store.Find("Users", payload["sub"]?.ToString());
                    return user != null && DataStore.Bool(user["Enabled"]) ? user : null;
                }
                catch (FormatException) { return null; }
            }

            private static string Base64Url(string text) => System.Buffers.Text.Base64Url.EncodeToString(Encoding.UTF8.GetBytes(text));
        }
    }
}
