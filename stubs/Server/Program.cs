// A stand-in for the app's REST backend, which is not part of the project. It is written from the
// client's calls (RestService.cs, CustomCommands.cs, Db*.cs, Network.cs) and is not the real
// service: it listens on loopback only (http://127.0.0.1:5080 unless --urls says otherwise), keeps
// its data in memory (or in the one JSON file named by THS_DATA_FILE), records the mail it would
// send instead of sending it, and always refuses licence look-ups.
//
// Routes (base /api):
//   GET    /api/{resource}              all rows            POST /api/{resource}  insert, new id
//   GET    /api/{resource}/{id}         one row             PUT  /api/{resource}  update by body id (id 0: insert)
//   GET    /api/{resource}/{a}/{b}      category query      DELETE /api/{resource}/{id}
//   POST   /api/Member (id -1)          duplicate search    POST /api/ApiCommand?...  commands
//   GET    /api/ping                    the caller's address as text
//   GET    /api/_mail                   mail recorded as sent; DELETE clears it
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
var store = new Store(Environment.GetEnvironmentVariable("THS_DATA_FILE"));

// Loopback callers only.
app.Use(async (ctx, next) =>
{
    if (ctx.Connection.RemoteIpAddress != null && !IPAddress.IsLoopback(ctx.Connection.RemoteIpAddress))
    {
        ctx.Response.StatusCode = 403;
        return;
    }
    await next();
});

app.Map("/api/{**rest}", async (HttpContext ctx) =>
{
    var path = ctx.Request.Path.Value ?? "";
    var segs = path.Substring("/api/".Length).Split('/');
    if (segs.Length == 2 && segs[1] == "")
        segs = new[] { segs[0] };
    var res = segs[0];
    var method = ctx.Request.Method;
    JsonNode body = null;
    if (method == "POST" || method == "PUT")
    {
        var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        try { body = JsonNode.Parse(text); } catch (JsonException) { }
    }
    var apiBase = $"{ctx.Request.Scheme}://{ctx.Request.Host}/api";

    lock (store)
    {
        if (res == "ping" && method == "GET")
        {
            var ip = ctx.Connection.RemoteIpAddress;
            return Results.Text((ip != null && ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip)?.ToString() ?? "");
        }
        if (res == "_mail")
            return Mail(store, method, segs, ctx.Request.Query["password"]);
        if (res == "_settings")
        {
            if (body is JsonObject set && (method == "PUT" || method == "POST"))
            {
                foreach (var kv in set)
                    store.Settings[kv.Key] = kv.Value?.DeepClone();
                store.Save();
            }
            return Json(store.Settings);
        }

        switch (method)
        {
            case "GET" when segs.Length == 1:
                return Json(store.Rows(res));
            case "GET" when segs.Length == 2:
                var row = int.TryParse(segs[1], out var gid) ? store.Rows(res).FirstOrDefault(r => I(r, "id") == gid) : null;
                return row == null ? Results.NotFound() : Json(row);
            case "GET" when segs.Length == 3:
                return Json(Query(store, res, segs[1], segs[2]).ToList());
            case "POST" when body is JsonObject cmd && res == "ApiCommand":
                return Json(Command(store, cmd, apiBase));
            case "POST" when body is JsonObject probe && res == "Member" && I(probe, "id") == -1:
                var match = SearchMember(store, probe);
                return match == null ? Results.NotFound() : Json(match);
            case "POST" when body is JsonObject item:
                return Json(store.Insert(res, item));
            case "PUT" when body is JsonObject upd:
                if (I(upd, "id") == 0)
                    return Json(store.Insert(res, upd));
                var rows = store.Rows(res);
                var at = rows.FindIndex(r => I(r, "id") == I(upd, "id"));
                if (at < 0)
                    return Results.NotFound();
                rows[at] = upd;
                store.Save();
                return Json(upd);
            case "DELETE" when segs.Length == 2 && int.TryParse(segs[1], out var did):
                if (store.Rows(res).RemoveAll(r => I(r, "id") == did) == 0)
                    return Results.NotFound();
                store.Save();
                return Results.Ok();
        }
        return Results.BadRequest();
    }
});

app.Run();

