/*
 * Wraps one lazily opened sqlite-net async connection that every read and write shares, and
 * reopens it after the database file disappears. Settings are key/value rows, and the profile is
 * spread over rows keyed "Profile." plus a property name, then rebuilt by reflection. Accounts,
 * categories, steps, contacts and documents each get list, find, save and delete calls, where an
 * Id of 0 means insert. Whole-guide calls export every table, replace every table inside one
 * transaction, or clear the user's content along with the stored document files.
 */
using System.Globalization;
using LeftForYou.Models;
using LeftForYou.Services;
using SQLite;

namespace LeftForYou.Data;

/// <summary>The guide's one SQLite file; every table and the AppSettings rows go through here.</summary>
public sealed class AppDatabase
{
    /// <summary>
    /// Cached connection; it is null until first use and again after CloseAsync.
    /// </summary>
    SQLiteAsyncConnection? _connection;

    public string DatabasePath => AppConnection.DatabaseFilePath;

    async Task<SQLiteAsyncConnection> GetConnectionAsync()
    {
        // The cached connection is reused only while the file is still on disk, so every call
        // checks the disk before touching the database.
        if (_connection is not null && File.Exists(DatabasePath))
            return _connection;

        // A reset deletes the file, so a missing file opens and seeds a fresh one.
        if (_connection is not null)
            await _connection.CloseAsync();
        DatabaseSchema.Initialize(DatabasePath);
        _connection = new SQLiteAsyncConnection(DatabasePath);
        return _connection;
    }

    /// <summary>
    /// Closing drops the cache, so the next call through GetConnectionAsync opens a new connection
    /// and sets the file up again if it is gone.
    /// </summary>
    public async Task CloseAsync()
    {
        if (_connection is null)
            return;
        await _connection.CloseAsync();
        _connection = null;
    }

    // Settings rows

    public async Task<string?> GetSettingAsync(string key)
    {
        var db = await GetConnectionAsync();
        // A key with no row gives null.
        return (await db.FindAsync<AppSetting>(key))?.Value;
    }

    public async Task SetSettingAsync(string key, string value)
    {
        var db = await GetConnectionAsync();
        // The key identifies the row, so writing an existing key overwrites its value instead of
        // adding a second row.
        await db.InsertOrReplaceAsync(new AppSetting { Key = key, Value = value });
    }

