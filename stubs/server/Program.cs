// Stand-in for the company's CIS API server: answers the app's REST routes (under /api/) from
// cisdata.json, keeps what is posted in memory and writes each post as one line to the output. It
// also stands for the files host of AppSettings.CyrotorFilesUri, reached through http_proxy.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

CisStub.CisServer.Build(args).Run();

namespace CisStub
{
    public class CisServer
    {
        /// <summary>
        /// Settings (command line or environment): --urls (default http://127.0.0.1:2859),
        /// DataFile (default cisdata.json beside the program), FilesUri (default the app's
        /// CyrotorFilesUri), FilesFolder (uploads are written there instead of kept in memory).
        /// </summary>
        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:2859");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            var store = new CisStore(dataFile ?? builder.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "cisdata.json"),
                                     builder.Configuration["FilesFolder"]);
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            var api = app.MapGroup("/api");
            api.MapGet("CIS_Crewmembers/{crewid:int}", (int crewid) => Json(store.Crewmembers(crewid, 0)));
            api.MapGet("CIS_Crewmembers/Adjusted/{crewid:int}/{woID:int}", (int crewid, int woID) => Json(store.Crewmembers(crewid, woID)));
            api.MapGet("CIS_Sys/Crew/{crewid:int}", (int crewid) => Json(store.Crews(crewid)));
            api.MapGet("CIS_Services/CrewEligible/{crewid:int}", (int crewid) => Json(store.EligibleServices(crewid)));
            api.MapGet("CIS_Crewmembers/Equipment/{crewid:int}", (int crewid) => Json(store.CrewList(crewid, "Equipment", true)));
            api.MapGet("CIS_Equipment/CrewEligible/{crewid:int}", (int crewid) => Json(store.CrewList(crewid, "EligibleEquipment", false)));
            api.MapGet("CIS_Employees/CrewEligible/{crewid:int}", (int crewid) => Json(store.CrewList(crewid, "Employees", false)));
            api.MapGet("CIS_Materials/CrewEligible/{crewid:int}", (int crewid) => Json(store.CrewList(crewid, "Materials", false)));
            api.MapGet("CIS_Stops/CrewAssigned/{crewid:int}", (int crewid) => Json(store.ScheduledServices(crewid, DateTime.Today)));
            api.MapGet("CIS_Stops/ServiceMaterial/{svcVisitID:int}", (int svcVisitID) => Json(store.ServiceMaterial("SvcVisitID", svcVisitID)));
            api.MapGet("CIS_Stops/ServiceMaterial/Budget/{budgetID:int}", (int budgetID) => Json(store.ServiceMaterial("BudgetID", budgetID)));
            api.MapGet("CIS_Stops/ServiceEquipment/{svcVisitID:int}", (int svcVisitID) => Json(store.ServiceEquipment("SvcVisitID", svcVisitID)));
            api.MapGet("CIS_Stops/ServiceEquipment/Budget/{budgetID:int}", (int budgetID) => Json(store.ServiceEquipment("BudgetID", budgetID)));

            api.MapPost("CIS_Jr", async (HttpRequest request) =>
            {
                if (await ReadPost(request) is not JsonObject jr)
                    return Results.BadRequest("A job report (JSON object) was expected");
                return Json(store.SubmitJobReport(jr));
            });
            foreach (var route in new[] { "CIS_Jr/Service", "CIS_Jr/Timesheet", "CIS_Jr/Timeslip", "CIS_Jr/Material", "CIS_Jr/Equipment", "CIS_Sys/Log" })
            {
                api.MapPost(route, async (HttpRequest request) =>
                {
                    if (await ReadPost(request) is not JsonArray list)
                        return Results.BadRequest("A JSON list was expected");
                    store.AddPost(route, list);
                    return Json(new JsonObject { ["Count"] = list.Count });
                });
            }

