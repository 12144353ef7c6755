using System.Text.RegularExpressions;
using HeadlessHost;
using LeftForYou.Data;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LeftForYou.Tests;

/// <summary>Job 1: the gate sets the access code on the first run, unlocks with it later and resets.</summary>
public class GateTests
{
    [Theory]
    [InlineData("1234", "1235", "The two codes do not match.")]
    [InlineData(" ", " ", "Enter an access code.")]
    public void CreateRefusesAMismatchedOrBlankCodeAndStaysOnTheGate(string code, string repeat, string error)
    {
        using var app = new HeadlessApp(Directory.CreateTempSubdirectory().FullName);
        Do(app, "type", "Entry(Code)", code);
        Do(app, "type", "Entry(Repeat code)", repeat);
        Do(app, "tap", "Button: Create");
        var gate = app.Run("show");
        Assert.Contains("(GatePage)", gate);
        Assert.Contains("Label: " + error, gate);
    }

    [Fact]
    public void SetupThenALaterStartUnlocksWithTheRightCodeOnly()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        using (var app = new HeadlessApp(data))
        {
            Do(app, "type", "Entry(Code)", "2468");
            Do(app, "type", "Entry(Repeat code)", "2468");
            Do(app, "type", "Entry(Hint (optional))", "  even   numbers ");
            Do(app, "tap", "Button: Create");
            Assert.Contains("(SetupWizardPage)", app.Run("show"));
        }

        using (var app = new HeadlessApp(data))
        {
            var gate = app.Run("show");
            Assert.Contains("Label: Enter your access code", gate);
            Assert.Contains("Label: even numbers", gate);
            Do(app, "type", "Entry(Code)", "1357");
            var wrong = Do(app, "tap", "Button: Unlock");
            Assert.Contains("HAPTIC", wrong);
            Assert.Contains("Label: That code is not right. Please try again.", app.Run("show"));

            // The right code works at once, while the wrong code's notice is still up.
            Do(app, "type", "Entry(Code)", "2468");
            Do(app, "tap", "Button: Unlock");
            Assert.Contains("== Home (HomePage)", app.Run("show"));
        }
    }

    [Fact]
    public void ForgotCodeCancelKeepsTheGuideAndResetErasesItBackToSetup()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        using (var app = new HeadlessApp(data))
        {
            Do(app, "type", "Entry(Code)", "2468");
            Do(app, "type", "Entry(Repeat code)", "2468");
            Do(app, "tap", "Button: Create");
            Do(app, "tap", "Button: Skip setup");
        }

        using (var app = new HeadlessApp(data))
        {
            Do(app, "tap", "Button: Forgot code?");
            Assert.Contains("Label: Reset all data?", app.Run("show"));
            Do(app, "tap", "Button: Cancel");
            var kept = app.Run("show");
            Assert.DoesNotContain("Reset all data?", kept);
            Assert.Contains("Label: Enter your access code", kept);

            Do(app, "tap", "Button: Forgot code?");
            Do(app, "tap", "Button: Reset");
            Assert.Contains("Label: Set an access code", app.Run("show"));
            Assert.False(Directory.Exists(Path.Combine(data, "backups")));
        }

        using (var app = new HeadlessApp(data))
        {
            Assert.Contains("Label: Set an access code", app.Run("show"));
            Assert.Empty(App.Services.GetRequiredService<AppDatabase>().GetAccountsAsync().Result);
        }
    }

    /// <summary>Runs VERB on the element shown as ELEMENT (its line from the start up to its text).</summary>
    internal static string Do(HeadlessApp app, string verb, string element, string? text = null)
    {
        var shown = app.Run("show");
        var match = Regex.Match(shown, @"^\[(\d+)\] " + Regex.Escape(element) + "(?=: |\r?$)", RegexOptions.Multiline);
        Assert.True(match.Success, $"{element} is not shown:\n{shown}");
        return app.Run($"{verb} {match.Groups[1].Value}{(text == null ? "" : " " + text)}");
    }
}
