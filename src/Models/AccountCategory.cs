/*
 * Holds the seven built-in category names and the SQLite row for a user category; a row counts as
 * stock when its Name exactly matches one of those names.
 */
using System.Runtime.CompilerServices;
using SQLite;

namespace LeftForYou.Models;

public static class AccountCategories
{
    public const string Bills = "Bills";
    public const string Banking = "Banking";
    public const string Insurance = "Insurance";
    public const string EmailAndDigital = "Email & digital";
    public const string Government = "Government";
    public const string Legal = "Legal";
    public const string Other = "Other";
    static readonly IReadOnlyList<string> _defaults =
    [
        Bills,
        Banking,
        Insurance,
        EmailAndDigital,
        Government,
        Legal,
        Other
    ];
    /// <summary>
    /// Initialized once to the same list as _defaults. The match behind IsStock is ordinal and
    /// case-sensitive, so a category named "bills" is not stock.
    /// </summary>
    public static IReadOnlyList<string> Defaults
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get;
    } = _defaults;
}

/// <summary>User-managed dropdown for account grouping.</summary>
[Table("AccountCategories")]
public sealed class AccountCategory
{
    int _id;

    /// <summary>
    /// sqlite-net fills Id on insert, so a new category has 0 until then.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id
    {
        get => _id;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _id = value;
    }

    string _name = string.Empty;

    /// <summary>
    /// Same 80-character limit as AccountEntry.Category, which stores a category by this name.
    /// </summary>
    [MaxLength(80)]
    public string Name
    {
        get => _name;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _name = value;
    }

    int _sortOrder;

    public int SortOrder
    {
        get => _sortOrder;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _sortOrder = value;
    }

    /// <summary>The seeded defaults, which can't be renamed or deleted.</summary>
    [Ignore]
    public bool IsStock => AccountCategories.Defaults.Contains(Name);
}
