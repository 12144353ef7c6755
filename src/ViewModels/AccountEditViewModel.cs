/*
 * Edits one account in a form: setting ItemId starts a load that fills the category list, fetches
 * the stored account (or a new blank one when none matches the id) and copies its fields into
 * bindable properties, decrypting username, password and account number through the vault. Saving
 * trims every field, encrypts the three secret fields again, writes the entry back and returns to
 * the previous page. The loaded entry in _account is shared by load and save, so SaveAsync writes
 * nothing until a load has completed. A backup is taken before the edit and again after a
 * successful write.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

public partial class AccountEditViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly VaultService _vault;
    private readonly DialogService _dialogs;
    private readonly DataBackupService _backup;
    private readonly ObservableCollection<string> _categories = [];
    /// <summary>
    /// The entry being edited, set by LoadAsync and changed in place by SaveAsync before it is
    /// written.
    /// </summary>
    private AccountEntry? _account;

    public ObservableCollection<string> Categories => _categories;

    // -1 until navigation sets the id, so an id of 0 (a new account) loads a blank one too.
    [ObservableProperty]
    private int itemId = -1;

    [ObservableProperty]
    private string accountTitle = string.Empty;

    [ObservableProperty]
    private string category = string.Empty;

    [ObservableProperty]
    private string websiteUrl = string.Empty;

    [ObservableProperty]
    private string username = string.Empty;

    [ObservableProperty]
    private string password = string.Empty;

    [ObservableProperty]
    private string accountNumber = string.Empty;

    [ObservableProperty]
    private string notes = string.Empty;

    public AccountEditViewModel(AppDatabase database, VaultService vault, DialogService dialogs, DataBackupService backup)
    {
        _database = database;
        _vault = vault;
        _dialogs = dialogs;
        _backup = backup;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        await _backup.BackupAppDataAsync("before_edit_account");

        // Null until a load has finished, so saving before then leaves the database untouched.
        if (_account == null)
        {
            return;
        }

        _account.Title = AccountTitle.Trim();
        _account.Category = Category.Trim();
        _account.WebsiteUrl = WebsiteUrl.Trim();
        // Secrets are stored only in encrypted form; an empty field is still passed through the
        // vault.
        _account.UsernameEncrypted = _vault.ProtectValue(Username.Trim());
        _account.PasswordEncrypted = _vault.ProtectValue(Password.Trim());
        _account.AccountNumberEncrypted = _vault.ProtectValue(AccountNumber.Trim());
        _account.Notes = Notes.Trim();

        var stored = await _database.SaveAccountAsync(_account);
        // A count of zero or less is treated as failure, and the form stays open with the edits
        // kept.
        if (stored <= 0)
        {
            await _dialogs.AlertAsync("Save failed", "The account could not be updated.");
            return;
        }

        // The second backup and the navigation back happen only after a successful write.
        await _backup.BackupAppDataAsync("after_edit_account");
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        await Shell.Current.GoToAsync("..");
    }

    partial void OnItemIdChanged(int value)
    {
        // The load is started without awaiting, so the setter returns at once and the fields fill
        // in when the database calls finish.
        _ = LoadAsync(value);
    }

    private async Task LoadAsync(int id)
    {
        // Categories are loaded first so the picker has its choices before Category is set below.
        await LoadCategoriesAsync();

        // An id with no stored account, such as 0 from the add button, yields a new blank entry,
        // so _account is never null after this line.
        _account = await _database.GetAccountAsync(id) ?? new AccountEntry();
        if (_account == null)
        {
            return;
        }

        AccountTitle = _account.Title;
        Category = _account.Category;
        WebsiteUrl = _account.WebsiteUrl;
        Username = _vault.UnprotectValue(_account.UsernameEncrypted) ?? string.Empty;
        // The password is decrypted only when the stored value passes IsProtected and shows as
        // empty otherwise, while username and account number are decrypted without that check.
        Password = _vault.IsProtected(_account.PasswordEncrypted)
            ? _vault.UnprotectValue(_account.PasswordEncrypted) ?? string.Empty
            : string.Empty;
        AccountNumber = _vault.UnprotectValue(_account.AccountNumberEncrypted) ?? string.Empty;
        Notes = _account.Notes;
    }

    public async Task LoadCategoriesAsync()
    {
        var categories = await _database.GetCategoriesAsync();

        // Clearing the list clears the picker's choice, so the chosen category is put back.
        var selected = Category;
        _categories.Clear();
        foreach (var category in categories)
        {
            _categories.Add(category.Name);
        }

        Category = selected;
    }
}
