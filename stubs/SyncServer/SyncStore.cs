// Stand-in for the sync server's database: one in-memory collection per entity kind, each row a
// JSON object kept by its Id as the app sent it, each change stamped with a rising version.
using System.Text.Json.Nodes;

namespace SyncServer
{
    public class SyncStore
    {
        // The lists of SyncItems, which the app reads back after a sync.
        static readonly string[] SyncKinds =
        {
            "Pipes", "MoldTally", "MoldTallyRepairs", "Shifts", "Users", "ProdSummaries", "DownTimeEvents",
            "RPTProcessingQCs", "MaterialReceiveds", "DeletedIds", "MaterialUsages", "Photos"
        };

        // DeletedId.Entity names the app's table; the rows live under these kinds.
        static readonly Dictionary<string, string> DeletedKinds = new Dictionary<string, string>
        {
            ["MoldTally"] = "MoldTally",
            ["Shift"] = "Shifts"
        };

        class Entry
        {
            public JsonObject Row;
            public long Version;
        }

        readonly object gate = new object();
        readonly Dictionary<string, Dictionary<string, Entry>> kinds = new Dictionary<string, Dictionary<string, Entry>>(StringComparer.OrdinalIgnoreCase);
        long version;

        public long Version
        {
            get { lock (gate) return version; }
        }

        // Loads a JSON object whose properties are kinds, each an array of rows.
        public void Load(JsonObject seed)
        {
            lock (gate)
            {
                foreach (var kind in seed)
                {
                    if (kind.Value is JsonArray rows)
                        foreach (var row in rows.OfType<JsonObject>())
                            PutLocked(kind.Key, row);
                }
            }
        }

        public long Put(string kind, JsonObject row)
        {
            lock (gate)
                return PutLocked(kind, row);
        }

        public JsonObject Find(string kind, string id)
        {
            lock (gate)
                return Rows(kind).TryGetValue(id ?? "", out var e) ? (JsonObject)e.Row.DeepClone() : null;
        }

        public JsonArray All(string kind)
        {
            lock (gate)
                return new JsonArray(Rows(kind).Values.Select(e => (JsonNode)e.Row.DeepClone()).ToArray());
        }

        // Stores what a tablet posted (a SendItems object) and answers SyncItems since its Ver.
        public JsonObject Post(JsonObject sendItems)
        {
            lock (gate)
            {
                long ver = Known(sendItems["Ver"]?.GetValue<long>() ?? 0);
                foreach (var kind in sendItems)
                {
                    if (kind.Value is JsonArray rows)
                        foreach (var row in rows.OfType<JsonObject>())
                            PutLocked(kind.Key, row);
                }
                if (sendItems["DeletedIds"] is JsonArray deleted)
                    foreach (var d in deleted.OfType<JsonObject>())
                    {
                        if (DeletedKinds.TryGetValue((string)d["Entity"] ?? "", out var kind))
                            Rows(kind).Remove((string)d["EntityId"] ?? "");
                    }
                return SinceLocked(ver);
            }
        }

        public JsonObject Since(long ver)
        {
            lock (gate)
                return SinceLocked(Known(ver));
        }

        // A tablet that synced with an earlier run of this server holds a version this run has not
        // reached: it gets everything.
        long Known(long ver)
        {
            return ver > version ? 0 : ver;
        }

        // Deletes a row and keeps a DeletedId for it, so the tablets drop it on their next sync.
        public void Delete(string kind, string entity, string id)
        {
            lock (gate)
            {
                Rows(kind).Remove(id);
                PutLocked("DeletedIds", new JsonObject
                {
                    ["Id"] = Guid.NewGuid().ToString(),
                    ["EntityId"] = id,
                    ["Entity"] = entity,
                    ["DeletedBy"] = "server",
                    ["DeletedOn"] = DateTimeOffset.Now.ToString("o"),
                    ["isDirty"] = false
                });
            }
        }

        JsonObject SinceLocked(long ver)
        {
            var items = new JsonObject { ["SyncVersion"] = version };
            foreach (var kind in SyncKinds)
                items[kind] = new JsonArray(Rows(kind).Values.Where(e => e.Version > ver).Select(e => (JsonNode)e.Row.DeepClone()).ToArray());
            return items;
        }

        long PutLocked(string kind, JsonObject row)
        {
            var id = (string)row["Id"];
            if (id == null)
                return version;
            Rows(kind)[id] = new Entry { Row = (JsonObject)row.DeepClone(), Version = ++version };
            return version;
        }

        Dictionary<string, Entry> Rows(string kind)
        {
            if (!kinds.TryGetValue(kind, out var rows))
                kinds[kind] = rows = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            return rows;
        }
    }
}
