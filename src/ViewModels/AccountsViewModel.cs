/*
 * Builds the accounts list page: LoadAsync reads all accounts and categories, makes one group per
 * category holding its accounts sorted by title, and puts every account whose category matches
 * none of them into a final Other Logins group. Each list item gets a subtitle made from the
 * website and the decrypted username and account number, and carries OpenCommand so tapping a card
 * opens its details. CanEdit is read from the session on each load and gates the add command.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

public partial class AccountsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    private readonly VaultService _vault;

    [ObservableProperty]
    private bool canEdit;

    [ObservableProperty]
    private bool hasAccounts;

    public ObservableCollection<AccountGroup> Groups { get; } = [];

    public AccountsViewModel(AppDatabase database, SessionService session, DialogService dialogs, VaultService vault)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
        _vault = vault;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        await LoadAsync();
    }

    [RelayCommand]
    private async Task OpenAsync(AccountListItem? item)
    {
        if (item == null)
        {
            return;
        }

        await GuideNavigation.AccountDetailAsync(item.Id);
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // Secrets are encrypted with the session's key, which a lock drops.
        if (!CanEdit)
        {
            return;
        }

        // An id of 0 opens the edit page on a new blank account.
        await Shell.Current.GoToAsync($"{AppRoutes.AccountEdit}?id=0");
    }

    private async Task LoadAsync()
    {
        // Recomputed on every load, so locking or unlocking takes effect the next time the list
        // refreshes.
        CanEdit = _session.IsUnlocked && !_session.EditingLocked;
        var accounts = await _database.GetAccountsAsync();
        var categories = await _database.GetCategoriesAsync();
        // Case-insensitive like the match below, so an account filed under work still counts as
        // grouped when the category is Work.
        var grouped = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Groups.Clear();

        foreach (var category in categories)
        {
            var categoryItems = accounts
                .Where(x => string.Equals(x.Category, category.Name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.Title)
                .Select(BuildItem)
                .ToList();

            // A category with no accounts still gets a group, with no rows.
            grouped.Add(category.Name);
            Groups.Add(new AccountGroup(category.Name, categoryItems));
        }

        // Accounts left over are ordered by their own category text, then by title.
        var uncategorizedItems = accounts
            .Where(x => !grouped.Contains(x.Category))
            .OrderBy(x => x.Category)
            .ThenBy(x => x.Title)
            .Select(BuildItem)
            .ToList();

        if (uncategorizedItems.Count > 0)
        {
            Groups.Add(new AccountGroup("Other Logins", uncategorizedItems));
        }

        // Counts every account, grouped or not.
        HasAccounts = accounts.Count > 0;
    }

    private AccountListItem BuildItem(AccountEntry account)
    {
        var subtitleParts = new List<string>();
        if (!string.IsNullOrWhiteSpace(account.WebsiteUrl))
        {
            subtitleParts.Add(account.WebsiteUrl);
        }

        // Username and account number are decrypted for display; blank or whitespace results are
        // left out.
        var username = _vault.UnprotectValue(account.UsernameEncrypted);
        if (!string.IsNullOrWhiteSpace(username))
        {
            subtitleParts.Add(username);
        }

        var accountNumber = _vault.UnprotectValue(account.AccountNumberEncrypted);
        if (!string.IsNullOrWhiteSpace(accountNumber))
        {
            subtitleParts.Add(accountNumber);
        }

        // Parts are joined with a bar, e.g. site, user and number give "site | user | number";
        // with no parts a fixed hint is shown.
        return new AccountListItem
        {
            Id = account.Id,
            Title = account.Title,
            Category = account.Category,
            Subtitle = subtitleParts.Count == 0 ? "Tap to open account details" : string.Join(" | ", subtitleParts),
            OpenCommand = OpenCommand
        };
    }
}
