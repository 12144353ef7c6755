/*
 * Exercises Settings: the profile fields and phone region saved across restarts, locking and
 * unlocking the saved area, changing the code, the install id and erasing, plus the navigation
 * strip and the region lookup. StartAtSettings starts a fresh app already at Home with the given
 * code, or restarts on an existing folder and unlocks through the gate. Either way it then taps
 * the strip's Settings entry. Button and alert texts are matched exactly as the app shows them.
 */
using LeftForYou.Controls;
using LeftForYou.Services;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Tests;

/// <summary>Settings (profile, region, lock, code, install id, erase) and the navigation strip.</summary>
public class SettingsTests
{
    /// <summary>Types into the box shown under a field's label.</summary>
    static void Fill(HeadlessHost.HeadlessApp app, string label, string text) =>
        app.Run($"type {app.Find("Label: " + label) + 1} {text}");

    static HeadlessHost.HeadlessApp StartAtSettings(string code = "1234", string? data = null)
    {
        // With no data folder, StartAtHome sets the code itself. An existing folder starts at the
        // gate, which is unlocked here by hand.
        var app = data is null ? TestApp.StartAtHome(code) : TestApp.Start(data);
        if (data is not null)
        {
            app.Type("Entry(Code)", code);
            app.Tap("Button: Unlock");
        }

        app.Tap("Tap: Settings");
        return app;
    }

    [Fact]
    public void TheProfileAndPhoneRegionAreSavedAndReadBackAfterARestart()
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using (var app = TestApp.StartAtHome("1234", data))
        {
            app.Tap("Tap: Settings");
            Fill(app, "Who this guide is for", "Mia");
            Fill(app, "Your name", "Tom");
            Fill(app, "Home title", "For Mia");
            Fill(app, "Letter to your loved one", "Dear Mia");
            Fill(app, "Hint", "our dog");
            app.Pick("Picker(Country)", "日本");
            app.Answer("ok");
            Assert.Contains("ALERT 收藏 | 已经悄悄存好啦～", app.Tap("Button: Save"));
        }

