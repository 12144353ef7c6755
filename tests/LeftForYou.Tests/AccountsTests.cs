/*
 * Drives the headless app through the accounts area: grouping in the view model and on screen, the
 * detail page's copy, show, open, edit and remove buttons, the editor's storage of secrets, and
 * the categories page. Tests either call services from App.Services on the UI thread through
 * app.Ui.Invoke, or send text commands and match the printed screen lines such as "Tap: Alpha" or
 * "ALERT …". Answers for alerts are queued with Answer before the tap that raises the alert, and
 * each alert takes the oldest one, so their order has to follow the alerts' order.
 */
using HeadlessHost;
using LeftForYou.Models;
using LeftForYou.Services;
using LeftForYou.ViewModels;
using static LeftForYou.Tests.StepsTests;

namespace LeftForYou.Tests;

/// <summary>The account cards, an account's detail, its editor and the categories page.</summary>
public class AccountsTests
{
    /// <summary>
    /// Looked up from App.Services on every use rather than cached.
    /// </summary>
    static VaultService Vault => App.Services.GetRequiredService<VaultService>();

    /// <summary>
    /// The username, account number and password are each passed through ProtectValue before
    /// saving, so what is stored is the vault's output and the screen can only show them after the
    /// app unprotects them; the password defaults to empty.
    /// </summary>
    internal static void SeedAccount(HeadlessApp app, string title, string category, string password = "") => Db(app, db =>
        db.SaveAccountAsync(new AccountEntry
        {
            Title = title,
            Category = category,
            WebsiteUrl = "example.com",
            UsernameEncrypted = Vault.ProtectValue("alice"),
            PasswordEncrypted = Vault.ProtectValue(password),
            AccountNumberEncrypted = Vault.ProtectValue("12345"),
        }));

    /// <summary>
    /// The category match ignores case, so 'banking' joins Banking; Alpha sorts before Zeta, and
    /// 'Travel' ends up under 'Other Logins'.
    /// </summary>
    [Fact]
    public void Accounts_AreGroupedByCategory_AndACardOpensItsDetail()
    {
        using var app = TestApp.StartAtHome();
        SeedAccount(app, "Zeta", AccountCategories.Banking);
        SeedAccount(app, "Alpha", "banking");
        SeedAccount(app, "Mail", AccountCategories.EmailAndDigital);
        SeedAccount(app, "Airline", "Travel");

        // Each group's rows hold a Left and a Right slot; these are flattened into one
        // comma-joined title list per group name, and OfType drops the empty slots because it
        // skips nulls.
        var groups = app.Ui.Invoke(async () =>
        {
            var vm = App.Services.GetRequiredService<AccountsViewModel>();
            await vm.RefreshCommand.ExecuteAsync(null);
            return vm.Groups.ToDictionary(g => g.Name, g => string.Join(",", g.Rows.SelectMany(r => new[] { r.Left, r.Right }).OfType<AccountListItem>().Select(i => i.Title)));
        }).GetAwaiter().GetResult();
        Assert.Equal("Alpha,Zeta", groups[AccountCategories.Banking]);
        Assert.Equal("Mail", groups[AccountCategories.EmailAndDigital]);
        Assert.Equal("Airline", groups["Other Logins"]);

        app.Tap("Tab: Accounts");
        // The pattern needs Banking's label right before Alpha's tap line, Zeta after it, and
        // Airline right after the 'Other Logins' label, so it checks both the order of the groups
        // and the order within a group.
        Assert.Matches(@"Label: Banking\n\[\d+\] Tap: Alpha\n(.|\n)*Tap: Zeta(.|\n)*Label: Other Logins\n\[\d+\] Tap: Airline", app.Run("show"));
        // A card shows the website, username and account number joined by ' | ', already
        // unprotected.
        Assert.Contains("Label: example.com | alice | 12345", app.Run("show"));
        app.Tap("Tap: Zeta");
        Assert.Contains("== Zeta (AccountDetailPage)", app.Run("show"));
    }

