// Stands in for the SmartCheck servers (checklist, identity, library, blueprint): their data.
// One JSON file per table in the data folder ({Table}.json, an array of rows), uploaded file
// contents under files/, settings.json. Files missing from the data folder are written from the embedded seed,
// so a test can place its own settings.json or table file in an empty folder and get the seed for the rest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SmartCheckServer
{
    public class DataStore
    {
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        private static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly Dictionary<string, string> KeyExceptions = new Dictionary<string, string>
        {
            ["DO_Profile_ChecklistServer"] = "ProfileUid", ["Users"] = "UserUid", ["Devices"] = "Device_Id", ["PasswordRecoveries"] = "RecoveryUid",
        };

        private readonly Dictionary<string, List<JsonObject>> tables = new Dictionary<string, List<JsonObject>>();
        private readonly object gate = new object();

        public string Folder { get; }
        public JsonObject Settings { get; }

        public DataStore(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            Seed();
            Settings = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "settings.json")), null, ReadOptions);
            foreach (var file in Directory.EnumerateFiles(folder, "*.json").Where(f => Path.GetFileName(f) != "settings.json"))
                tables[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(File.ReadAllText(file), null, ReadOptions).AsArray().Select(n => (JsonObject)n.DeepClone()).ToList();
        }

        public static string Key(string table) => KeyExceptions.TryGetValue(table, out var key) ? key : table.Substring(3) + "Uid";

        public static string Now() => DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);

        public static DateTime? Date(JsonNode node) =>
            node != null && DateTime.TryParse(node.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ? date : null;

        public static bool Bool(JsonNode node) => node != null && (node.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) || node.ToString() == "1");

        /// <summary>Copies of the rows of a table that pass the filter.</summary>
        public List<JsonObject> Select(string table, Func<JsonObject, bool> filter)
        {
            lock (gate) return Rows(table).Where(filter).Select(r => (JsonObject)r.DeepClone()).ToList();
        }

        public JsonObject Find(string table, string uid) => Select(table, r => Same(r[Key(table)], uid)).FirstOrDefault();

        /// <summary>Inserts or replaces rows by their key, stamps ChangedAt (and CreatedAt when missing); returns copies of the stored rows.</summary>
        public List<JsonObject> Upsert(string table, IEnumerable<JsonObject> rows)
        {
            lock (gate)
            {
                var list = Rows(table);
                var key = Key(table);
                var stored = new List<JsonObject>();
                foreach (var source in rows)
                {
                    var row = (JsonObject)source.DeepClone();
                    if (string.IsNullOrEmpty(row[key]?.ToString())) row[key] = Guid.NewGuid().ToString().ToUpperInvariant();
                    var now = Now();
                    row["ChangedAt"] = now;
                    var old = list.FirstOrDefault(r => Same(r[key], row[key].ToString()));
                    if (row["CreatedAt"] == null) row["CreatedAt"] = old?["CreatedAt"]?.DeepClone() ?? now;
                    if (row["Enabled"] == null) row["Enabled"] = true;
                    list.Remove(old);
                    list.Add(row);
                    stored.Add((JsonObject)row.DeepClone());
                }
                Save(table);
                return stored;
            }
        }

        /// <summary>Logical delete: Enabled=false and ChangedAt=now, so /del routes report it. Null when the row is unknown.</summary>
        public JsonObject Delete(string table, string uid)
        {
            lock (gate)
            {
                var row = Rows(table).FirstOrDefault(r => Same(r[Key(table)], uid));
                if (row == null) return null;
                row["Enabled"] = false;
                row["ChangedAt"] = Now();
                Save(table);
                return (JsonObject)row.DeepClone();
            }
        }

        /// <summary>Moves BinaryBase64 of a DO_Binary row into files/{uid}; sets BinaryUrl (relative) and BinarySha256.</summary>
        public void StoreContent(JsonObject binary)
        {
            var base64 = binary["BinaryBase64"]?.ToString();
            binary.Remove("BinaryBase64");
            binary.Remove("BinaryPath");
            if (string.IsNullOrEmpty(base64)) return;
            if (string.IsNullOrEmpty(binary["BinaryUid"]?.ToString())) binary["BinaryUid"] = Guid.NewGuid().ToString().ToUpperInvariant();
            var bytes = Convert.FromBase64String(base64);
            File.WriteAllBytes(ContentPath(binary["BinaryUid"].ToString()), bytes);
            binary["BinaryUrl"] = "/library/api/binary/file/" + binary["BinaryUid"];
            if (string.IsNullOrEmpty(binary["BinarySha256"]?.ToString())) binary["BinarySha256"] = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        }

        public string ContentPath(string uid) => Path.Combine(Folder, "files", Path.GetFileName(uid));

        public static string ToJson(JsonNode node) => node?.ToJsonString(WriteOptions) ?? "null";

        private List<JsonObject> Rows(string table)
        {
            if (!tables.TryGetValue(table, out var list)) tables[table] = list = new List<JsonObject>();
            return list;
        }

        private static bool Same(JsonNode node, string uid) => string.Equals(node?.ToString(), uid, StringComparison.OrdinalIgnoreCase);

        private void Save(string table) =>
            File.WriteAllText(Path.Combine(Folder, table + ".json"), new JsonArray(Rows(table).Select(r => (JsonNode)r.DeepClone()).ToArray()).ToJsonString(WriteOptions));

        /// <summary>Writes the missing files from the embedded seed (one file per server, each an object of tables); rows get the DOBase defaults.</summary>
        private void Seed()
        {
            var assembly = typeof(DataStore).Assembly;
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("Seed.")))
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(name));
                var seed = JsonNode.Parse(reader.ReadToEnd(), null, ReadOptions).AsObject();
                if (name == "Seed.settings.json")
                {
                    if (!File.Exists(Path.Combine(Folder, "settings.json"))) File.WriteAllText(Path.Combine(Folder, "settings.json"), seed.ToJsonString(WriteOptions));
                    continue;
                }
                foreach (var (table, rows) in seed)
                {
                    if (File.Exists(Path.Combine(Folder, table + ".json"))) continue;
                    foreach (JsonObject row in rows.AsArray())
                    {
                        if (row["Enabled"] == null) row["Enabled"] = true;
                        if (row["CreatedAt"] == null) row["CreatedAt"] = "2026-01-01T08:00:00.000";
                        if (row["ChangedAt"] == null) row["ChangedAt"] = row["CreatedAt"].ToString();
                        if (table.StartsWith("DO_") && row["Pending"] == null) row["Pending"] = false;
                        if (table == "DO_Binary") StoreContent(row);
                    }
                    File.WriteAllText(Path.Combine(Folder, table + ".json"), rows.ToJsonString(WriteOptions));
                }
            }
        }
    }
}
