// A stand-in for the app's REST backend, which is not part of the project. It is written from the
// client's calls (RestService.cs, CustomCommands.cs, Db*.cs, Network.cs) and is not the real
// service: it listens on loopback only (http://127.0.0.1:5080 unless --urls says otherwise), keeps
// its data in memory, records the mail it would send instead of sending it, and always refuses
// licence look-ups.
//
// Routes (base /api):
//   GET    /api/{resource}              all rows            POST /api/{resource}  insert, new id
//   GET    /api/{resource}/{a}/{b}      category query      PUT  /api/{resource}  update by body id (id 0: insert)
//   DELETE /api/{resource}/{id}         delete by id
//   POST   /api/Member (id -1)          duplicate search    POST /api/ApiCommand?...  commands
//   GET    /api/ping                    the caller's address as text
//   GET    /api/_mail                   mail recorded as sent
//   GET    /api/_mail/confirm/{token}   the link in a mail (?password=... for a password reset)
//   GET/PUT /api/_settings              server settings (latestAppVersion; default THS_LATEST_APP_VERSION)
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var store = new Store();

// Loopback callers only.
app.Use(async (context, next) =>
{
    if (context.Connection.RemoteIpAddress != null && !IPAddress.IsLoopback(context.Connection.RemoteIpAddress))
    {
        context.Response.StatusCode = 403;
        return;
    }
    await next();
});

app.Map("/api/{**rest}", async (HttpContext context) =>
{
    var path = context.Request.Path.Value ?? "";
    var segments = path.Substring("/api/".Length).Split('/');
    if (segments.Length == 2 && segments[1] == "")
        segments = new[] { segments[0] };
    var resource = segments[0];
    var method = context.Request.Method;
    JsonNode body = null;
    if (method == "POST" || method == "PUT")
    {
        var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
        try { body = JsonNode.Parse(text); } catch (JsonException) { }
    }
    var apiBase = $"{context.Request.Scheme}://{context.Request.Host}/api";

    lock (store)
    {
        if (resource == "ping" && method == "GET")
        {
            var address = context.Connection.RemoteIpAddress;
            return Results.Text((address != null && address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address)?.ToString() ?? "");
        }
        if (resource == "_mail")
            return Mail(store, method, segments, context.Request.Query["password"]);
        if (resource == "_settings")
        {
            if (body is JsonObject newSettings && (method == "PUT" || method == "POST"))
            {
                foreach (var setting in newSettings)
                    store.Settings[setting.Key] = setting.Value?.DeepClone();
            }
            return Json(store.Settings);
        }

        switch (method)
        {
            case "GET" when segments.Length == 1:
                return Json(store.Rows(resource));
            case "GET" when segments.Length == 3:
                return Json(Query(store, resource, segments[1], segments[2]).ToList());
            case "POST" when body is JsonObject command && resource == "ApiCommand":
                return Json(Command(store, command, apiBase));
            case "POST" when body is JsonObject probe && resource == "Member" && IntField(probe, "id") == -1:
                var match = SearchMember(store, probe);
                return match == null ? Results.NotFound() : Json(match);
            case "POST" when body is JsonObject item:
                return Json(store.Insert(resource, item));
            case "PUT" when body is JsonObject update:
                if (IntField(update, "id") == 0)
                    return Json(store.Insert(resource, update));
                var rows = store.Rows(resource);
                var index = rows.FindIndex(row => IntField(row, "id") == IntField(update, "id"));
                if (index < 0)
                    return Results.NotFound();
                rows[index] = update;
                return Json(update);
            case "DELETE" when segments.Length == 2 && int.TryParse(segments[1], out var deleteId):
                if (store.Rows(resource).RemoveAll(row => IntField(row, "id") == deleteId) == 0)
                    return Results.NotFound();
                return Results.Ok();
        }
        return Results.BadRequest();
    }
});

app.Run();