    [Fact]
    public void AccountDetail_CopiesShowsHidesOpensEditsAndRemoves()
    {
        using var app = TestApp.StartAtHome();
        SeedAccount(app, "My Bank", AccountCategories.Banking, "s3cret");
        app.Tap("Tab: Accounts");
        app.Tap("Tap: My Bank");
        // The six-character password shows as eight dots, not one dot per character.
        Assert.Contains("Label: ••••••••", app.Run("show"));

        // Answers are dequeued in order, so the later 'no' for Remove only works if all three of
        // these yeses were used up by the alerts before it.
        app.Answer("yes", "yes", "yes");
        Assert.Contains("CLIPBOARD s3cret", app.Tap("Button: Copy password"));
        Assert.Contains("CLIPBOARD alice", app.Tap("Button: Copy username"));
        Assert.Contains("CLIPBOARD 12345", app.Tap("Button: Copy number"));
        app.Tap("Button: Show password");
        Assert.Matches(@"Label: s3cret\n\[\d+\] Button: Hide password", app.Run("show"));
        app.Tap("Button: Hide password");
        Assert.Contains("Label: ••••••••", app.Run("show"));
        // The stored 'example.com' is opened with an https scheme, and Uri prints the bare host
        // with a trailing slash.
        Assert.Contains("LAUNCH https://example.com/", app.Tap("Button: Open website"));

        app.Tap("Button: Edit");
        // The editor shows the password unprotected in an entry that has no placeholder.
        Assert.Contains("Entry(): s3cret", app.Run("show"));
        app.Tap("Button: Cancel");

        // With 'no' the removal is declined and the detail page stays; with 'yes' the app returns
        // to the list and storage holds no account.
        app.Answer("no");
        Assert.Contains("ALERT Remove account | Remove 'My Bank' from the guide?", app.Tap("Button: Remove"));
        Assert.Contains("(AccountDetailPage)", app.Run("show"));
        app.Answer("yes");
        app.Tap("Button: Remove");
        Assert.Contains("(AccountsPage)", app.Run("show"));
        Assert.Empty(Db(app, db => db.GetAccountsAsync()));
    }

    [Fact]
    public void AccountEdit_StoresSecretsAsCiphertext_WithBackupsBeforeAndAfter()
    {
        // A data folder of its own lets the test list the backups written during the edit.
        var data = Directory.CreateTempSubdirectory("lfy-test-").FullName;
        using var app = TestApp.StartAtHome(dataDir: data);
        app.Tap("Tab: Accounts");
        app.Tap("Button: Add an account");
        // A new account starts in the Other category.
        Assert.Contains("Picker(): Other |", app.Run("show"));
        app.Type("Entry(e.g. Electric company)", "Power Co");
        app.Pick("Picker()", AccountCategories.Bills);
        app.Type("Entry(https://)", "power.example");
        // These entries have no placeholder to find them by, so each is addressed as the element
        // numbered one after its label.
        app.Run($"type {app.Find("Label: Username") + 1} bob");
        app.Run($"type {app.Find("Label: Password") + 1} pw-123");
        app.Run($"type {app.Find("Label: Account number") + 1} 998");
        app.Tap("Button: Save account");
        Assert.Contains("Tap: Power Co", app.Run("show"));

        var account = Db(app, db => db.GetAccountsAsync()).Single();
        Assert.Equal(("Power Co", AccountCategories.Bills, "power.example"), (account.Title, account.Category, account.WebsiteUrl));
        string[] secrets = [account.UsernameEncrypted, account.PasswordEncrypted, account.AccountNumberEncrypted];
        // No stored secret may contain its plain value or be empty, which shows that each one went
        // through the vault.
        Assert.DoesNotContain(secrets, s => s.Contains("bob") || s.Contains("pw-123") || s.Contains("998") || s.Length == 0);
        // Unprotecting on the UI thread brings back the typed values in the same order.
        Assert.Equal(["bob", "pw-123", "998"], app.Ui.Invoke(() => secrets.Select(Vault.UnprotectValue).ToArray()));
        // The edit leaves one backup before and one after, told apart by their name prefixes.
        var backups = Directory.GetFiles(Path.Combine(data, DataBackupService.BackupsFolderName)).Select(Path.GetFileName).ToList();
        Assert.Contains(backups, f => f!.StartsWith("before_edit_account_"));
        Assert.Contains(backups, f => f!.StartsWith("after_edit_account_"));

        // A form that is cancelled leaves no second account.
        app.Tap("Button: Add an account");
        app.Type("Entry(e.g. Electric company)", "Never saved");
        app.Tap("Button: Cancel");
        Assert.Single(Db(app, db => db.GetAccountsAsync()));
    }