// Category queries as the Db* classes call them ({1}/{2} of CONSTANT.RestUrl2); no match gives [].
static IEnumerable<JsonObject> Query(Store store, string res, string a, string b)
{
    var rows = store.Rows(res);
    int.TryParse(a, out var cat);
    int.TryParse(b, out var v);
    var now = DateTimeOffset.Now;
    switch (res)
    {
        case "Member" when a == "memberId":
            return rows.Where(r => I(r, "memberId") == v);
        case "Member" when a == "dbId":
            return rows.Where(r => I(r, "id") == v);
        case "Member" when b == "12":
            return rows.Where(r => string.Equals(S(r, "email").Trim(), a.Trim(), StringComparison.OrdinalIgnoreCase) && a.Trim() != "");
        case "WinLicense":
            // Licence answers always refuse: no key or setting passes them.
            return Enumerable.Empty<JsonObject>();
        case "Message" when cat == 11:
            // Broadcasts for everyone, and private messages to this member; unexpired only.
            return rows.Where(r => (new[] { 11, 12, 31 }.Contains(I(r, "messageType")) && I(r, "memberIdTo") == 0
                                    || I(r, "memberIdTo") == v && !IsRequest(I(r, "messageType")))
                                   && D(r, "expiresAt") > now && !B(r, "isDeleted"));
        case "Message" when cat == 999:
            return rows.Where(r => IsRequest(I(r, "messageType")) && (v == 0 || I(r, "memberIdFrom") == v));
        case "Message" when cat == 20:
            return rows.Where(r => IsRequest(I(r, "messageType")) && S(r, "messageCmdParamStr") == b);
        case "Message" when IsRequest(cat):
            return rows.Where(r => I(r, "messageType") == cat && (v == 0 || I(r, "memberIdFrom") == v));
        case "ReportedSymptom" when cat == 21:
            return rows.Where(r => I(r, "healthCenterId") == v);
        case "ReportedSymptom" when cat == 10 || cat == 51:
            // Reports carry only the member id's MD5 hash (lower-case hex of its digits).
            var hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(v.ToString())));
            return rows.Where(r => string.Equals(S(r, "anonymizedId"), hash, StringComparison.OrdinalIgnoreCase)
                                   && (cat == 10 || !B(r, "isAssessed")));
        case "AssessmentNote" when a == "guid":
            return rows.Where(r => S(r, "assessmentGuid") == b);
        case "AssessmentNote" when a == "archived":
            return rows.Where(r => B(r, "isArchived"));
        case "AssessmentNote" when cat == 10:
            return rows.Where(r => I(r, "subjectId") == v);
        case "HealthCenter" when cat == 21:
            return rows.Where(r => I(r, "centerId") == v);
        case "HealthCenter" when cat == 10:
            var member = store.Rows("Member").FirstOrDefault(m => I(m, "memberId") == v);
            return rows.Where(r => member != null && I(r, "centerId") == I(member, "healthCenterId"));
        case var _ when cat == 10:
            return rows.Where(r => I(r, "memberId") == v);
        case var _ when cat == 21:
            return rows.Where(r => I(r, "healthCenterId") == v);
    }
    return Enumerable.Empty<JsonObject>();
}

static bool IsRequest(int messageType) => messageType >= 100 && messageType <= 998;

// The duplicate check's score of one stored member against "dob;first;second;gender;city;district"
// and a health centre: 0 to 100.
static int Score(JsonObject m, string[] p, int healthCenterId)
{
    string F(int i) => i < p.Length ? p[i].Trim() : "";
    bool Same(string field, int i) => F(i) != "" && string.Equals(S(m, field).Trim(), F(i), StringComparison.OrdinalIgnoreCase);
    return (Same("dateOfBirth", 0) ? 30 : 0) + (Same("firstName", 1) ? 20 : 0) + (Same("secondName", 2) ? 20 : 0)
         + (Same("gender", 3) ? 10 : 0) + (Same("cityOrTown", 4) ? 5 : 0) + (Same("district", 5) ? 5 : 0)
         + (healthCenterId != 0 && I(m, "healthCenterId") == healthCenterId ? 10 : 0);
}

static (JsonObject member, int score) BestMatch(Store store, string[] p, int healthCenterId)
{
    return store.Rows("Member").Select(m => (m, Score(m, p, healthCenterId)))
        .OrderByDescending(x => x.Item2).FirstOrDefault();
}

// POST Member with id -1: the member the duplicate check pointed at (its member id comes back in
// comments), when it still matches the posted details; else the best match of 90 or more.
static JsonObject SearchMember(Store store, JsonObject probe)
{
    var p = new[] { "dateOfBirth", "firstName", "secondName", "gender", "cityOrTown", "district" }.Select(k => S(probe, k)).ToArray();
    var hc = I(probe, "healthCenterId");
    if (int.TryParse(S(probe, "comments"), out var memberId))
    {
        var named = store.Rows("Member").FirstOrDefault(m => I(m, "memberId") == memberId);
        if (named != null && Score(named, p, hc) >= 90)
            return named;
    }
    var best = BestMatch(store, p, hc);
    return best.score >= 90 ? best.member : null;
}

