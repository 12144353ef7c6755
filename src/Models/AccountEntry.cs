/*
 * Maps one saved account to a row of the Accounts table. Each row holds a title, category,
 * website, notes and sort position, plus three text columns named as encrypted and a marker that
 * links logins made by the setup wizard back to their page.
 */
using System.Runtime.CompilerServices;
using SQLite;

namespace LeftForYou.Models;

[Table("Accounts")]
public sealed class AccountEntry
{
    int _id;

    /// <summary>
    /// AutoIncrement leaves Id at 0 until sqlite-net assigns it on insert.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id
    {
        get => _id;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _id = value;
    }

    string _title = string.Empty;

    [MaxLength(200)]
    public string Title
    {
        get => _title;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _title = value;
    }

    /// <summary>
    /// The entry refers to its category by name text, not by AccountCategory.Id, and a new entry
    /// starts in Other.
    /// </summary>
    string _category = AccountCategories.Other;

    [MaxLength(80)]
    public string Category
    {
        get => _category;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _category = value;
    }

    string _websiteUrl = string.Empty;

    public string WebsiteUrl
    {
        get => _websiteUrl;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _websiteUrl = value;
    }

    /// <summary>
    /// These three columns default to empty; this type does no encryption itself, so their values
    /// are whatever callers put here.
    /// </summary>
    string _usernameEncrypted = string.Empty;

    public string UsernameEncrypted
    {
        get => _usernameEncrypted;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _usernameEncrypted = value;
    }

    string _passwordEncrypted = string.Empty;

    public string PasswordEncrypted
    {
        get => _passwordEncrypted;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _passwordEncrypted = value;
    }

    string _accountNumberEncrypted = string.Empty;

    public string AccountNumberEncrypted
    {
        get => _accountNumberEncrypted;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _accountNumberEncrypted = value;
    }

    string _notes = string.Empty;

    public string Notes
    {
        get => _notes;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _notes = value;
    }

    /// <summary>
    /// Ordering key among entries; nothing here keeps it unique.
    /// </summary>
    int _sortOrder;

    public int SortOrder
    {
        get => _sortOrder;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _sortOrder = value;
    }

    /// <summary>
    /// The setup wizard's name for a login it made (CredentialPages), so that it finds it again;
    /// empty for accounts added by hand.
    /// </summary>
    public string CredentialPage { get; set; } = string.Empty;
}
