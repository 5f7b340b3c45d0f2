// Stand-in for the sync server: the /sync/... endpoints that the app's DataConnection calls and
// the hub /hubs/sync, over an in-memory store seeded from seed.json.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SyncServer
{
    public static class SyncServerApp
    {
        // GET lists: route name and the kind of rows it answers.
        static readonly Dictionary<string, string> Lists = new Dictionary<string, string>
        {
            ["getjobcards"] = "Jobcards",
            ["getjobcardlineitems"] = "JobcardLineItems",
            ["GetJobCardLineItemMaterials"] = "JobCardLineItemMaterials",
            ["getjobcardlabors"] = "JobCardLabors",
            ["getproductionlabors"] = "ProdSummaryLaborUsages",
            ["GetSystemVariables"] = "SystemVariables",
            ["GetStatusOfPipes"] = "StatusOfPipes",
            ["GetStatusOfRepairs"] = "StatusOfRepairs",
            ["GetManifestJoints"] = "Pipes",
            ["GetShifts"] = "Shifts",
            ["GetInboundLineItems"] = "MoldTally"
        };

        // args as for any ASP.NET Core app (e.g. "--urls", "http://127.0.0.1:0"); seedPath defaults
        // to the seed.json beside the built server.
        public static WebApplication Build(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            builder.Services.AddSignalR();
            var store = new SyncStore();
            var seed = File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            store.Load((JsonObject)JsonNode.Parse(seed, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }));
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            app.MapGet("/", () => Results.Content("<html><head><title>Sync server stand-in</title></head><body><h1>Molding module sync server (stand-in)</h1><p>Endpoints under /sync/, hub at /hubs/sync.</p></body></html>", "text/html"));
            foreach (var list in Lists)
                app.MapGet("/sync/" + list.Key, () => Json(store.All(list.Value)));

            app.MapPost("/sync/GetSyncAfterPost", (JsonObject sendItems) => Json(store.Post(sendItems)));
            app.MapGet("/sync/GetSync", (long? ver) => Json(store.Since(ver ?? 0)));
            app.MapPost("/sync/SavePhotos", (JsonArray photos) =>
            {
                var ids = new JsonArray();
                foreach (var photo in photos.OfType<JsonObject>())
                {
                    // The bytes are not kept: nothing here serves them again.
                    photo.Remove("Data");
                    photo["isDirty"] = false;
                    store.Put("Photos", photo);
                    ids.Add((string)photo["Id"]);
                }
                return Json(ids);
            });
            app.MapPost("/sync/SaveShifts", (JsonArray shifts) =>
            {
                foreach (var shift in shifts.OfType<JsonObject>())
                    store.Put("Shifts", shift);
                return Json(new JsonArray());
            });
            app.MapGet("/sync/EndShift/{id}", (string id) =>
            {
                var shift = store.Find("Shifts", id);
                if (shift != null)
                {
                    shift["isActive"] = false;
                    store.Put("Shifts", shift);
                }
                return Json(JsonValue.Create(shift != null));
            });
            app.MapGet("/sync/EndQC/{id}", (string id) =>
            {
                // RPTProcessingQC has no field for it, so the end is kept as a row of its own.
                store.Put("EndedQCs", new JsonObject { ["Id"] = id, ["EndedOn"] = DateTimeOffset.Now.ToString("o") });
                return Json(JsonValue.Create(true));
            });
            app.MapPost("/sync/DeleteMold/{id}", (string id) =>
            {
                store.Delete("MoldTally", "MoldTally", id);
                return Json(JsonValue.Create(true));
            });
            app.MapPost("/sync/Login", (JsonObject body) =>
            {
                var pin = ((string)body["pin"] ?? "").Trim();
                var known = pin != "" && store.All("Users").OfType<JsonObject>().Any(u => (string)u["Pin"] == pin);
                return Json(JsonValue.Create(known ? "" : "User not found"));
            });
            app.MapGet("/sync/GetProdCard/{id}", (string id, string friendlyName) =>
                Results.File(PdfCard.Write(friendlyName ?? "Production Card", store.Find("Shifts", id), "No shift " + id), "application/pdf"));
            app.MapGet("/sync/GetRPTCard/{id}", (string id, string friendlyName) =>
                Results.File(PdfCard.Write(friendlyName ?? "QC Report", store.Find("RPTProcessingQCs", id), "No report " + id), "application/pdf"));
            app.MapHub<SyncHub>("/hubs/sync");
            return app;
        }

        static IResult Json(JsonNode node)
        {
            return Results.Content(node.ToJsonString(), "application/json");
        }
    }
}