static JsonObject Command(Store store, JsonObject cmd, string apiBase)
{
    var names = new Dictionary<int, string>
    {
        [14] = "MessageEmailVerification", [15] = "MessagePasswordReset", [31] = "CheckForNewAppVersion",
        [32] = "CheckForWindowsLicense", [33] = "CheckIfMemberIdExists", [34] = "CheckIfDuplicateExists",
        [36] = "CheckForPendingSupportRequests", [37] = "CheckForInternetAccess",
        [46] = "PurgeBroadcastMessages", [47] = "PurgeAppDevMessages", [48] = "PurgeAppVersionMessages",
        [49] = "PurgeAllActivationCodes", [50] = "PurgeAllAilmentCodes", [51] = "PurgeAllAssessmentNotes",
        [52] = "PurgeAllClinicalSymptoms", [53] = "PurgeAllEventLogs", [54] = "PurgeAllHealthCenters",
        [55] = "PurgeAllMembers", [56] = "PurgeAllMessages", [57] = "PurgeAllReportedSymptoms",
        [58] = "PurgeAllSystemLogs", [59] = "PurgeAllWinLicenses",
    };
    var name = S(cmd, "commandName");
    if (name == "" && names.TryGetValue(I(cmd, "commandId"), out var byId))
        name = byId;
    var sourceId = I(cmd, "sourceId");
    var reply = (JsonObject)cmd.DeepClone();
    bool ok = false;
    int retInt = 0;
    string retStr = "", status = "";
    var member = store.Rows("Member").FirstOrDefault(m => I(m, "memberId") == sourceId);

    switch (name)
    {
        case "CheckIfMemberIdExists":
            ok = member != null;
            break;
        case "CheckForWindowsLicense":
            // Licence answers always refuse: no key or setting passes them.
            status = "No licence is held for this device.";
            break;
        case "CheckForInternetAccess":
            ok = true;
            retInt = I(cmd, "integerValue") * 111;
            break;
        case "CheckForPendingSupportRequests":
            ok = true;
            retInt = store.Rows("Message").Count(r => I(r, "memberIdFrom") == sourceId && I(r, "messageType") == I(cmd, "integerValue"));
            status = member == null ? "" : string.Join(" ", new[] { "title", "firstName", "secondName", "lastName" }
                .Select(k => S(member, k).Trim()).Where(s => s != ""));
            break;
        case "CheckIfDuplicateExists":
            ok = true;
            var best = BestMatch(store, S(cmd, "commandParam").Split(';'), I(cmd, "integerValue"));
            retInt = best.member == null ? 0 : best.score;
            retStr = best.member == null ? "" : I(best.member, "memberId").ToString();
            break;
        case "CheckForNewAppVersion":
            var latest = store.Settings["latestAppVersion"]?.ToString() ?? Environment.GetEnvironmentVariable("THS_LATEST_APP_VERSION") ?? "";
            var current = S(cmd, "commandParam");
            var newer = Version.TryParse(latest, out var lv) && Version.TryParse(current, out var cv) ? lv > cv : latest != "" && latest != current;
            var noticeId = $"AppVersion-{latest}";
            // "yes": notify whatever the member has seen; else only while no EventLog shows this notice was viewed.
            var seen = store.Rows("EventLog").Any(e => S(e, "eventId") == $"{noticeId}:{sourceId}");
            ok = newer && (S(cmd, "stringValue") == "yes" || !seen);
            if (ok)
            {
                retStr = $"A new version {latest} of the app is available (this is {current}). Please update the app.";
                reply["stringValue"] = "New app version";
                reply["commandParam"] = noticeId;
            }
            break;
        case "MessageEmailVerification":
        case "MessagePasswordReset":
            var to = S(cmd, "stringValue").Trim();
            ok = member != null && to != ""
                 && (name == "MessageEmailVerification" || string.Equals(S(member, "email").Trim(), to, StringComparison.OrdinalIgnoreCase));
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
                    ["toName"] = S(cmd, "commandParam"),
                    ["lang"] = S(cmd, "commandLang"),
                    ["subject"] = isReset ? "Password reset" : "E-mail address verification",
                    ["body"] = isReset ? $"Dear {S(cmd, "commandParam")}, open {link}?password=<new password> to set a new password."
                                       : $"Dear {S(cmd, "commandParam")}, open {link} to verify this e-mail address.",
                    ["link"] = link,
                    ["token"] = token,
                    ["sentAt"] = DateTimeOffset.Now,
                    ["isDone"] = false,
                });
                status = $"Mail sent to {to}.";
            }
            break;
        case "PurgeBroadcastMessages":
        case "PurgeAppDevMessages":
        case "PurgeAppVersionMessages":
            var type = name == "PurgeBroadcastMessages" ? 11 : name == "PurgeAppDevMessages" ? 12 : 31;
            retInt = store.Rows("Message").RemoveAll(r => I(r, "messageType") == type);
            ok = true;
            break;
        case var _ when name.StartsWith("PurgeAll") && name.EndsWith("s"):
            var table = name.Substring("PurgeAll".Length, name.Length - "PurgeAll".Length - 1);
            retInt = store.Rows(table).Count;
            store.Rows(table).Clear();
            ok = true;
            break;
        default:
            status = $"Unknown command '{name}'.";
            break;
    }
    if (name.StartsWith("Purge"))
        store.Save();
    reply["commandName"] = name;
    reply["isSuccess"] = ok;
    reply["returnInteger"] = retInt;
    reply["returnString"] = retStr;
    reply["statusInfo"] = status;
    return reply;
}