// Category queries as the Db* classes call them ({1}/{2} of CONSTANT.RestUrlWithCategoryAndId); no match gives [].
static IEnumerable<JsonObject> Query(Store store, string resource, string category, string id)
{
    var rows = store.Rows(resource);
    int.TryParse(category, out var categoryNumber);
    int.TryParse(id, out var idNumber);
    var now = DateTimeOffset.Now;
    switch (resource)
    {
        case "Member" when category == "memberId":
            return rows.Where(row => IntField(row, "memberId") == idNumber);
        case "Member" when id == "12":
            return rows.Where(row => string.Equals(TextField(row, "email").Trim(), category.Trim(), StringComparison.OrdinalIgnoreCase) && category.Trim() != "");
        case "WinLicense":
            // Licence answers always refuse: no key or setting passes them.
            return Enumerable.Empty<JsonObject>();
        case "Message" when categoryNumber == 11:
            // Broadcasts for everyone, and private messages to this member; unexpired only. A message
            // this member's EventLog marks as seen ({message guid}:{member id}, as HomePage logs a
            // shown broadcast) is left out, as the new-version check does with its notice.
            return rows.Where(row => (new[] { 11, 12, 31 }.Contains(IntField(row, "messageType")) && IntField(row, "memberIdTo") == 0
                                      || IntField(row, "memberIdTo") == idNumber && !IsRequest(IntField(row, "messageType")))
                                     && DateField(row, "expiresAt") > now && !BoolField(row, "isDeleted")
                                     && !store.Rows("EventLog").Any(log => TextField(log, "eventId") == $"{TextField(row, "messageGuid")}:{idNumber}"));
        case "Message" when categoryNumber == 999:
            return rows.Where(row => IsRequest(IntField(row, "messageType")) && (idNumber == 0 || IntField(row, "memberIdFrom") == idNumber));
        case "ReportedSymptom" when categoryNumber == 21:
            return rows.Where(row => IntField(row, "healthCenterId") == idNumber);
        case "ReportedSymptom" when categoryNumber == 10 || categoryNumber == 51:
            // Reports carry only the member id's MD5 hash (lower-case hex of its digits).
            var hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(idNumber.ToString())));
            return rows.Where(row => string.Equals(TextField(row, "anonymizedId"), hash, StringComparison.OrdinalIgnoreCase)
                                     && (categoryNumber == 10 || !BoolField(row, "isAssessed")));
        case "AssessmentNote" when category == "guid":
            return rows.Where(row => TextField(row, "assessmentGuid") == id);
        case "AssessmentNote" when categoryNumber == 10:
            return rows.Where(row => IntField(row, "subjectId") == idNumber);
        case "HealthCenter" when categoryNumber == 21:
            return rows.Where(row => IntField(row, "centerId") == idNumber);
    }
    return Enumerable.Empty<JsonObject>();
}

static bool IsRequest(int messageType) => messageType >= 100 && messageType <= 998;

// The duplicate check's score of one stored member against "dob;first;second;gender;city;district"
// and a health centre: 0 to 100.
static int Score(JsonObject member, string[] details, int healthCenterId)
{
    string Detail(int index) => index < details.Length ? details[index].Trim() : "";
    bool Same(string field, int index) => Detail(index) != "" && string.Equals(TextField(member, field).Trim(), Detail(index), StringComparison.OrdinalIgnoreCase);
    return (Same("dateOfBirth", 0) ? 30 : 0) + (Same("firstName", 1) ? 20 : 0) + (Same("secondName", 2) ? 20 : 0)
         + (Same("gender", 3) ? 10 : 0) + (Same("cityOrTown", 4) ? 5 : 0) + (Same("district", 5) ? 5 : 0)
         + (healthCenterId != 0 && IntField(member, "healthCenterId") == healthCenterId ? 10 : 0);
}

static (JsonObject member, int score) BestMatch(Store store, string[] details, int healthCenterId)
{
    return store.Rows("Member").Select(member => (member, Score(member, details, healthCenterId)))
        .OrderByDescending(candidate => candidate.Item2).FirstOrDefault();
}

