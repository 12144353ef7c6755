/*
 * Each test first sets an unlock code through Create, then either walks the seven-page setup
 * wizard or skips it. It then checks Home's text along with what was stored. Accounts are read
 * back from AppDatabase and keyed by CredentialPage, and secret fields are compared through
 * VaultService.UnprotectValue, which shows they are stored protected rather than as plain text.
 */
using HeadlessHost;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Tests;

/// <summary>The setup wizard after Create, and Home's welcome and next step.</summary>
public class WizardHomeTests
{
    [Fact]
    public void TheWizardSavesEachStepAndFinishesOnHome()
    {
        // A fresh temp folder lets the test look inside its backups folder afterwards.
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using var app = Create(data);
        app.Tap("Button: Start");
        // The first page needs no input, so Save & Continue simply moves past it.
        Assert.Contains("Label: Step 1 of 7", app.Run("show"));
        app.Tap("Button: Save & Continue");
        app.Type("Entry(Who is this guide for?)", "Anna");
        app.Type("Entry(Your name)", "Ben");
        app.Tap("Button: Save & Continue");
        // Going back must still show the typed names, so entries keep their values across pages.
        app.Tap("Button: Back");
        Assert.Contains("Entry(Who is this guide for?): Anna", app.Run("show"));
        app.Tap("Button: Save & Continue");
        app.Type("Entry(Email address)", "anna@example.org");
        app.Type("Entry(Email password)", "mail-secret");
        app.Tap("Button: Save & Continue");
        app.Type("Entry(Phone unlock PIN)", "2580");
        app.Tap("Button: Save & Continue");
        app.Tap("Button: Save & Continue");
        app.Type("Entry(Online banking username)", "anna.b");
        app.Tap("Button: Save & Continue");
        app.Type("Entry(Gas account)", "GA-3");
        app.Type("Entry(Internet password or code)", "wifi-secret");
        // On the last page the button reads Save & Finish and ends the wizard.
        app.Tap("Button: Save & Finish");
        Assert.Contains("Button: Go to Home", app.Run("show"));
        // Finishing must leave at least one export_*.zip in the backups folder under the data
        // folder.
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(data, "backups"), "export_*.zip"));
        app.Tap("Button: Go to Home");
        Assert.Contains("Label: For Anna, from Ben", app.Run("show"));

        var vault = App.Services.GetRequiredService<VaultService>();
        // ToDictionary throws on a repeated key, so this also checks there is only one account per
        // credential page.
        var accounts = App.Services.GetRequiredService<AppDatabase>().GetAccountsAsync().Result.ToDictionary(a => a.CredentialPage);
        Assert.Equal(DocumentCategories.EmailAccounts, accounts[CredentialPages.EmailAccount].Category);
        // The stored password must differ from what was typed, yet unprotect back to it.
        Assert.NotEqual("mail-secret", accounts[CredentialPages.EmailAccount].PasswordEncrypted);
        Assert.Equal("mail-secret", vault.UnprotectValue(accounts[CredentialPages.EmailAccount].PasswordEncrypted));
        Assert.Equal("2580", vault.UnprotectValue(accounts[CredentialPages.Phone].PasswordEncrypted));
        Assert.Equal("anna.b", vault.UnprotectValue(accounts[CredentialPages.Bank].UsernameEncrypted));
        // The gas account's title is built from the name of the person the guide is for.
        Assert.Equal("Gas for Anna", accounts[CredentialPages.Gas].Title);
        Assert.Equal("GA-3", vault.UnprotectValue(accounts[CredentialPages.Gas].UsernameEncrypted));
        Assert.Equal("wifi-secret", vault.UnprotectValue(accounts[CredentialPages.Internet].PasswordEncrypted));
    }

    [Fact]
    public void BlankNamesTakeTheirDefaultsAndSkippedStepsSaveNothing()
    {
        using var app = Create();
        app.Tap("Button: Start");
        app.Tap("Button: Save & Continue");
        app.Tap("Button: Save & Continue");
        app.Type("Entry(Email address)", "dropped@example.org");
        // Pages 3 to 6 are skipped in turn.
        for (var step = 3; step <= 6; step++)
            app.Tap("Button: Skip");
        app.Type("Entry(Water account)", "WA-2");
        app.Tap("Button: Skip");
        app.Tap("Button: Go to Home");
        // With both names left blank, Home falls back to default wording.
        Assert.Contains("Label: For my loved one, from Me", app.Run("show"));

        var pages = App.Services.GetRequiredService<AppDatabase>().GetAccountsAsync().Result.Select(a => a.CredentialPage);
        // Only the four accounts of the final page are stored; the email address typed before Skip
        // leaves nothing behind.
        Assert.Equal(new[] { CredentialPages.Electric, CredentialPages.Gas, CredentialPages.Internet, CredentialPages.Water }, pages.Order());
    }

    [Fact]
    public void SkippingTheWizardMarksSetupDoneAndHomeShowsNoNextStep()
    {
        using var app = Create();
        app.Tap("Button: Skip setup");
        var home = app.Run("show");
        Assert.Contains("== Home (HomePage)", home);
        // With no steps, Home shows a zero count and no checkbox, and the profile still records
        // that setup is done.
        Assert.Contains("Label: 0 of 0 steps done", home);
        Assert.DoesNotContain("CheckBox", home);
        Assert.True(App.Services.GetRequiredService<AppDatabase>().GetProfileAsync().Result.SetupWizardCompleted);
    }

    [Fact]
    public void HomeShowsTheFirstStepNotDoneAndDoneMarksItComplete()
    {
        using var app = Create();
        var database = App.Services.GetRequiredService<AppDatabase>();
        // The steps are saved out of order; the next step shown is the lowest order not yet done,
        // which is order 1 here, so the done step at 0 is passed over.
        database.SaveStepAsync(new GuideStep { Title = "Read the letter", Body = "In the drawer.", SortOrder = 2 }).Wait();
        database.SaveStepAsync(new GuideStep { Title = "Call the bank", Body = "Ask for the branch.", SortOrder = 1 }).Wait();
        database.SaveStepAsync(new GuideStep { Title = "Already done", SortOrder = 0, IsCompleted = true }).Wait();
        app.Tap("Button: Skip setup");
        var home = app.Run("show");
        Assert.Contains("Label: 1 of 3 steps done", home);
        // Line endings are normalised so the match against a following line works on any platform.
        Assert.Contains("Label: Call the bank\n[", home.ReplaceLineEndings("\n"));
        Assert.Contains("Label: Ask for the branch.", home);

        // Ticking Home's box completes the step it shows, and Home moves on to the next open one.
        app.Run($"check {app.Find("CheckBox: [ ]")}");
        home = app.Run("show");
        Assert.Contains("Label: 2 of 3 steps done", home);
        Assert.Contains("Label: Read the letter", home);
        Assert.True(database.GetGuideStepsAsync().Result.Single(s => s.Title == "Call the bank").IsCompleted);

        app.Tap("Button: Open accounts");
        Assert.Contains("(AccountsPage)", app.Run("show"));
    }

    /// <summary>
    /// Starts the app on an optional data folder and enters the same code twice before tapping
    /// Create, which leaves the app on the wizard's first screen.
    /// </summary>
    static HeadlessApp Create(string? data = null)
    {
        var app = TestApp.Start(data);
        app.Type("Entry(Code)", "2468");
        app.Type("Entry(Repeat code)", "2468");
        app.Tap("Button: Create");
        return app;
    }
}