// Mail recorded as sent, and the action behind a mail's link.
static IResult Mail(Store store, string method, string[] segs, string password)
{
    if (segs.Length == 1 && method == "GET")
        return Json(store.Mail);
    if (segs.Length == 1 && method == "DELETE")
    {
        store.Mail.Clear();
        return Results.Ok();
    }
    if (segs.Length == 3 && segs[1] == "confirm" && (method == "GET" || method == "POST"))
    {
        var mail = store.Mail.FirstOrDefault(m => S(m, "token") == segs[2] && !B(m, "isDone"));
        var member = mail == null ? null : store.Rows("Member").FirstOrDefault(m => I(m, "memberId") == I(mail, "memberId"));
        if (member == null)
            return Results.NotFound("This link is not valid.");
        if (S(mail, "kind") == "MessageEmailVerification")
        {
            if (!string.Equals(S(member, "email").Trim(), S(mail, "to"), StringComparison.OrdinalIgnoreCase))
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
        store.Save();
        return Results.Text("Done.");
    }
    return Results.BadRequest();
}

static IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, Store.Options), "application/json; charset=utf-8");

// Field readers: the server reads only the fields it needs and stores the rest unchanged.
static int I(JsonObject o, string key)
{
    if (o[key] is not JsonValue v)
        return 0;
    if (v.TryGetValue<int>(out var i))
        return i;
    if (v.TryGetValue<double>(out var d))
        return (int)d;
    return v.TryGetValue<string>(out var s) && int.TryParse(s, out i) ? i : 0;
}

static string S(JsonObject o, string key) => o[key] is JsonValue v ? v.ToString() : "";

static bool B(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

static DateTimeOffset D(JsonObject o, string key) =>
    DateTimeOffset.TryParse(S(o, key), out var d) ? d : DateTimeOffset.MinValue;

// Rows per resource (typeof(T).Name on the client), kept as JSON objects so every model field
// round-trips; optionally saved to one file after each change.
class Store
{
    public Dictionary<string, List<JsonObject>> Tables { get; set; } = new();
    public Dictionary<string, int> LastIds { get; set; } = new();
    public JsonObject Settings { get; set; } = new();
    [System.Text.Json.Serialization.JsonIgnore]
    public List<JsonObject> Mail { get; } = new();
    readonly string _file;
    public static readonly JsonSerializerOptions Options = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public Store() { }

    public Store(string file)
    {
        _file = string.IsNullOrEmpty(file) ? null : file;
        if (_file != null && File.Exists(_file))
        {
            var saved = JsonSerializer.Deserialize<Store>(File.ReadAllText(_file));
            Tables = saved.Tables;
            LastIds = saved.LastIds;
            Settings = saved.Settings ?? new JsonObject();
        }
    }

    public List<JsonObject> Rows(string resource)
    {
        if (!Tables.TryGetValue(resource, out var rows))
            Tables[resource] = rows = new List<JsonObject>();
        return rows;
    }

    public JsonObject Insert(string resource, JsonObject item)
    {
        var rows = Rows(resource);
        LastIds.TryGetValue(resource, out var last);
        last = Math.Max(last, rows.Select(r => r["id"] is JsonValue v && v.TryGetValue<int>(out var n) ? n : 0).DefaultIfEmpty(0).Max()) + 1;
        LastIds[resource] = last;
        item["id"] = last;
        rows.Add(item);
        Save();
        return item;
    }

    public void Save()
    {
        if (_file != null)
            File.WriteAllText(_file, JsonSerializer.Serialize(this, Options));
    }
}
