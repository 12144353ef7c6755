/*
 * Runs a nine-screen first-run setup: a choice screen, a privacy notice, names, then email, phone,
 * authenticator, bank and utility logins, and a done screen. The integer Step is the one piece of
 * navigation state. The Is*Step flags, navigation flags and button texts are all computed from it,
 * and OnStepChanged re-announces each of them whenever it changes. Next saves the current screen
 * through a per-screen save method before advancing, and every login save goes through
 * SaveCredentialAsync, which finds or creates an AccountEntry, encrypts its secrets through the
 * vault and stores it in the database. Finishing the utilities screen, or skipping the wizard
 * outright, flags the profile as completed and exports a backup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LeftForYou.ViewModels;

public partial class SetupWizardViewModel : BaseViewModel
{
    /// <summary>
    /// Screen indices in display order. The navigation properties compare ranges of these values
    /// and Back simply decrements Step, so the indices must stay consecutive and in this order; for
    /// example, from BankStep (6) Back lands on AuthenticatorStep (5).
    /// </summary>
    private const int ChoiceStep = 0;
    private const int PrivacyStep = 1;
    private const int NamesStep = 2;
    private const int EmailStep = 3;
    private const int PhoneStep = 4;
    private const int AuthenticatorStep = 5;
    private const int BankStep = 6;
    private const int UtilitiesStep = 7;
    private const int DoneStep = 8;

    private readonly AppDatabase _database;
    private readonly VaultService _vault;
    private readonly DataBackupService _backup;
    private readonly BrandService _brand;

    /// <summary>
    /// Current screen index, from ChoiceStep (0) to DoneStep (8); setting it runs OnStepChanged,
    /// which refreshes every binding computed from it.
    /// </summary>
    [ObservableProperty]
    private int step;

    public bool IsChoiceStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == ChoiceStep;
    }

    public bool IsPrivacyStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == PrivacyStep;
    }

    public bool IsNamesStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == NamesStep;
    }

    public bool IsEmailStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == EmailStep;
    }

    public bool IsPhoneStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == PhoneStep;
    }

    public bool IsAuthenticatorStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == AuthenticatorStep;
    }

    public bool IsBankStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == BankStep;
    }

    public bool IsUtilitiesStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == UtilitiesStep;
    }

    public bool IsDoneStep
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == DoneStep;
    }

    /// <summary>
    /// True for the seven screens from PrivacyStep (1) to UtilitiesStep (7), false on the choice
    /// and done screens.
    /// </summary>
    public bool ShowStepNav
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step > ChoiceStep && Step < DoneStep;
    }

    /// <summary>
    /// Starts one screen later than ShowStepNav, so the Back button is not offered on the privacy
    /// screen and Step is not decremented to the choice screen through it.
    /// </summary>
    public bool ShowBack
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step > PrivacyStep && Step < DoneStep;
    }

    /// <summary>
    /// Only the five login screens offer skipping; the privacy and names screens must be passed
    /// with Next.
    /// </summary>
    public bool ShowSkipRemaining
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step is EmailStep or PhoneStep or AuthenticatorStep or BankStep or UtilitiesStep;
    }

    /// <summary>
    /// Uses UtilitiesStep as the total, so the privacy screen reads "Step 1 of 7 — " and the bank
    /// screen "Step 6 of 7 — ", each followed by the brand's display name. On the choice and done
    /// screens only the display name is shown.
    /// </summary>
    public string ProgressText
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => (ShowStepNav ? $"Step {Step} of {UtilitiesStep} — " : string.Empty) + _brand.DisplayName;
    }

    /// <summary>
    /// The utilities screen gets the finishing label because Next there also completes the wizard.
    /// </summary>
    public string NextButtonText
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => Step == UtilitiesStep ? "Save & Finish" : "Save & Continue";
    }

    /// <summary>
    /// Recipient's name as typed; Next on the names screen trims it and replaces a blank value with
    /// the default.
    /// </summary>
    [ObservableProperty]
    private string recipientName;

    /// <summary>
    /// The computed properties have no backing fields and raise no change events of their own, so
    /// each must be announced here or bound views would keep showing the previous screen. Any new
    /// computed property needs its own line here.
    /// </summary>
    partial void OnStepChanged(int value)
    {
        OnPropertyChanged(nameof(IsChoiceStep));
        OnPropertyChanged(nameof(IsPrivacyStep));
        OnPropertyChanged(nameof(IsNamesStep));
        OnPropertyChanged(nameof(IsEmailStep));
        OnPropertyChanged(nameof(IsPhoneStep));
        OnPropertyChanged(nameof(IsAuthenticatorStep));
        OnPropertyChanged(nameof(IsBankStep));
        OnPropertyChanged(nameof(IsUtilitiesStep));
        OnPropertyChanged(nameof(IsDoneStep));
        OnPropertyChanged(nameof(ShowStepNav));
        OnPropertyChanged(nameof(ShowBack));
        OnPropertyChanged(nameof(ShowSkipRemaining));
        OnPropertyChanged(nameof(ProgressText));
        OnPropertyChanged(nameof(NextButtonText));
    }

    /// <summary>
    /// Author's name; a blank value becomes "Me" when the names screen is left.
    /// </summary>
    [ObservableProperty]
    private string authorName;

    [ObservableProperty]
    private string emailAddress;

    /// <summary>
    /// Held in plain text while editing; it is encrypted through the vault only when
    /// SaveCredentialAsync stores it.
    /// </summary>
    [ObservableProperty]
    private string emailPassword;

    [ObservableProperty]
    private string emailWebsite;

    [ObservableProperty]
    private string emailAccessNotes;

    [ObservableProperty]
    private string phoneDeviceName;

    [ObservableProperty]
    private string phonePin;

    [ObservableProperty]
    private string phoneAccessNotes;

    [ObservableProperty]
    private string authenticatorAppName;

    [ObservableProperty]
    private string authenticatorDevice;

    [ObservableProperty]
    private string authenticatorPin;

    [ObservableProperty]
    private string authenticatorAccessNotes;

    [ObservableProperty]
    private string bankName;

    [ObservableProperty]
    private string bankAccountNumber;

    [ObservableProperty]
    private string bankUsername;

    [ObservableProperty]
    private string bankPassword;

    [ObservableProperty]
    private string bankWebsite;

    [ObservableProperty]
    private string bankAccessNotes;

    /// <summary>
    /// In SaveUtilitiesAsync each utility's account number becomes the account's username and its
    /// access code the password, and both are encrypted.
    /// </summary>
    [ObservableProperty]
    private string electricAccount;

    [ObservableProperty]
    private string electricAccessCode;

    [ObservableProperty]
    private string electricWebsite;

    [ObservableProperty]
    private string waterAccount;

    [ObservableProperty]
    private string waterAccessCode;

    [ObservableProperty]
    private string waterWebsite;

    [ObservableProperty]
    private string gasAccount;

    [ObservableProperty]
    private string gasAccessCode;

    [ObservableProperty]
    private string gasWebsite;

    [ObservableProperty]
    private string internetAccount;

    [ObservableProperty]
    private string internetAccessCode;

    [ObservableProperty]
    private string internetWebsite;

    /// <summary>Raised when the user leaves the done step; the page closes the wizard.</summary>
    public event Action? WizardFinished;

    public string PrivacyNoUploadText =>
        "Everything you enter stays on this device, and the logins are encrypted with your access code. Nothing is uploaded unless you back up to the cloud yourself.";

    public string EmailWhyText =>
        "Your email is the key to most other accounts: with it, password resets and bills can be reached.";

    public string PhoneWhyText =>
        "Codes to sign in often arrive on your phone, so its unlock PIN matters.";

    public string AuthenticatorWhyText =>
        "An authenticator app makes the sign-in codes for some accounts.";

    public string AuthenticatorHowText =>
        "Write down which app it is, on which device, and how to open it.";

    /// <summary>The recipient's name for the utilities' titles, or the default when none was given.</summary>
    private string WizardRecipient => string.IsNullOrWhiteSpace(RecipientName) ? "my loved one" : RecipientName.Trim();

    /// <summary>
    /// Next free sort position in a category, one past the highest existing value: positions 0, 2
    /// and 5 give 6, and an empty category gives -1 + 1 = 0.
    /// </summary>
    private async Task<int> GetNextSortOrderAsync(string category) =>
        (await _database.GetAccountsByCategoryAsync(category)).Select(a => a.SortOrder).DefaultIfEmpty(-1).Max() + 1;

    /// <summary>
    /// Saves one of the wizard's logins as an account: the one with that key id or credential page
    /// when there is one, else a new one in the page's category. The secrets are encrypted with the
    /// session's key; blank fields leave what was stored.
    /// </summary>
    private async Task SaveCredentialAsync(string credentialPage, string title, string? website, string? username,
        string? password, string? notes, bool isScrambled, int? passwordKeyId, int? sortOrder = null)
    {
        // Lookup order: first the account whose Id matches passwordKeyId when one is given, then
        // the first account already tied to this credential page, and only then a new entry whose
        // category comes from the page. Running the wizard again therefore updates a matched entry
        // instead of adding another.
        var accounts = await _database.GetAccountsAsync();
        var account = accounts.FirstOrDefault(a => passwordKeyId is not null && a.Id == passwordKeyId)
            ?? accounts.FirstOrDefault(a => a.CredentialPage == credentialPage)
            ?? new AccountEntry { CredentialPage = credentialPage, Category = CredentialPages.CategoryOf(credentialPage) };
        // The title is always overwritten, but the fields below are set only when a non-blank
        // value was entered, so leaving a field empty on a later run keeps the value saved before.
        account.Title = title;
        if (!string.IsNullOrWhiteSpace(website))
            account.WebsiteUrl = website.Trim();
        if (!string.IsNullOrWhiteSpace(username))
            account.UsernameEncrypted = _vault.ProtectValue(username.Trim());
        if (!string.IsNullOrWhiteSpace(password))
            account.PasswordEncrypted = _vault.ProtectValue(password.Trim());
        if (!string.IsNullOrWhiteSpace(notes))
            account.Notes = notes.Trim();
        // Without a sort order, the account keeps whatever position it already had.
        if (sortOrder is not null)
            account.SortOrder = sortOrder.Value;
        await _database.SaveAccountAsync(account);
    }

    public SetupWizardViewModel(AppDatabase database, VaultService vault, DataBackupService backup, BrandService brand)
    {
        _database = database;
        _vault = vault;
        _backup = backup;
        _brand = brand;
    }

    [RelayCommand]
    private void StartWizard() => Step = PrivacyStep;

    [RelayCommand]
    private async Task SkipWizard()
    {
        try
        {
            var profile = await _database.GetProfileAsync();
            profile.SetupWizardCompleted = true;
            await _database.SaveProfileAsync(profile);
            await _backup.ExportBackupAsync();
            await Shell.Current.GoToAsync("//Home");
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
        }
    }

    [RelayCommand]
    private void Back() => Step--;

    [RelayCommand]
    private async Task Next()
    {
        try
        {
            // Each screen is saved before Step advances, so if a save throws, the alert appears
            // and the user stays on the same screen with the input still there. ChoiceStep has no
            // case, so Next does nothing there.
            switch (Step)
            {
                case PrivacyStep:
                    Step = NamesStep;
                    break;

                case NamesStep:
                    // The cleaned values are written back to the bound properties, so the fields
                    // show what is stored. A name with surrounding spaces is trimmed, and a blank
                    // author becomes "Me".
                    RecipientName = string.IsNullOrWhiteSpace(RecipientName) ? "my loved one" : RecipientName.Trim();
                    AuthorName = string.IsNullOrWhiteSpace(AuthorName) ? "Me" : AuthorName.Trim();

                    var profile = await _database.GetProfileAsync();
                    profile.RecipientName = RecipientName;
                    if (!string.IsNullOrWhiteSpace(AuthorName))
                        profile.AuthorName = AuthorName;
                    await _database.SaveProfileAsync(profile);

                    Step = EmailStep;
                    break;

                case EmailStep:
                    await SaveEmailAsync();
                    Step = PhoneStep;
                    break;

                case PhoneStep:
                    await SavePhoneAsync();
                    Step = AuthenticatorStep;
                    break;

                case AuthenticatorStep:
                    await SaveAuthenticatorAsync();
                    Step = BankStep;
                    break;

                case BankStep:
                    await SaveBankAsync();
                    Step = UtilitiesStep;
                    break;

                // Finishing order: save the utilities, flag the profile as completed, export a
                // backup, then show the done screen. A failure at any step leaves Step on the
                // utilities screen so the user can try again.
                case UtilitiesStep:
                    await SaveUtilitiesAsync();
                    var p = await _database.GetProfileAsync();
                    p.SetupWizardCompleted = true;
                    await _database.SaveProfileAsync(p);
                    await _backup.ExportBackupAsync();
                    Step = DoneStep;
                    break;

                case DoneStep:
                    // The view model closes nothing itself; whoever subscribes to WizardFinished
                    // does.
                    WizardFinished?.Invoke();
                    break;
            }
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
        }
    }

    [RelayCommand]
    private async Task SkipRemaining()
    {
        switch (Step)
        {
            case EmailStep:
                Step = PhoneStep;
                break;

            case PhoneStep:
                Step = AuthenticatorStep;
                break;

            case AuthenticatorStep:
                Step = BankStep;
                break;

            case BankStep:
                Step = UtilitiesStep;
                break;

            case UtilitiesStep:
                try
                {
                    await SaveUtilitiesAsync();
                    var p = await _database.GetProfileAsync();
                    p.SetupWizardCompleted = true;
                    await _database.SaveProfileAsync(p);
                    await _backup.ExportBackupAsync();
                    Step = DoneStep;
                }
                catch (Exception ex)
                {
                    await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
                }
                break;
        }
    }

    private async Task<int> EnsureEmailCategoryAsync(int sortOrder)
    {
        // Finds or creates the email category at sort position 20 and renames it when its stored
        // name differs, so after the call the category carries this title.
        const string title = "Email and online accounts";
        var category = await _database.GetOrCreateCategoryAsync(DocumentCategories.EmailAccounts, title, sortOrder);
        if (category.Name != title)
        {
            category.Name = title;
            await _database.SaveCategoryAsync(category);
        }

        return category.Id;
    }

    private async Task SaveEmailAsync()
    {
        var categoryId = await EnsureEmailCategoryAsync(20);
        // When the vault already holds an email login, its stored title, site, username, notes and
        // key id are passed back in and only the typed password is new. A blank password makes
        // SaveCredentialAsync keep the stored one.
        if (await _vault.HasSecretAsync(CredentialPages.EmailAccount))
        {
            var existing = await _vault.GetCredentialAsync(CredentialPages.EmailAccount);
            await SaveCredentialAsync(
                CredentialPages.EmailAccount,
                existing.FacilityName,
                existing.Website,
                existing.Username,
                EmailPassword,
                existing.AccountNotes,
                existing.IsScrambled,
                existing.PasswordKeyId);
            return;
        }

        // First run: a new login titled "Email Account" from the typed fields. No key id is
        // passed, so it is matched by credential page.
        await SaveCredentialAsync(
            CredentialPages.EmailAccount,
            "Email Account",
            EmailWebsite,
            EmailAddress,
            EmailPassword,
            EmailAccessNotes,
            false,
            null);
    }

    private async Task SavePhoneAsync()
    {
        // Phone, authenticator and bank follow the same pattern. An entry in this category whose
        // CredentialPage equals the title keeps its position; otherwise the login is appended
        // after the highest position in the category.
        const string category = DocumentCategories.IdsDocuments;
        const string title = "Phone";
        var sortOrder = await TryGetWizardItemSortOrderAsync(category, title);
        if (sortOrder == null)
            sortOrder = await GetNextSortOrderAsync(category);
        // This screen has no website; the device name is stored as the encrypted username and the
        // PIN as the password.
        await SaveCredentialAsync(
            CredentialPages.Phone,
            title,
            null,
            PhoneDeviceName,
            PhonePin,
            PhoneAccessNotes,
            false,
            null,
            sortOrder);
    }

    private async Task SaveAuthenticatorAsync()
    {
        const string category = DocumentCategories.IdsDocuments;
        const string title = "Authenticator";
        var sortOrder = await TryGetWizardItemSortOrderAsync(category, title);
        if (sortOrder == null)
            sortOrder = await GetNextSortOrderAsync(category);
        await SaveCredentialAsync(
            CredentialPages.Authenticator,
            title,
            null,
            AuthenticatorDevice,
            AuthenticatorPin,
            AuthenticatorAccessNotes,
            false,
            null,
            sortOrder);
    }

    private async Task SaveBankAsync()
    {
        const string category = DocumentCategories.IdsDocuments;
        const string title = "Bank";
        var sortOrder = await TryGetWizardItemSortOrderAsync(category, title);
        if (sortOrder == null)
            sortOrder = await GetNextSortOrderAsync(category);
        await SaveCredentialAsync(
            CredentialPages.Bank,
            title,
            BankWebsite,
            BankUsername,
            BankPassword,
            BankAccessNotes,
            false,
            null,
            sortOrder);
    }

    private async Task SaveUtilitiesAsync()
    {
        // Utilities take the fixed positions 1 to 4 in the order electric, water, gas, internet,
        // and are matched first by the key ids stored on the profile. With no recipient given, the
        // electric entry is titled "Electric for my loved one"; the internet title carries no
        // name.
        var recipient = WizardRecipient;
        var profile = await _database.GetProfileAsync();
        var sortOrder = 1;

        await SaveCredentialAsync(
            CredentialPages.Electric,
            $"Electric for {recipient}",
            ElectricWebsite,
            ElectricAccount,
            ElectricAccessCode,
            null,
            false,
            profile.ElectricPasswordKeyId,
            sortOrder++);

        await SaveCredentialAsync(
            CredentialPages.Water,
            $"Water for {recipient}",
            WaterWebsite,
            WaterAccount,
            WaterAccessCode,
            null,
            false,
            profile.WaterPasswordKeyId,
            sortOrder++);

        await SaveCredentialAsync(
            CredentialPages.Gas,
            $"Gas for {recipient}",
            GasWebsite,
            GasAccount,
            GasAccessCode,
            null,
            false,
            profile.GasPasswordKeyId,
            sortOrder++);

        await SaveCredentialAsync(
            CredentialPages.Internet,
            "Internet",
            InternetWebsite,
            InternetAccount,
            InternetAccessCode,
            null,
            false,
            profile.WifiPasswordKeyId,
            sortOrder);
    }

    /// <summary>
    /// Null when no matching entry exists, which tells the caller to append the entry instead.
    /// </summary>
    private async Task<int?> TryGetWizardItemSortOrderAsync(string category, string title)
    {
        var item = await GetWizardItemAsync(category, title);
        return item?.SortOrder;
    }

    private async Task<AccountEntry?> GetWizardItemAsync(string category, string title)
    {
        // Returns the first account in the category whose CredentialPage equals the given title,
        // or null after scanning all of them.
        foreach (var item in await _database.GetAccountsByCategoryAsync(category))
        {
            if (item.CredentialPage == title && item.Category == category)
                return item;
        }

        return null;
    }
}
