// A stand-in for the program's API server, which cannot be had, written from the calls of
// AppFeedbackClient (feedback) and CloudBackupService (backups). It keeps its data in a folder:
//   dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080 --data DIR
// DIR defaults to "api-data" under the current directory and is created if missing.
using System.Text.Json;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
// Backups carry the guide documents, so allow bodies well above Kestrel's 30 MB default.
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = 1L << 30);
// Read from the command line only ("--data DIR" or "--data=DIR"), not from the environment.
var dataArg = new ConfigurationBuilder().AddCommandLine(args).Build()["data"];
var dataDir = Path.GetFullPath(dataArg ?? "api-data");
var backupDir = Path.Combine(dataDir, "backups");
var feedbackFile = Path.Combine(dataDir, "feedback.jsonl");
Directory.CreateDirectory(backupDir);

Console.WriteLine("LeftForYou API server stand-in (not the real server).");
Console.WriteLine($"Data folder: {dataDir}");

var app = builder.Build();
var idPattern = new Regex("^[A-Za-z0-9_-]{1,128}$");
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var feedbackLock = new object();

string? BackupPath(string id) => idPattern.IsMatch(id) ? Path.Combine(backupDir, id + ".zip") : null;
IResult BadId() => Results.BadRequest(new { status = "Invalid install id." });

app.MapGet("/api/installs/{id}/backup/status", (string id) =>
{
    if (BackupPath(id) is not { } path)
        return BadId();
    if (!File.Exists(path))
        return Results.Ok(new { exists = false, updatedUtc = (DateTime?)null });
    // Whole seconds, so the reply reads like "2026-12-14T10:00:00Z".
    var written = File.GetLastWriteTimeUtc(path);
    var updatedUtc = new DateTime(written.Ticks - written.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
    return Results.Ok(new { exists = true, updatedUtc = (DateTime?)updatedUtc });
});

app.MapPut("/api/installs/{id}/backup", async (string id, HttpRequest request) =>
{
    if (BackupPath(id) is not { } path)
        return BadId();
    var tempPath = Path.Combine(backupDir, $"{id}.{Guid.NewGuid():N}.tmp");
    try
    {
        await using (var file = File.Create(tempPath))
            await request.Body.CopyToAsync(file, request.HttpContext.RequestAborted);
        if (new FileInfo(tempPath).Length == 0)
            return Results.BadRequest(new { status = "Backup is empty." });
        File.Move(tempPath, path, overwrite: true);
        return Results.Ok();
    }
    finally
    {
        File.Delete(tempPath); // No-op once moved.
    }
});

app.MapGet("/api/installs/{id}/backup", (string id) =>
{
    if (BackupPath(id) is not { } path)
        return BadId();
    return File.Exists(path) ? Results.File(path, "application/zip") : Results.NotFound();
});

app.MapPost("/api/feedback", (FeedbackReport report) =>
{
    var message = report.Message?.Trim();
    if (string.IsNullOrEmpty(message))
        return Results.BadRequest(new { status = "Message is empty." });
    var area = report.Area?.Trim() ?? "";

    lock (feedbackLock)
    {
        var lines = File.Exists(feedbackFile) ? File.ReadLines(feedbackFile) : [];
        foreach (var line in lines.Where(l => !string.IsNullOrWhiteSpace(l)))
        {
            var old = JsonSerializer.Deserialize<FeedbackReport>(line, json);
            if (old?.Message?.Trim() == message && (old.Area?.Trim() ?? "") == area)
                return Results.Ok(new { status = "Feedback already received." });
        }

        var stored = report with { Message = message, ReceivedUtc = DateTime.UtcNow };
        File.AppendAllText(feedbackFile, JsonSerializer.Serialize(stored, json) + "\n");
    }

    var about = !string.IsNullOrWhiteSpace(report.Area) ? report.Area.Trim()
        : !string.IsNullOrWhiteSpace(report.PageTitle) ? report.PageTitle.Trim()
        : "the app";
    return Results.Ok(new { status = $"Thanks for your feedback about {about}." });
});

app.Run();

// The ids may come as numbers, strings or null, so they are kept as raw JSON.
record FeedbackReport(
    string? Message, string? Area, string? Platform, string? AppVersion, string? Build,
    JsonElement? EntryId, JsonElement? AccountId, JsonElement? TabId, string? PageTitle,
    DateTime? ReceivedUtc = null);