    [Fact]
    public void Categories_AddRenameDeleteAndUndo_FromSettings()
    {
        using var app = TestApp.StartAtHome();
        app.Tap("Tab: Settings");
        app.Tap("Button: Account categories");
        // Only the default categories exist at first, and they show no rename button.
        Assert.DoesNotContain("Button: ✏", app.Run("show"));

        app.Tap("Button: Add category");
        app.Type("Entry(New category name)", "Pets");
        app.Tap("Button: Add category");
        app.Type("Entry(New category name)", "pets");
        // The duplicate check ignores case: 'pets' is refused after 'Pets' was added.
        Assert.Contains("ALERT Duplicate | A category named 'pets' already exists.", app.Tap("Button: Add category"));
        Assert.Matches(@"Entry\(\): Pets\n\[\d+\] Button: ✏\n\[\d+\] Button: 🗑", app.Run("show"));

        // 'Pet care' is queued before ✏ is tapped, as the answer to the rename prompt.
        app.Answer("Pet care");
        app.Tap("Button: ✏");
        // 'yes' confirms the delete; 'no' on the following Deleted alert gives false, since it is
        // neither yes nor the Accept text OK, and that choice is Undo, so the category comes back.
        app.Answer("yes", "no");
        Assert.Contains("ALERT Deleted 🗑 | Pet care 🗑 | OK / Undo", app.Tap("Button: 🗑"));
        Assert.Contains("Entry(): Pet care", app.Run("show"));
        // Two yeses confirm the delete and then take OK, so the deletion stays.
        app.Answer("yes", "yes");
        app.Tap("Button: 🗑");
        Assert.DoesNotContain("Pet care", app.Run("show"));
        // Once Pet care is gone the list is exactly the defaults, in their order.
        Assert.Equal(AccountCategories.Defaults, Db(app, db => db.GetCategoriesAsync()).Select(c => c.Name));

        app.Tap("Button: Back to Settings");
        Assert.Contains("(SettingsPage)", app.Run("show"));
    }

    /// <summary>
    /// The four rows: a free name is taken; ' bills ' clashes with Bills after trimming and
    /// ignoring case; a blank name is refused; a stock category keeps its name.
    /// </summary>
    [Theory]
    [InlineData("Pets", "Pet care", true)]
    [InlineData("Pets", " bills ", false)]
    [InlineData("Pets", "  ", false)]
    [InlineData(AccountCategories.Bills, "Money", false)]
    public void CategoryRename_RefusesBlankDuplicateAndStock_AndMovesItsAccounts(string from, string to, bool renamed)
    {
        using var app = TestApp.StartAtHome();
        Db(app, db => db.SaveCategoryAsync(new AccountCategory { Name = "Pets", SortOrder = 9 }));
        SeedAccount(app, "Vet", from);
        var id = Db(app, db => db.GetCategoriesAsync()).Single(c => c.Name == from).Id;

        // The rename's own result must say whether it happened.
        Assert.Equal(renamed, Db(app, db => db.UpdateCategoryNameAsync(id, to)));
        // The expected name is the trimmed new name when renamed, otherwise the old one: ("Pets",
        // "Pet care", true) gives "Pet care", and (Bills, "Money", false) gives Bills.
        var name = renamed ? to.Trim() : from;
        // The category keeps its Id, and only the Bills row is stock.
        Assert.Contains(Db(app, db => db.GetCategoriesAsync()), c => c.Id == id && c.Name == name && c.IsStock == (name == AccountCategories.Bills));
        // The seeded account's category follows the name the category ends up with.
        Assert.Equal(name, Db(app, db => db.GetAccountsAsync()).Single().Category);
    }
}