// POST Member with id -1: the member the duplicate check pointed at (its member id comes back in
// comments), when it still matches the posted details; else the best match of 90 or more.
static JsonObject SearchMember(Store store, JsonObject probe)
{
    var details = new[] { "dateOfBirth", "firstName", "secondName", "gender", "cityOrTown", "district" }.Select(key => TextField(probe, key)).ToArray();
    var healthCenterId = IntField(probe, "healthCenterId");
    if (int.TryParse(TextField(probe, "comments"), out var memberId))
    {
        var named = store.Rows("Member").FirstOrDefault(member => IntField(member, "memberId") == memberId);
        if (named != null && Score(named, details, healthCenterId) >= 90)
            return named;
    }
    var best = BestMatch(store, details, healthCenterId);
    return best.score >= 90 ? best.member : null;
}

static JsonObject Command(Store store, JsonObject command, string apiBase)
{
    var name = TextField(command, "commandName");
    var sourceId = IntField(command, "sourceId");
    var reply = (JsonObject)command.DeepClone();
    bool ok = false;
    int returnInteger = 0;
    string returnString = "", status = "";
    var member = store.Rows("Member").FirstOrDefault(row => IntField(row, "memberId") == sourceId);

    switch (name)
    {
        case "CheckIfMemberIdExists":
            ok = member != null;
            break;
        case "CheckForWindowsLicense":
            // Licence answers always refuse: no key or setting passes them.
            status = "No licence is held for this device.";
            break;
        case "CheckForPendingSupportRequests":
            ok = true;
            returnInteger = store.Rows("Message").Count(row => IntField(row, "memberIdFrom") == sourceId && IntField(row, "messageType") == IntField(command, "integerValue"));
            status = member == null ? "" : string.Join(" ", new[] { "title", "firstName", "secondName", "lastName" }
                .Select(key => TextField(member, key).Trim()).Where(part => part != ""));
            break;
        case "CheckIfDuplicateExists":
            ok = true;
            var best = BestMatch(store, TextField(command, "commandParam").Split(';'), IntField(command, "integerValue"));
            returnInteger = best.member == null ? 0 : best.score;
            returnString = best.member == null ? "" : IntField(best.member, "memberId").ToString();
            break;
        case "CheckForNewAppVersion":
            var latest = store.Settings["latestAppVersion"]?.ToString() ?? Environment.GetEnvironmentVariable("THS_LATEST_APP_VERSION") ?? "";
            var current = TextField(command, "commandParam");
            var newer = Version.TryParse(latest, out var latestVersion) && Version.TryParse(current, out var currentVersion) ? latestVersion > currentVersion : latest != "" && latest != current;
            var noticeId = $"AppVersion-{latest}";
            // "yes": notify whatever the member has seen; else only while no EventLog shows this notice was viewed.
            var seen = store.Rows("EventLog").Any(log => TextField(log, "eventId") == $"{noticeId}:{sourceId}");
            ok = newer && (TextField(command, "stringValue") == "yes" || !seen);
            if (ok)
            {
                returnString = $"A new version {latest} of the app is available (this is {current}). Please update the app.";
                reply["stringValue"] = "New app version";
                reply["commandParam"] = noticeId;
            }
            break;
        case "MessageEmailVerification":
        case "MessagePasswordReset":
            var to = TextField(command, "stringValue").Trim();
            ok = member != null && to != ""
                 && (name == "MessageEmailVerification" || string.Equals(TextField(member, "email").Trim(), to, StringComparison.OrdinalIgnoreCase));
            if (ok)
            {
                var token = Guid.NewGuid().ToString("N");
                var link = $"{apiBase}/_mail/confirm/{token}";
                var isReset = name == "MessagePasswordReset";
                store.Mail.Add(new JsonObject
                {
                    ["id"] = store.Mail.Count + 1,
                    ["kind"] = name,
                    ["to"] = to,
                    ["memberId"] = sourceId,
                    ["toName"] = TextField(command, "commandParam"),
                    ["lang"] = TextField(command, "commandLang"),
                    ["subject"] = isReset ? "Password reset" : "E-mail address verification",
                    ["body"] = isReset ? $"Dear {TextField(command, "commandParam")}, open {link}?password=<new password> to set a new password."
                                       : $"Dear {TextField(command, "commandParam")}, open {link} to verify this e-mail address.",
                    ["link"] = link,
                    ["token"] = token,
                    ["sentAt"] = DateTimeOffset.Now,
                    ["isDone"] = false,
                });
                status = $"Mail sent to {to}.";
            }
            break;
        default:
            status = $"Unknown command '{name}'.";
            break;
    }
    reply["commandName"] = name;
    reply["isSuccess"] = ok;
    reply["returnInteger"] = returnInteger;
    reply["returnString"] = returnString;
    reply["statusInfo"] = status;
    return reply;
}