    public async Task<GuideProfile> GetProfileAsync()
    {
        var db = await GetConnectionAsync();
        // All settings rows are read once and indexed by key, and then each profile property looks
        // up "Profile." plus its own name.
        var rows = (await db.Table<AppSetting>().ToListAsync()).ToDictionary(r => r.Key, r => r.Value);
        var profile = new GuideProfile();
        foreach (var property in ProfileProperties)
        {
            // A property with no row keeps the default that a new GuideProfile gives it.
            if (!rows.TryGetValue("Profile." + property.Name, out var text))
                continue;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // The text is converted back with ChangeType and the invariant culture, mirroring
            // SaveProfileAsync, and empty text for a non-string type becomes null. For example, a
            // nullable int saved as null is stored as "" and read back as null, while "42" reads
            // back as 42.
            property.SetValue(profile, text.Length == 0 && type != typeof(string)
                ? null
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
        }

        return profile;
    }

    public async Task SaveProfileAsync(GuideProfile profile)
    {
        var db = await GetConnectionAsync();
        // Every property is written inside one transaction, so a failure partway through leaves
        // the old profile rows as they were.
        await db.RunInTransactionAsync(connection =>
        {
            foreach (var property in ProfileProperties)
            {
                var value = property.GetValue(profile);
                // Values are formatted with the invariant culture so GetProfileAsync can parse
                // them back whatever the device culture is; a null value is stored as an empty
                // string.
                connection.InsertOrReplace(new AppSetting
                {
                    Key = "Profile." + property.Name,
                    Value = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty
                });
            }
        });
    }

    // The code itself is never a row.
    static readonly System.Reflection.PropertyInfo[] ProfileProperties = typeof(GuideProfile).GetProperties()
        .Where(p => p.Name != nameof(GuideProfile.UnlockCode))
        .ToArray();

    /// <summary>
    /// Loads the whole profile only to return its WelcomeTitle.
    /// </summary>
    public async Task<string> GetStakeholderDisplayNameAsync() => (await GetProfileAsync()).WelcomeTitle;

    // Accounts and categories

    public async Task<List<AccountEntry>> GetAccountsAsync()
    {
        var db = await GetConnectionAsync();
        // Accounts with the same SortOrder fall back to alphabetical order of Title.
        return await db.Table<AccountEntry>().OrderBy(a => a.SortOrder).ThenBy(a => a.Title).ToListAsync();
    }

    public async Task<AccountEntry?> GetAccountAsync(int id)
    {
        var db = await GetConnectionAsync();
        return await db.FindAsync<AccountEntry>(id);
    }

    /// <summary>Accounts filed under one category, in their order.</summary>
    public async Task<List<AccountEntry>> GetAccountsByCategoryAsync(string category)
    {
        var db = await GetConnectionAsync();
        return await db.Table<AccountEntry>().Where(a => a.Category == category).OrderBy(a => a.SortOrder).ToListAsync();
    }

    /// <summary>Returns the number of rows written, so 0 means nothing was stored.</summary>
    public async Task<int> SaveAccountAsync(AccountEntry account)
    {
        var db = await GetConnectionAsync();
        // An Id of 0 marks an account that is not yet stored, so it is inserted. Any other Id
        // updates the row with that key, and updating a row that is gone writes 0 rows.
        return account.Id == 0 ? await db.InsertAsync(account) : await db.UpdateAsync(account);
    }

    public async Task DeleteAccountAsync(AccountEntry account)
    {
        var db = await GetConnectionAsync();
        await db.DeleteAsync(account);
    }

    public async Task<List<AccountCategory>> GetCategoriesAsync()
    {
        var db = await GetConnectionAsync();
        return await db.Table<AccountCategory>().OrderBy(c => c.SortOrder).ThenBy(c => c.Name).ToListAsync();
    }

    public async Task SaveCategoryAsync(AccountCategory category)
    {
        var db = await GetConnectionAsync();
        if (category.Id == 0)
            await db.InsertAsync(category);
        else
            await db.UpdateAsync(category);
    }

    public async Task<AccountCategory> GetOrCreateCategoryAsync(string name, string title, int sortOrder)
    {
        var db = await GetConnectionAsync();
        // Matches a category whose Name equals either the name or the title, so a category stored
        // under either wording is reused; a new category is stored under name only.
        var category = await db.Table<AccountCategory>().Where(c => c.Name == name || c.Name == title).FirstOrDefaultAsync();
        if (category is not null)
            return category;
        category = new AccountCategory { Name = name, SortOrder = sortOrder };
        await db.InsertAsync(category);
        return category;
    }

    /// <summary>
    /// Refuses a blank name, a stock category and a name another category already has; the
    /// accounts filed under the old name move with it.
    /// </summary>
    public async Task<bool> UpdateCategoryNameAsync(int id, string name)
    {
        // The name is trimmed first, so a name made only of spaces counts as blank.
        name = (name ?? string.Empty).Trim();
        var db = await GetConnectionAsync();
        var category = await db.FindAsync<AccountCategory>(id);
        if (name.Length == 0 || category is null || category.IsStock)
            return false;
        var all = await db.Table<AccountCategory>().ToListAsync();
        // The clash check ignores case and skips the category itself, so "bank" can be renamed to
        // "Bank" but not to the name of another category.
        if (all.Any(c => c.Id != id && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
            return false;
        // Accounts store their category's name as text, so they are moved to the new name before
        // the category row changes; the match on the old name is exact.
        await db.ExecuteAsync("UPDATE Accounts SET Category = ? WHERE Category = ?", name, category.Name);
        category.Name = name;
        await db.UpdateAsync(category);
        return true;
    }

    public async Task DeleteCategoryAsync(int id)
    {
        var db = await GetConnectionAsync();
        // Only the category row is removed; accounts filed under its name keep that text
        // unchanged.
        await db.DeleteAsync<AccountCategory>(id);
    }

    // Steps

    public async Task<List<GuideStep>> GetGuideStepsAsync()
    {
        var db = await GetConnectionAsync();
        // Steps with the same SortOrder fall back to ascending Id.
        return await db.Table<GuideStep>().OrderBy(s => s.SortOrder).ThenBy(s => s.Id).ToListAsync();
    }

    public async Task<GuideStep?> GetStepAsync(int id)
    {
        var db = await GetConnectionAsync();
        return await db.FindAsync<GuideStep>(id);
    }

    public async Task SaveStepAsync(GuideStep step)
    {
        var db = await GetConnectionAsync();
        if (step.Id == 0)
            await db.InsertAsync(step);
        else
            await db.UpdateAsync(step);
    }

    public async Task DeleteStepAsync(GuideStep step)
    {
        var db = await GetConnectionAsync();
        await db.DeleteAsync(step);
    }

    // Contacts

    public async Task<List<PersonContact>> GetContactsAsync()
    {
        var db = await GetConnectionAsync();
        return await db.Table<PersonContact>().OrderBy(c => c.Name).ToListAsync();
    }

    /// <summary>An id of 0, or one that is gone, gives a blank contact that saving adds.</summary>
    public async Task<PersonContact> GetContactAsync(int id)
    {
        var db = await GetConnectionAsync();
        return await db.FindAsync<PersonContact>(id) ?? new PersonContact();
    }

    public async Task SaveContactAsync(PersonContact contact)
    {
        var db = await GetConnectionAsync();
        if (contact.Id == 0)
            await db.InsertAsync(contact);
        else
            await db.UpdateAsync(contact);
    }

    public async Task DeleteContactAsync(PersonContact contact)
    {
        var db = await GetConnectionAsync();
        await db.DeleteAsync(contact);
    }

    // Documents

    public async Task<List<GuideDocument>> GetDocumentsAsync()
    {
        var db = await GetConnectionAsync();
        return await db.Table<GuideDocument>().OrderBy(d => d.Title).ToListAsync();
    }

    public async Task<GuideDocument?> GetDocumentAsync(int id)
    {
        var db = await GetConnectionAsync();
        return await db.FindAsync<GuideDocument>(id);
    }

    public async Task SaveDocumentAsync(GuideDocument document)
    {
        var db = await GetConnectionAsync();
        if (document.Id == 0)
            await db.InsertAsync(document);
        else
            await db.UpdateAsync(document);
    }

    public async Task DeleteDocumentAsync(GuideDocument document)
    {
        var db = await GetConnectionAsync();
        await db.DeleteAsync(document);
    }

    /// <summary>
    /// Looks up the account (by title) or contact (by name) that a step link names, without
    /// waiting, for the view that draws the step; none when nothing has that name.
    /// </summary>
    public int? FindLinkTargetId(StepLinkKind kind, string label)
    {
        // Runs synchronously on its own short-lived connection, separate from the cached async
        // one. A missing file returns null before any connection is opened on that path.
        if (!File.Exists(DatabasePath))
            return null;
        using var connection = new SQLiteConnection(DatabasePath);
        var ids = kind == StepLinkKind.Account
            ? connection.QueryScalars<int>("SELECT Id FROM Accounts WHERE Title = ? LIMIT 1", label)
            : connection.QueryScalars<int>("SELECT Id FROM Contacts WHERE Name = ? LIMIT 1", label);
        // Titles and names are compared exactly, and when several rows match, only the one row
        // SQLite returns is used.
        return ids.Count > 0 ? ids[0] : null;
    }

    // Whole-guide operations

    public async Task<LocalGuideData> ExportAllDataAsync()
    {
        // The tables are read one after another on the shared connection, not inside one
        // transaction.
        var db = await GetConnectionAsync();
        return new LocalGuideData
        {
            Version = GuideSettings.DataBackupVersion,
            Accounts = await db.Table<AccountEntry>().ToListAsync(),
            AccountCategories = await db.Table<AccountCategory>().ToListAsync(),
            AppSettings = await db.Table<AppSetting>().ToListAsync(),
            Steps = await db.Table<GuideStep>().ToListAsync(),
            Contacts = await db.Table<PersonContact>().ToListAsync(),
            Documents = await db.Table<GuideDocument>().ToListAsync()
        };
    }

    public async Task ReplaceAllDataAsync(LocalGuideData data)
    {
        var db = await GetConnectionAsync();
        // The deletes and inserts run in one transaction, so if any insert fails, every table
        // keeps its old rows.
        await db.RunInTransactionAsync(connection =>
        {
            connection.DeleteAll<AccountEntry>();
            connection.DeleteAll<AccountCategory>();
            connection.DeleteAll<AppSetting>();
            connection.DeleteAll<GuideStep>();
            connection.DeleteAll<PersonContact>();
            connection.DeleteAll<GuideDocument>();
            connection.InsertAll(data.Accounts);
            connection.InsertAll(data.AccountCategories);
            connection.InsertAll(data.AppSettings);
            connection.InsertAll(data.Steps);
            connection.InsertAll(data.Contacts);
            connection.InsertAll(data.Documents);
        });
    }

    /// <summary>
    /// Erases the steps, accounts, contacts and documents (with their files) and the profile's
    /// texts; the vault rows (the access code) and the categories stay.
    /// </summary>
    public async Task ClearAllUserGuideContentAsync()
    {
        var db = await GetConnectionAsync();
        await db.RunInTransactionAsync(connection =>
        {
            connection.DeleteAll<AccountEntry>();
            connection.DeleteAll<GuideStep>();
            connection.DeleteAll<PersonContact>();
            connection.DeleteAll<GuideDocument>();
            // The LIKE pattern matches every key that begins with the "Profile." prefix used by
            // SaveProfileAsync.
            connection.Execute("DELETE FROM AppSettings WHERE Key LIKE 'Profile.%'");
        });
        // The folder is removed only after the transaction commits, so a failed transaction leaves
        // both rows and files in place. A failure while deleting the folder happens after the rows
        // are already gone.
        var documents = Path.Combine(FileSystem.AppDataDirectory, DocumentStorageService.DocumentsFolderName);
        if (Directory.Exists(documents))
            Directory.Delete(documents, recursive: true);
    }
}