        using (var app = TestApp.Start(data))
        {
            app.Type("Entry(Code)", "1234");
            app.Tap("Button: Unlock");
            var home = app.Run("show");
            // The trailing newline makes the match take the whole title line.
            Assert.Contains("Label: For Mia\n", home);
            Assert.Contains("Label: Dear Mia", home);
            app.Tap("Tap: Settings");
            var settings = app.Run("show");
            Assert.Contains("Picker(Country): 日本 |", settings);
            Assert.Contains("Entry(): Tom", settings);
            Assert.Contains("Entry(): our dog", settings);
        }
    }

    [Fact]
    public void LockingStopsEditsAndEraseAndUnlockingAsksForTheCode()
    {
        using var app = StartAtSettings();
        app.Tap("Button: 锁定保存区");
        // Locking clears IsUnlocked, and erase is then refused with an alert.
        Assert.False(App.Services.GetRequiredService<SessionService>().IsUnlocked);
        app.Answer("ok");
        Assert.Contains("ALERT 保存区已锁定", app.Tap("Button: Erase the local guide"));

        // A wrong code is refused, "ok" closes the error, and the button still offers to unlock.
        app.Answer("9999", "ok");
        var wrong = app.Tap("Button: 解锁保存区");
        Assert.Contains("ALERT Unlock | That code is not right.", wrong);
        Assert.Contains("Button: 解锁保存区", app.Run("show"));

        app.Answer("1234");
        app.Tap("Button: 解锁保存区");
        Assert.Contains("Button: 锁定保存区", app.Run("show"));
        var session = App.Services.GetRequiredService<SessionService>();
        // Unlocking with the right code sets both flags back.
        Assert.True(session.IsUnlocked && !session.EditingLocked);
    }

    [Fact]
    public void AfterALockAndARestart_TheRightCodeOpensTheAccountSecrets()
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using (var app = TestApp.StartAtHome("1234", data))
        {
            AccountsTests.SeedAccount(app, "My Bank", Models.AccountCategories.Banking, "s3cret");
            app.Tap("Tap: Settings");
            app.Tap("Button: 锁定保存区");
        }

        // Unlocking at the gate after the restart also opens the saved area, so the locked state
        // does not carry over and the stored password can be read.
        using (var app = StartAtSettings(data: data))
        {
            Assert.Contains("Button: 锁定保存区", app.Run("show"));
            app.Tap("Tab: Accounts");
            app.Tap("Tap: My Bank");
            app.Tap("Button: Show password");
            var detail = app.Run("show");
            Assert.Contains("Label: alice", detail);
            Assert.Contains("Label: s3cret", detail);
        }
    }

    [Theory]
    [InlineData("5678", "5679", "ALERT 两次不一样呀")]
    [InlineData("5", "5", "ALERT 暗码太短啦")]
    public void ChangeCodeRefusesAMismatchOrATooShortCode(string code, string repeat, string alert)
    {
        using var app = StartAtSettings();
        Fill(app, "New code", code);
        Fill(app, "Type it again", repeat);
        app.Answer("ok");
        Assert.Contains(alert, app.Tap("Button: Change code"));
        // After a refused change, the original code still unlocks the vault.
        Assert.True(App.Services.GetRequiredService<VaultService>().UnlockAsync("1234").Result);
    }

    [Fact]
    public void ANewCodeUnlocksAfterARestartAndTheOldOneNoLonger()
    {
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using (var app = TestApp.StartAtHome("1234", data))
        {
            app.Tap("Tap: Settings");
            Fill(app, "New code", "5678");
            Fill(app, "Type it again", "5678");
            app.Answer("ok");
            // A change that succeeds shows the same confirmation title as a profile save.
            Assert.Contains("ALERT 收藏", app.Tap("Button: Change code"));
        }

        using (var app = TestApp.Start(data))
        {
            app.Type("Entry(Code)", "1234");
            app.Tap("Button: Unlock");
            // The old code leaves the app on the gate.
            Assert.Contains("(GatePage)", app.Run("show"));
            app.Type("Entry(Code)", "5678");
            app.Tap("Button: Unlock");
            Assert.Contains("== Home (HomePage)", app.Run("show"));
        }
    }

    [Fact]
    public void TheInstallIdIsCopiedAndATypedIdIsAdopted()
    {
        using var app = StartAtSettings();
        // "D" is the hyphenated 36-character form that the clipboard output and the typed id use.
        var id = App.Services.GetRequiredService<InstallIdService>().CurrentId.ToString("D");
        app.Answer("ok");
        Assert.Contains("CLIPBOARD " + id, app.Tap("Button: Copy install id"));

        var other = Guid.NewGuid().ToString("D");
        // Typing ends with the box losing focus, which applies the id (as "Use this install id" does).
        app.Type("Entry(xxxxxxxx", other);
        Assert.Equal(other, App.Services.GetRequiredService<InstallIdService>().CurrentId.ToString("D"));
        // Adopting another id sends the app back to the gate.
        Assert.Contains("(GatePage)", app.Run("show"));
    }

    [Fact]
    public void EraseEmptiesTheGuideAndShowsTheGate()
    {
        using var app = StartAtSettings();
        Fill(app, "Home title", "Gone soon");
        app.Answer("ok");
        app.Tap("Button: Save");
        // "yes" confirms the erase and "ok" closes the alert that follows.
        app.Answer("yes", "ok");
        app.Tap("Button: Erase the local guide");
        Assert.Contains("(GatePage)", app.Run("show"));
        // The home title saved just before the erase is empty afterwards.
        Assert.Equal(string.Empty, App.Services.GetRequiredService<Data.AppDatabase>().GetProfileAsync().Result.WelcomeTitle);
    }

    [Fact]
    public void EachStripButtonOpensItsSectionHighlighted()
    {
        using var app = TestApp.StartAtHome();
        // Each pair is a strip label and the page type it opens. Home comes last.
        foreach (var (button, page) in new[] { ("Steps", "StepsPage"), ("Accounts", "AccountsPage"), ("Contacts", "ContactsPage"), ("Files", "DocumentsPage"), ("Settings", "SettingsPage"), ("Home", "HomePage") })
        {
            app.Tap("Tap: " + button);
            Assert.Contains($"({page})", app.Run("show"));
            // On the UI thread, this finds the page's single MainNavStrip and collects the
            // semantic descriptions of its Borders painted in the highlight colour. Exactly one
            // must be lit, and it must be the tapped button.
            var lit = app.Ui.Invoke(() => ((IVisualTreeElement)Shell.Current.CurrentPage).GetVisualTreeDescendants()
                .OfType<MainNavStrip>().Single().GetVisualTreeDescendants().OfType<Border>()
                .Where(b => Color.FromArgb("#3D5A45").Equals(b.BackgroundColor)).Select(b => SemanticProperties.GetDescription(b)).ToArray());
            Assert.Equal([button], lit);
        }
    }

    /// <summary>
    /// A code matches regardless of case, a country's native name also matches, and surrounding
    /// spaces are trimmed. An unknown name or null falls back to US.
    /// </summary>
    [Theory]
    [InlineData("jp", "JP")]
    [InlineData("日本", "JP")]
    [InlineData(" gb ", "GB")]
    [InlineData("Narnia", "US")]
    [InlineData(null, "US")]
    public void PhoneRegionResolvesByCodeOrNameElseTheDefault(string? given, string code) =>
        Assert.Equal(code, PhoneRegionCatalog.ResolveOrDefault(given).Code);
}
