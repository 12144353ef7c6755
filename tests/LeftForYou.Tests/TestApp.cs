using System.Text.RegularExpressions;
using HeadlessHost;

namespace LeftForYou.Tests;

/// <summary>Drives the app in the host stand-in by what the screen shows, the way a user finds a button.</summary>
public static class TestApp
{
    /// <summary>Starts the app on a new data folder (or the given one, for a restart).</summary>
    public static HeadlessApp Start(string? dataDir = null) =>
        new(dataDir ?? Directory.CreateTempSubdirectory("lfy-test-").FullName);

    /// <summary>A new guide: the code set at the gate and the wizard skipped, so Home shows.</summary>
    public static HeadlessApp StartAtHome(string code = "1234", string? dataDir = null)
    {
        var app = Start(dataDir);
        app.Type("Entry(Code)", code);
        app.Type("Entry(Repeat code)", code);
        app.Tap("Button: Create");
        app.Ui.Invoke(() => ((ViewModels.SetupWizardViewModel)Shell.Current.CurrentPage.BindingContext).SkipWizardCommand.ExecuteAsync(null));
        app.Run("show");
        return app;
    }

    /// <summary>The number of the first element shown whose line contains the text.</summary>
    public static int Find(this HeadlessApp app, string text)
    {
        var screen = app.Run("show");
        var match = Regex.Matches(screen, @"^\[(\d+)\] (.*)$", RegexOptions.Multiline)
            .FirstOrDefault(m => m.Groups[2].Value.Contains(text, StringComparison.Ordinal));
        Assert.True(match is not null, $"'{text}' is not on the screen:\n{screen}");
        return int.Parse(match!.Groups[1].Value);
    }

    public static string Tap(this HeadlessApp app, string text) => app.Run($"tap {app.Find(text)}");

    public static string Type(this HeadlessApp app, string element, string value) => app.Run($"type {app.Find(element)} {value}");

    public static string Pick(this HeadlessApp app, string element, string item) => app.Run($"pick {app.Find(element)} {item}");
}
