using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Tests;

/// <summary>The API stand-in on a free port of 127.0.0.1, with a data folder of its own; the app is pointed at it.</summary>
public sealed class ApiServerFixture : IDisposable
{
    readonly Process _server;
    public string Url { get; }

    public ApiServerFixture()
    {
        // Climbs from the test binaries' folder until the solution file shows up, which gives the
        // root that holds stubs/ApiServer.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "LeftForYou.slnx")))
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        // Port 0 lets the system choose a free port; the listener is stopped straight away so that
        // the server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";
        var data = Directory.CreateTempSubdirectory("lfy-api-").FullName;
        _server = Process.Start(new ProcessStartInfo("dotnet",
            ["run", "--project", Path.Combine(root, "stubs", "ApiServer"), "--", "--urls", Url, "--data", data])
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        // Redirected output is read in the background with the lines thrown away, so that the
        // child never blocks on a full pipe.
        _server.OutputDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        using var http = new HttpClient();
        // Polls the status endpoint until it answers with success; a failed connection surfaces
        // from .Result as an AggregateException and is retried every 200 ms, up to 600 times
        // (about two minutes) while the server is running, after which the filter no longer
        // matches and the exception escapes.
        for (var tries = 0; ; tries++)
        {
            try
            {
                if (http.GetAsync(Url + "/api/installs/probe/backup/status").Result.IsSuccessStatusCode)
                    break;
            }
            catch (AggregateException) when (tries < 600 && !_server.HasExited)
            {
                Thread.Sleep(200);
            }
        }

        // Set only once the server answers, so every app started later talks to it.
        Environment.SetEnvironmentVariable(AppConfig.ApiBaseAddressVariable, Url);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(AppConfig.ApiBaseAddressVariable, null);
        // dotnet run starts the built server as a child process, so the whole tree is killed and
        // not just dotnet.
        _server.Kill(entireProcessTree: true);
        _server.WaitForExit();
    }
}

/// <summary>The feedback form, and a cloud backup restored from the gate after a reset.</summary>
public class CloudFeedbackTests(ApiServerFixture api) : IClassFixture<ApiServerFixture>
{
    /// <summary>
    /// Resolved from the app's services on each call.
    /// </summary>
    static T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>The feedback form is the last on the page: its editor and button are the last shown.</summary>
    static string SendFeedback(HeadlessHost.HeadlessApp app, string text)
    {
        // An empty text skips typing, so the send tap finds the editor as it was left.
        if (text.Length > 0)
            app.Run($"type {Last(app, "Editor: ")} {text}");
        app.Run($"tap {Last(app, "Button: Send feedback")}");
        return app.Run("show");
    }

    /// <summary>
    /// Runs show and returns the number of the last line whose text starts with the given text; for
    /// "[12] Editor: " the result is 12. Last throws when no line matches.
    /// </summary>
    static int Last(HeadlessHost.HeadlessApp app, string text) =>
        int.Parse(System.Text.RegularExpressions.Regex.Matches(app.Run("show"), @"^\[(\d+)\] (.*)$", System.Text.RegularExpressions.RegexOptions.Multiline)
            .Last(m => m.Groups[2].Value.StartsWith(text, StringComparison.Ordinal)).Groups[1].Value);

    [Fact]
    public void FeedbackRefusesAnEmptyMessageSendsThePageTitleAndKnowsARepeat()
    {
        using var app = TestApp.StartAtHome();
        Assert.Contains("Label: Please write a message first.", SendFeedback(app, ""));

        // The Guid makes the message unique, so 'already received' can only come from this test's
        // second send.
        var text = "Home test " + Guid.NewGuid().ToString("N");
        var sent = SendFeedback(app, text);
        Assert.Contains("Label: Thanks for your feedback about Home.", sent);
        // After a successful send the editor no longer holds the text, unlike the failed send
        // below.
        Assert.DoesNotContain(text, sent);
        Assert.Contains("Label: Feedback already received.", SendFeedback(app, text));
    }

    [Fact]
    public void FeedbackKeepsTheTextWhenTheServerCannotBeReached()
    {
        // Nothing listens on a port that was taken and released straight away, so the connection
        // is refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}";
        closed.Stop();
        Environment.SetEnvironmentVariable(AppConfig.ApiBaseAddressVariable, url);
        try
        {
            using var app = TestApp.StartAtHome();
            var shown = SendFeedback(app, "nobody-listens");
            Assert.Contains("Label: Your message could not be sent. Please try again later.", shown);
            Assert.Contains("Editor: nobody-listens", shown);
        }
        finally
        {
            // Puts the fixture's address back for the class's later tests.
            Environment.SetEnvironmentVariable(AppConfig.ApiBaseAddressVariable, api.Url);
        }
    }

