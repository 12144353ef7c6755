/*
 * Shows one stored account for reading. LoadAsync fetches it by ItemId and decrypts its username,
 * password and account number through the vault. Commands copy values, open the website, go to the
 * edit page or remove the account. The password is held in a private field and reaches the view
 * only through PasswordDisplay, masked until the user toggles it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Diagnostics;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

public partial class AccountDetailViewModel : BaseViewModel
{
    private const string HiddenPassword = "••••••••";

    private readonly AppDatabase _database;
    private readonly VaultService _vault;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    private AccountEntry? _account;
    /// <summary>
    /// The decrypted password, kept out of every bindable property; it is empty when the account
    /// has no password.
    /// </summary>
    private string _password = string.Empty;

    [ObservableProperty]
    private int itemId;

    [ObservableProperty]
    private string accountTitle = string.Empty;

    [ObservableProperty]
    private string category = string.Empty;

    [ObservableProperty]
    private string websiteUrl = string.Empty;

    [ObservableProperty]
    private string username = string.Empty;

    [ObservableProperty]
    private string accountNumber = string.Empty;

    [ObservableProperty]
    private string notes = string.Empty;

    [ObservableProperty]
    private bool isPasswordShown;

    [ObservableProperty]
    private bool canEdit;

    public string BackButtonText => "Back to accounts";

    public bool HasWebsite => !string.IsNullOrWhiteSpace(WebsiteUrl);

    /// <summary>
    /// Shows the real text when the toggle is on or when there is nothing to hide, so an empty
    /// password shows as empty rather than as dots.
    /// </summary>
    public string PasswordDisplay => IsPasswordShown || _password.Length == 0 ? _password : HiddenPassword;

    public string PasswordToggleText => IsPasswordShown ? "Hide password" : "Show password";

    public AccountDetailViewModel(AppDatabase database, VaultService vault, SessionService session, DialogService dialogs)
    {
        _database = database;
        _vault = vault;
        _session = session;
        _dialogs = dialogs;
    }

    partial void OnWebsiteUrlChanged(string value) => OnPropertyChanged(nameof(HasWebsite));

    partial void OnIsPasswordShownChanged(bool value)
    {
        OnPropertyChanged(nameof(PasswordDisplay));
        OnPropertyChanged(nameof(PasswordToggleText));
    }

    /// <summary>Reads the account; its secrets are shown decrypted with the session's key.</summary>
    public override async Task LoadAsync()
    {
        CanEdit = _session.IsUnlocked && !_session.EditingLocked;
        // ItemId must be set before this runs; an id with no matching row leaves every field as it
        // was.
        _account = await _database.GetAccountAsync(ItemId);
        if (_account is null)
            return;

        ClientContext.Current.AccountId = _account.Id;
        AccountTitle = _account.Title;
        Title = _account.Title;
        Category = _account.Category;
        WebsiteUrl = _account.WebsiteUrl;
        // A value the vault returns as null shows as an empty string.
        Username = _vault.UnprotectValue(_account.UsernameEncrypted) ?? string.Empty;
        _password = _vault.UnprotectValue(_account.PasswordEncrypted) ?? string.Empty;
        AccountNumber = _vault.UnprotectValue(_account.AccountNumberEncrypted) ?? string.Empty;
        Notes = _account.Notes;
        IsPasswordShown = false;
        // Raised by hand because IsPasswordShown may already have been false, in which case its
        // change handler does not run even though _password has just changed.
        OnPropertyChanged(nameof(PasswordDisplay));
    }

    [RelayCommand]
    private void TogglePassword() => IsPasswordShown = !IsPasswordShown;

    [RelayCommand]
    private Task CopyUsernameAsync() => CopyAsync("Username", Username);

    [RelayCommand]
    private Task CopyPasswordAsync() => CopyAsync("Password", _password);

    [RelayCommand]
    private Task CopyAccountNumberAsync() => CopyAsync("Account number", AccountNumber);

    private async Task CopyAsync(string what, string value)
    {
        await Clipboard.Default.SetTextAsync(value);
        await _dialogs.FlashAsync("Copied", $"{what} copied.");
    }

    [RelayCommand]
    private async Task OpenWebsiteAsync()
    {
        var url = WebsiteUrl.Trim();
        // An address typed without its scheme opens as https.
        if (!url.Contains("://", StringComparison.Ordinal))
            url = "https://" + url;
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        else
            await _dialogs.AlertAsync("Website", "This website address can't be opened.");
    }

    /// <summary>
    /// For example, an ItemId of 7 navigates to "accountedit?id=7".
    /// </summary>
    [RelayCommand]
    private Task EditAsync() => Shell.Current.GoToAsync($"{AppRoutes.AccountEdit}?id={ItemId}");

    [RelayCommand]
    private async Task DeleteAsync()
    {
        // Nothing happens when no account is loaded or when the user declines the prompt.
        if (_account is null || !await _dialogs.ConfirmAsync("Remove account", $"Remove '{_account.Title}' from the guide?"))
            return;

        // After the row is removed the page pops back, since the account it shows no longer
        // exists.
        await _database.DeleteAccountAsync(_account);
        await GoBackAsync();
    }

    [RelayCommand]
    private Task GoBackAsync() => Shell.Current.GoToAsync("..");
}