            // The files host: with http_proxy pointing here, the request target is the absolute URI,
            // so the path is the files URI's path and Host is the files host's name.
            var filesUri = new Uri(builder.Configuration["FilesUri"] ?? "http://www.filehost.example/files/");
            app.MapPost(filesUri.AbsolutePath.TrimEnd('/') + "/{**name}", async (HttpRequest request, string name) =>
            {
                var fields = new JsonObject();
                var stored = new JsonArray();
                if (request.ContentType?.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) == true)
                {
                    var form = await request.ReadFormAsync();
                    foreach (var field in form)
                        fields[field.Key] = field.Value.ToString();
                    foreach (var file in form.Files)
                    {
                        using var content = new MemoryStream();
                        await file.CopyToAsync(content);
                        stored.Add(store.StoreFile(file.FileName, content.ToArray(), fields));
                    }
                }
                else
                {
                    using var content = new MemoryStream();
                    await request.Body.CopyToAsync(content);
                    if (content.Length > 0)
                        stored.Add(store.StoreFile(name, content.ToArray(), fields));
                }
                var answer = new JsonObject { ["Stored"] = stored, ["Fields"] = fields };
                Console.WriteLine($"POST {request.Scheme}://{request.Host}{request.Path} {answer.ToJsonString()}");
                if (stored.Count == 0)
                    return Results.BadRequest("No file was uploaded");
                return Json(answer);
            }).RequireHost(filesUri.Host);

            return app;
        }

        static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

        /// <summary>
        /// Reads a posted JSON body and writes it as one line to the output; null when it does not parse.
        /// </summary>
        static async Task<JsonNode> ReadPost(HttpRequest request)
        {
            string text = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
            JsonNode body;
            try
            {
                body = JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                Console.WriteLine($"POST {request.Path} (unreadable, {text.Length} chars)");
                return null;
            }
            Console.WriteLine($"POST {request.Path} {body?.ToJsonString()}");
            return body;
        }
    }

    /// <summary>
    /// The server's data (from the JSON file) and everything posted to it.
    /// </summary>
    public class CisStore
    {
        public const string StatusStandard = "Standard";
        public const string StatusAddition = "Addition";
        public const string StatusAccepted = "Accepted";

        static readonly string[] ScheduledServiceFields =
        {
            "WoID", "CrewID", "ContractID", "ContractCode", "JobTypeID", "JobType", "StopNo", "ServiceFor", "Instructions",
            "Reference", "StopDescription", "SiteID", "SiteDirections", "SiteNotes", "JobAddress", "SvcVisitID", "BudgetID",
            "VisitNo", "SvcCode", "GroupType", "Task", "ServiceInstructions", "BudgetHrs", "ServiceDescription"
        };

        readonly object _lock = new object();
        readonly JsonObject _data;
        readonly string _filesFolder;
        readonly Dictionary<(int CrewID, int StopID), int> _jrIDs = new();
        int _lastJrID = 70000;

        /// <summary>
        /// Every accepted post, in order: route and body.
        /// </summary>
        public List<(string Route, JsonNode Body)> Posts { get; } = new();

        /// <summary>
        /// Job reports by server JrID (the last one posted for each stop).
        /// </summary>
        public Dictionary<int, JsonObject> JobReports { get; } = new();

        /// <summary>
        /// Uploaded files: stored name, bytes (null when written to FilesFolder) and the form fields sent with them.
        /// </summary>
        public List<(string Name, byte[] Content, JsonObject Fields)> Files { get; } = new();

        public CisStore(string dataFile, string filesFolder)
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
            _data = JsonNode.Parse(File.ReadAllText(dataFile), documentOptions: options).AsObject();
            _filesFolder = filesFolder;
        }

        IEnumerable<JsonObject> AllCrews => _data["Crews"].AsArray().Select(c => c.AsObject());

        JsonObject Crew(int crewID) => AllCrews.FirstOrDefault(c => Int(c, "CrewID") == crewID);

        IEnumerable<JsonObject> Items(JsonObject owner, string key) =>
            (owner?[key] as JsonArray ?? new JsonArray()).Select(n => n.AsObject());

        static int Int(JsonNode node, string key) => node?[key] is JsonValue v && v.TryGetValue(out int i) ? i : 0;

        public JsonArray Crews(int crewID)
        {
            lock (_lock)
                return new JsonArray(AllCrews.Where(c => crewID == 0 || Int(c, "CrewID") == crewID)
                    .Select(c => (JsonNode)new JsonObject { ["CrewID"] = Int(c, "CrewID"), ["CrewName"] = c["CrewName"]?.DeepClone() }).ToArray());
        }

        /// <summary>
        /// The standard crew; with a work order, less the members absent from it and plus the
        /// employees added to it.
        /// </summary>
        public JsonArray Crewmembers(int crewID, int woID)
        {
            lock (_lock)
            {
                var crew = Crew(crewID);
                var list = new JsonArray();
                var adjustment = woID == 0 ? null : Items(crew, "Adjustments").FirstOrDefault(a => Int(a, "WoID") == woID);
                var absent = adjustment?["Absent"]?.AsArray().Select(n => (int)n).ToList() ?? new List<int>();
                var added = adjustment?["Added"]?.AsArray().Select(n => (int)n).ToList() ?? new List<int>();
                foreach (var member in Items(crew, "Members").Where(m => !absent.Contains(Int(m, "CrewMemberPxID"))))
                {
                    var cm = member.DeepClone().AsObject();
                    cm["CrewID"] = crewID;
                    cm["CrewName"] = crew["CrewName"]?.DeepClone();
                    cm["Status"] = StatusStandard;
                    list.Add(cm);
                }
                foreach (var employee in Items(crew, "Employees").Where(e => added.Contains(Int(e, "EmployeePxID"))))
                {
                    list.Add(new JsonObject
                    {
                        ["CrewMemberPxID"] = Int(employee, "EmployeePxID"),
                        ["CrewID"] = crewID,
                        ["CrewName"] = crew["CrewName"]?.DeepClone(),
                        ["EmployeeID"] = employee["EmployeeID"]?.DeepClone(),
                        ["Name"] = employee["Name"]?.DeepClone(),
                        ["CrewmemberTag"] = employee["EmployeeTag"]?.DeepClone(),
                        ["Status"] = StatusAddition
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// A list of the crew's as it is in the data; stampCrew sets each item's CrewID.
        /// </summary>
        public JsonArray CrewList(int crewID, string key, bool stampCrew)
        {
            lock (_lock)
            {
                var list = new JsonArray();
                foreach (var item in Items(Crew(crewID), key))
                {
                    var copy = item.DeepClone().AsObject();
                    if (stampCrew)
                        copy["CrewID"] = crewID;
                    list.Add(copy);
                }
                return list;
            }
        }

        public JsonArray EligibleServices(int crewID)
        {
            lock (_lock)
            {
                var list = new JsonArray();
                foreach (var service in Items(Crew(crewID), "Services"))
                {
                    var copy = service.DeepClone().AsObject();
                    copy.Remove("Scheduled");
                    copy.Remove("Material");
                    copy.Remove("Equipment");
                    copy["CrewID"] = crewID;
                    list.Add(copy);
                }
                return list;
            }
        }

        /// <summary>
        /// The crew's services scheduled for the day of the request (WorkDate), with the fields of the
        /// app's ScheduledService.
        /// </summary>
        public JsonArray ScheduledServices(int crewID, DateTime workDate)
        {
            lock (_lock)
            {
                var list = new JsonArray();
                foreach (var service in Items(Crew(crewID), "Services").Where(s => s["Scheduled"]?.GetValue<bool>() == true))
                {
                    var row = new JsonObject();
                    foreach (var field in ScheduledServiceFields)
                        row[field] = service[field]?.DeepClone();
                    row["CrewID"] = crewID;
                    row["WorkDate"] = workDate.ToString("yyyy-MM-ddT00:00:00");
                    list.Add(row);
                }
                return list;
            }
        }

        /// <summary>
        /// Material lines of every service whose idField (SvcVisitID or BudgetID) is id, described
        /// from the crew's material catalog.
        /// </summary>
        public JsonArray ServiceMaterial(string idField, int id)
        {
            lock (_lock)
            {
                var list = new JsonArray();
                foreach (var crew in AllCrews)
                    foreach (var service in Items(crew, "Services").Where(s => id != 0 && Int(s, idField) == id))
                        foreach (var line in Items(service, "Material"))
                        {
                            var row = ServiceLine(service);
                            row["CatalogItemID"] = Int(line, "CatalogItemID");
                            var material = Items(crew, "Materials").FirstOrDefault(m => Int(m, "CatalogItemID") == Int(line, "CatalogItemID"));
                            foreach (var field in new[] { "Item", "Description", "Units", "Size" })
                                row[field] = material?[field]?.DeepClone();
                            row["QtyBudgeted"] = line["QtyBudgeted"]?.DeepClone();
                            row["ItemDescription"] = material?["ItemDescription"]?.DeepClone();
                            list.Add(row);
                        }
                return list;
            }
        }

        /// <summary>
        /// Equipment lines of every service whose idField (SvcVisitID or BudgetID) is id. A line with a
        /// CeID is described from the crew's equipment; a line with CeID 0 names a cost code only.
        /// </summary>
        public JsonArray ServiceEquipment(string idField, int id)
        {
            lock (_lock)
            {
                var list = new JsonArray();
                foreach (var crew in AllCrews)
                    foreach (var service in Items(crew, "Services").Where(s => id != 0 && Int(s, idField) == id))
                        foreach (var line in Items(service, "Equipment"))
                        {
                            var row = ServiceLine(service);
                            var equipment = Items(crew, "Equipment").Concat(Items(crew, "EligibleEquipment"))
                                .FirstOrDefault(e => Int(line, "CeID") != 0 && Int(e, "CeID") == Int(line, "CeID"));
                            row["CeID"] = Int(line, "CeID");
                            row["CeCostCodeID"] = Int(equipment ?? line, "CeCostCodeID");
                            row["CeMeterTypeID"] = Int(equipment, "CeMeterTypeID");
                            row["ItemDescription"] = equipment?["ItemDescription"]?.DeepClone();
                            row["QtyBudgeted"] = line["QtyBudgeted"]?.DeepClone();
                            row["MeterStart"] = line["MeterStart"]?.DeepClone();
                            list.Add(row);
                        }
                return list;
            }
        }

        static JsonObject ServiceLine(JsonObject service) => new JsonObject
        {
            ["ContractID"] = Int(service, "ContractID"),
            ["WoID"] = Int(service, "WoID"),
            ["SvcVisitID"] = Int(service, "SvcVisitID"),
            ["BudgetID"] = Int(service, "BudgetID"),
            ["VisitNo"] = Int(service, "VisitNo")
        };

        /// <summary>
        /// Takes a job report: the server JrID of its crew's stop (a new one for a stop not seen
        /// before) and Accepted; JrID 0 and the reason in Status when it has no StopID.
        /// </summary>
        public JsonObject SubmitJobReport(JsonObject jr)
        {
            int stopID = Int(jr, "StopID");
            lock (_lock)
            {
                Posts.Add(("CIS_Jr", jr));
                if (stopID == 0)
                    return new JsonObject { ["JrID"] = 0, ["Status"] = "Refused: the job report has no StopID", ["StopID"] = 0 };
                var key = (Int(jr, "CrewID"), stopID);
                if (!_jrIDs.TryGetValue(key, out int jrID))
                    _jrIDs[key] = jrID = ++_lastJrID;
                JobReports[jrID] = jr;
                return new JsonObject { ["JrID"] = jrID, ["Status"] = StatusAccepted, ["StopID"] = stopID };
            }
        }

        public void AddPost(string route, JsonNode body)
        {
            lock (_lock)
                Posts.Add((route, body));
        }

        /// <summary>
        /// Keeps an uploaded file (in memory, or in FilesFolder when set) under a numbered name.
        /// </summary>
        public JsonObject StoreFile(string fileName, byte[] content, JsonObject fields)
        {
            lock (_lock)
            {
                string name = $"{Files.Count + 1:D4}-{(string.IsNullOrEmpty(Path.GetFileName(fileName)) ? "upload.bin" : Path.GetFileName(fileName))}";
                if (_filesFolder != null)
                {
                    Directory.CreateDirectory(_filesFolder);
                    File.WriteAllBytes(Path.Combine(_filesFolder, name), content);
                }
                Files.Add((name, _filesFolder == null ? content : null, fields));
                return new JsonObject { ["Name"] = name, ["Length"] = content.Length };
            }
        }
    }
}