    [Fact]
    public void BackupThenResetThenRestoreFromTheGateBringsBackTheAccountAndTheFile()
    {
        // All three app starts below share this data folder.
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        string path;
        using (var app = TestApp.StartAtHome("2468", data))
        {
            // An account and a document with a real file under the app's documents folder are
            // saved on the UI thread; the file's path is kept to check the restore.
            path = app.Ui.Invoke(async () =>
            {
                await Get<AppDatabase>().SaveAccountAsync(new AccountEntry { Title = "Water Co", Category = "Bills" });
                var folder = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, DocumentStorageService.DocumentsFolderName));
                var file = Path.Combine(folder.FullName, "will.txt");
                await File.WriteAllTextAsync(file, "my will");
                await Get<AppDatabase>().SaveDocumentAsync(new GuideDocument { Title = "Will", FileType = "TXT", StoragePath = file });
                return file;
            }).GetAwaiter().GetResult();
            app.Tap("Tap: Settings");
            app.Answer("ok");
            // The answer 'ok' queued above takes the success alert, whose text is matched exactly
            // as the app shows it.
            Assert.Contains("ALERT 云端保险 | 已把今天的备份送到云端", app.Tap("Button: Back up this guide"));
            Assert.Contains("Label: Last backup:", app.Run("show"));
        }

        using (var app = TestApp.Start(data))
        {
            // The reset from the gate deletes the document's file along with the guide.
            app.Tap("Button: Forgot code?");
            app.Tap("Button: Reset");
            Assert.False(File.Exists(path));
        }

        // The next start is a first run with a backup for this install's id: the gate offers it.
        using (var app = new HeadlessHost.HeadlessApp(data, ask: () => "no"))
        {
            // With ask answering 'no' whenever nothing is queued, the gate's Backup found alert
            // gives false, and the restore is started with the button instead.
            Assert.Contains("ALERT Backup found", app.Run("show"));
            app.Tap("Button: Restore from cloud");
            Assert.Contains("Label: Your guide was restored.", app.Run("show"));
            app.Type("Entry(Code)", "2468");
            app.Tap("Button: Unlock");
            app.Tap("Tap: Accounts");
            Assert.Contains("Water Co", app.Run("show"));
            // The file comes back at its old path, and the restored document points at that same
            // path.
            Assert.Equal("my will", File.ReadAllText(path));
            var document = Assert.Single(app.Ui.Invoke(() => Get<AppDatabase>().GetDocumentsAsync()).GetAwaiter().GetResult());
            Assert.Equal(path, document.StoragePath);
        }
    }

    /// <summary>Puts a zip for this install on the server: one entry of the given name, holding data of another version.</summary>
    void Upload(string entryName)
    {
        // The zip is built in memory with one entry whose content is {"Version":2}.
        using var zip = new MemoryStream();
        // The archive writes its directory only when disposed, so this inner using has to end
        // before ToArray, and leaveOpen keeps the stream usable after that.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        {
            var entry = archive.CreateEntry(entryName);
            using var writer = new StreamWriter(entry.Open());
            writer.Write("""{"Version":2}""");
        }

        // The trailing slash on the base address keeps the last segment of the address when a
        // relative BackupsUri is resolved against it.
        using var http = new HttpClient { BaseAddress = new Uri(api.Url + "/") };
        Assert.True(http.PutAsync(GuideSettings.BackupsUri, new ByteArrayContent(zip.ToArray())).Result.IsSuccessStatusCode);
    }

    [Fact]
    public void AFailedRestoreAtTheGate_LeavesTheCodeToBeSet()
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        // The upload is made while an app on this data folder is running.
        using (TestApp.Start(data))
            Upload(GuideSettings.DataBackupFileName);

        // ask answers 'yes', so the gate takes the offered backup, whose version-2 data fails to
        // restore; the gate then still offers to create a code.
        using (var app = new HeadlessHost.HeadlessApp(data, ask: () => "yes"))
        {
            var gate = app.Run("show");
            Assert.Contains("Label: Restore failed", gate);
            Assert.Contains("Button: Create", gate);
        }
    }

    /// <summary>What the server holds for this install, and the restore's answer to it; the guide stays as it was when refused.</summary>
    [Theory]
    [InlineData(null, "BAK TINI ZERBITZARIAN EZ DAGO.")]
    [InlineData("version", "BERTSIOA EZ DA BALIDOA (2)")]
    [InlineData("unsafe", "ZIPA EZ DIREN BALIDOA.")]
    public void RestoreRefusesAMissingBackupAnOtherVersionAndAnUnsafeEntry(string? upload, string error)
    {
        // Each row starts an app of its own; the expected messages are matched as the server-side
        // restore phrases them.
        using var app = TestApp.StartAtHome();
        var cloud = Get<CloudBackupService>();
        // Before any upload this install has no backup and the status carries no error.
        var status = app.Ui.Invoke(() => cloud.GetStatusAsync()).GetAwaiter().GetResult();
        Assert.False(status.Exists);
        Assert.Equal(string.Empty, status.ErrorMessage);
        // The 'unsafe' entry's name climbs out of its folder with '../', while 'version' uses the
        // expected name with data of another version.
        if (upload is not null)
            Upload(upload == "unsafe" ? "../evil.json" : GuideSettings.DataBackupFileName);

        // Record.ExceptionAsync catches the restore's exception on the UI thread instead of
        // letting it end the test.
        var thrown = app.Ui.Invoke(() => Record.ExceptionAsync(() => cloud.RestoreAsync())).GetAwaiter().GetResult();
        Assert.Contains(error, thrown?.Message);
        // A missing backup fails as FileNotFoundException, and the other two as
        // InvalidOperationException.
        Assert.Equal(upload is null ? typeof(FileNotFoundException) : typeof(InvalidOperationException), thrown!.GetType());
        // The vault is still set up, so the refused restore left the guide as it was.
        Assert.True(app.Ui.Invoke(() => Get<VaultService>().IsSetupAsync()).GetAwaiter().GetResult());
    }
}
