/*
 * Shapes account list data for display: AccountGroup takes a category name and its items and packs
 * the items two per AccountCardRow, so a view can lay cards out in two columns. Each
 * AccountListItem carries the command it runs when opened.
 */
using CommunityToolkit.Mvvm.Input;

namespace LeftForYou.ViewModels;

public sealed class AccountListItem
{
    public int Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public string Subtitle { get; init; } = string.Empty;
    public IRelayCommand<AccountListItem>? OpenCommand { get; init; }
}

public sealed class AccountCardRow
{
    public AccountListItem Left { get; init; } = new();
    public AccountListItem? Right { get; init; }
    /// <summary>
    /// False only for the last row of a group with an odd number of items.
    /// </summary>
    public bool HasRight => Right != null;
}

public sealed class AccountGroup
{
    public AccountGroup(string name, IEnumerable<AccountListItem> items)
    {
        Name = name;
        // A list passed in is used as is; any other sequence is copied once so it can be indexed.
        Rows = BuildRows(items as IReadOnlyList<AccountListItem> ?? items.ToList());
    }

    public string Name { get; }
    public IReadOnlyList<AccountCardRow> Rows { get; }

    private static IReadOnlyList<AccountCardRow> BuildRows(IReadOnlyList<AccountListItem> items)
    {
        // Capacity is half the count rounded up, e.g. 5 items give 3 rows, the last holding one
        // card.
        var rows = new List<AccountCardRow>((items.Count + 1) / 2);
        for (var index = 0; index < items.Count; index += 2)
        {
            rows.Add(new AccountCardRow
            {
                Left = items[index],
                Right = index + 1 < items.Count ? items[index + 1] : null
            });
        }

        return rows;
    }
}
