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

    [ObservableProperty]
    private bool canEdit;

    [ObservableProperty]
    private bool hasAccounts;

    public ObservableCollection<AccountGroup> Groups { get; } = [];

    public AccountsViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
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

        await Shell.Current.GoToAsync($"accountedit?id={item.Id}");
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        await Shell.Current.GoToAsync("accountedit?id=0");
    }

    private async Task LoadAsync()
    {
        var user = _session.CurrentUser;
        if (user == null)
        {
            return;
        }

        var accounts = await _database.GetAccountsAsync(user.Id);
        var categories = await _database.GetCategoriesAsync();
        var grouped = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Groups.Clear();

        foreach (var category in categories)
        {
            var categoryItems = accounts
                .Where(x => string.Equals(x.Category, category.Name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.AccountTitle)
                .Select(BuildItem)
                .ToList();

            grouped.Add(category.Name);
            Groups.Add(new AccountGroup(category.Name, categoryItems));
        }

        var uncategorizedItems = accounts
            .Where(x => !grouped.Contains(x.Category))
            .OrderBy(x => x.Category)
            .ThenBy(x => x.AccountTitle)
            .Select(BuildItem)
            .ToList();

        if (uncategorizedItems.Count > 0)
        {
            Groups.Add(new AccountGroup("Other Logins", uncategorizedItems));
        }

        HasAccounts = accounts.Count > 0;
    }

    private AccountListItem BuildItem(AccountEntry account)
    {
        var subtitleParts = new List<string>();
        if (!string.IsNullOrWhiteSpace(account.WebsiteUrl))
        {
            subtitleParts.Add(account.WebsiteUrl);
        }

        if (!string.IsNullOrWhiteSpace(account.Username))
        {
            subtitleParts.Add(account.Username);
        }

        if (!string.IsNullOrWhiteSpace(account.AccountNumber))
        {
            subtitleParts.Add(account.AccountNumber);
        }

        return new AccountListItem
        {
            Id = account.Id,
            Title = account.AccountTitle,
            Category = account.Category,
            Subtitle = subtitleParts.Count == 0 ? "Tap to open account details" : string.Join(" | ", subtitleParts),
            OpenCommand = OpenCommand
        };
    }
}