// Mail recorded as sent, and the action behind a mail's link.
static IResult Mail(Store store, string method, string[] segments, string password)
{
    if (segments.Length == 1 && method == "GET")
        return Json(store.Mail);
    if (segments.Length == 3 && segments[1] == "confirm" && method == "GET")
    {
        var mail = store.Mail.FirstOrDefault(sent => TextField(sent, "token") == segments[2] && !BoolField(sent, "isDone"));
        var member = mail == null ? null : store.Rows("Member").FirstOrDefault(row => IntField(row, "memberId") == IntField(mail, "memberId"));
        if (member == null)
            return Results.NotFound("This link is not valid.");
        if (TextField(mail, "kind") == "MessageEmailVerification")
        {
            if (!string.Equals(TextField(member, "email").Trim(), TextField(mail, "to"), StringComparison.OrdinalIgnoreCase))
                return Results.Conflict("The member's e-mail address has changed since this mail was sent.");
            member["isEmailVerified"] = true;
        }
        else
        {
            if (string.IsNullOrEmpty(password))
                return Results.BadRequest("A new password is needed: add ?password=...");
            member["hashedPassword"] = BCrypt.Net.BCrypt.HashPassword(password);
            member["passwordUpdatedAt"] = DateTimeOffset.Now;
        }
        member["updatedAt"] = DateTimeOffset.Now;
        mail["isDone"] = true;
        return Results.Text("Done.");
    }
    return Results.BadRequest();
}

static IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, Store.Options), "application/json; charset=utf-8");

// Field readers: the server reads only the fields it needs and stores the rest unchanged.
static int IntField(JsonObject row, string key)
{
    if (row[key] is not JsonValue value)
        return 0;
    if (value.TryGetValue<int>(out var number))
        return number;
    if (value.TryGetValue<double>(out var real))
        return (int)real;
    return value.TryGetValue<string>(out var text) && int.TryParse(text, out number) ? number : 0;
}

static string TextField(JsonObject row, string key) => row[key] is JsonValue value ? value.ToString() : "";

static bool BoolField(JsonObject row, string key) => row[key] is JsonValue value && value.TryGetValue<bool>(out var flag) && flag;

static DateTimeOffset DateField(JsonObject row, string key) =>
    DateTimeOffset.TryParse(TextField(row, key), out var date) ? date : DateTimeOffset.MinValue;

// Rows per resource (typeof(T).Name on the client), kept in memory as JSON objects so every model
// field round-trips.
class Store
{
    public Dictionary<string, List<JsonObject>> Tables { get; } = new();
    public JsonObject Settings { get; } = new();
    public List<JsonObject> Mail { get; } = new();
    public static readonly JsonSerializerOptions Options = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public List<JsonObject> Rows(string resource)
    {
        if (!Tables.TryGetValue(resource, out var rows))
            Tables[resource] = rows = new List<JsonObject>();
        return rows;
    }

    public JsonObject Insert(string resource, JsonObject item)
    {
        var rows = Rows(resource);
        item["id"] = rows.Select(row => row["id"] is JsonValue value && value.TryGetValue<int>(out var id) ? id : 0).DefaultIfEmpty(0).Max() + 1;
        rows.Add(item);
        return item;
    }
}
