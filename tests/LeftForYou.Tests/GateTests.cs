/*
 * Covers the gate page across separate app starts that share one temporary data folder, so what
 * one start saves is what the next one reads. A start on an empty folder offers to create a code.
 * Later starts show the unlock form with the stored hint, and "Forgot code?" leads to a reset
 * confirmation. Each using block disposes its app before the next start opens the same folder.
 */
using LeftForYou.Data;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Tests;

/// <summary>The gate sets the access code on the first run, unlocks with it later and resets.</summary>
public class GateTests
{
    [Theory]
    [InlineData("1234", "1235", "The two codes do not match.")]
    [InlineData(" ", " ", "Enter an access code.")]
    public void CreateRefusesAMismatchedOrBlankCodeAndStaysOnTheGate(string code, string repeat, string error)
    {
        using var app = TestApp.Start();
        app.Type("Entry(Code)", code);
        app.Type("Entry(Repeat code)", repeat);
        app.Tap("Button: Create");
        var gate = app.Run("show");
        Assert.Contains("(GatePage)", gate);
        Assert.Contains("Label: " + error, gate);
    }

    [Fact]
    public void SetupThenALaterStartUnlocksWithTheRightCodeOnly()
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using (var app = TestApp.Start(data))
        {
            app.Type("Entry(Code)", "2468");
            app.Type("Entry(Repeat code)", "2468");
            // The hint is typed with extra spaces and is shown later trimmed, with its inner
            // spaces collapsed to one.
            app.Type("Entry(Hint (optional))", "  even   numbers ");
            app.Tap("Button: Create");
            Assert.Contains("(SetupWizardPage)", app.Run("show"));
        }

        using (var app = TestApp.Start(data))
        {
            var gate = app.Run("show");
            Assert.Contains("Label: Enter your access code", gate);
            Assert.Contains("Label: even numbers", gate);
            app.Type("Entry(Code)", "1357");
            var wrong = app.Tap("Button: Unlock");
            // A wrong code produces a HAPTIC event in the tap's output.
            Assert.Contains("HAPTIC", wrong);
            Assert.Contains("Label: That code is not right. Please try again.", app.Run("show"));

            // The right code works at once, while the wrong code's notice is still up.
            app.Type("Entry(Code)", "2468");
            app.Tap("Button: Unlock");
            Assert.Contains("== Home (HomePage)", app.Run("show"));
        }
    }

    [Fact]
    public void ForgotCodeCancelKeepsTheGuideAndResetErasesItBackToSetup()
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using (var app = TestApp.Start(data))
        {
            app.Type("Entry(Code)", "2468");
            app.Type("Entry(Repeat code)", "2468");
            app.Tap("Button: Create");
            app.Tap("Button: Skip setup");
        }

        using (var app = TestApp.Start(data))
        {
            app.Tap("Button: Forgot code?");
            Assert.Contains("Label: Reset all data?", app.Run("show"));
            app.Tap("Button: Cancel");
            var kept = app.Run("show");
            Assert.DoesNotContain("Reset all data?", kept);
            Assert.Contains("Label: Enter your access code", kept);

            app.Tap("Button: Forgot code?");
            // Reset returns to code creation and removes the "backups" folder inside the data
            // folder.
            app.Tap("Button: Reset");
            Assert.Contains("Label: Set an access code", app.Run("show"));
            Assert.False(Directory.Exists(Path.Combine(data, "backups")));
        }

        // A third start shows that the reset persisted: the creation form appears again and no
        // accounts are left.
        using (var app = TestApp.Start(data))
        {
            Assert.Contains("Label: Set an access code", app.Run("show"));
            Assert.Empty(App.Services.GetRequiredService<AppDatabase>().GetAccountsAsync().Result);
        }
    }
}
