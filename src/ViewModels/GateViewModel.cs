/*
 * Runs the gate screen that comes before the app shell. It chooses between unlocking an existing
 * vault and first-time setup, creates a vault, checks unlock codes, resets the app, and restores
 * from a cloud backup. Prepare runs first and sets IsSetupMode, StoredHint and CanRestoreFromCloud
 * from the vault and cloud status, and the view binds to these along with the error and
 * notification text. Create and Unlock both end by putting a new AppShell in the first window,
 * heading to the setup wizard or to Home.
 */
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace LeftForYou.ViewModels;

using Strings = LeftForYou.Strings.AppResources;

public partial class GateViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly VaultService _vault;
    private readonly DataBackupService _backup;
    private readonly SessionService _session;
    private readonly CloudBackupService _cloud;
    private readonly DialogService _dialogs;
    private readonly BrandService _brand;
    /// <summary>
    /// Counts wrong-code notices. Each failed Unlock takes the next value and checks it again after
    /// its delay.
    /// </summary>
    private int _notices;

    [ObservableProperty] private bool isSetupMode;
    [ObservableProperty] private bool isResetWarningVisible;
    [ObservableProperty] private string unlockCode;
    [ObservableProperty] private string confirmCode;
    [ObservableProperty] private string hint;
    [ObservableProperty] private string storedHint;
    [ObservableProperty] private string errorMessage;
    [ObservableProperty] private bool canRestoreFromCloud;
    [ObservableProperty] private string brandName;
    [ObservableProperty] private bool isNotificationVisible;
    [ObservableProperty] private string notificationText = string.Empty;

    /// <summary>
    /// Computed properties with no backing field. They are raised by hand from the change hooks
    /// below, so the view sees them update.
    /// </summary>
    public bool HasStoredHint => !string.IsNullOrWhiteSpace(StoredHint);
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// A hint that Normalize turns into empty or whitespace gives the optional label. Any other
    /// hint gives the advisory label.
    /// </summary>
    public string HintLabel =>
        string.IsNullOrWhiteSpace(HintService.Normalize(Hint))
            ? Strings.HintOptionalLabel
            : Strings.HintShownAdvisoryLabel;

    public GateViewModel(AppDatabase database, VaultService vault, DataBackupService backup, SessionService session,
        CloudBackupService cloud, DialogService dialogs, BrandService brand)
    {
        _database = database;
        _vault = vault;
        _backup = backup;
        _session = session;
        _cloud = cloud;
        _dialogs = dialogs;
        _brand = brand;
        // Every text property starts empty rather than null. Create and Unlock still fall back
        // with ?? in case a binding writes null.
        UnlockCode = string.Empty;
        ConfirmCode = string.Empty;
        Hint = string.Empty;
        StoredHint = string.Empty;
        ErrorMessage = string.Empty;
        BrandName = _brand.DisplayName;
    }

    /// <summary>
    /// Hook generated from the ObservableProperty field. It is the only place HasStoredHint is
    /// raised.
    /// </summary>
    partial void OnStoredHintChanged(string value)
    {
        OnPropertyChanged(nameof(HasStoredHint));
    }

    partial void OnErrorMessageChanged(string value)
    {
        OnPropertyChanged(nameof(HasError));
    }

    [RelayCommand]
    private async Task Prepare()
    {
        IsBusy = true;
        ErrorMessage = string.Empty;

        try
        {
            var isSetup = await _vault.IsSetupAsync();

            if (isSetup)
            {
                IsSetupMode = false;
                StoredHint = await _vault.GetDisplayHintAsync();
                // With a vault present, the restore option is offered only when the cloud reports
                // a backup.
                CanRestoreFromCloud = (await _cloud.GetStatusAsync()).Exists;
                return;
            }

            // With no vault, an existing cloud backup triggers a prompt first. Declining, or
            // having no backup, goes straight to setup mode.
            var cloudStatus = await _cloud.GetStatusAsync();
            if (cloudStatus.Exists)
            {
                var restore = await _dialogs.ConfirmAsync(
                    Strings.CloudBackupDetectedTitle,
                    Strings.CloudBackupDetectedMessage,
                    Strings.OpenCloudRestore,
                    Strings.SetUp);

                if (restore)
                {
                    await RestoreFromCloud();
                    // A successful restore brings the vault back and leaves IsSetupMode false. A
                    // failed one falls through to setup mode, with its error still shown.
                    if (await _vault.IsSetupAsync())
                        return;
                }
            }

            IsSetupMode = true;
            StoredHint = string.Empty;
            // The cloud status is read again here because a restore attempt may just have run.
            CanRestoreFromCloud = (await _cloud.GetStatusAsync()).Exists;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task Create()
    {
        try
        {
            ErrorMessage = string.Empty;

            // A null code or confirmation is passed as empty. Any exception from SetupAsync shows
            // its message as the error, and the wizard is not opened.
            await _vault.SetupAsync(UnlockCode ?? string.Empty, ConfirmCode ?? string.Empty, Hint);
            ShowSetupWizard();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Concurrent runs are allowed so that a new attempt can start while an earlier one is still
    /// waiting out its notice delay.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task Unlock()
    {
        ErrorMessage = string.Empty;

        // The session is unlocked only after the vault accepts the code. The shell is shown after
        // that, so Home opens in an unlocked session.
        if (await _vault.UnlockAsync(UnlockCode ?? string.Empty))
        {
            ShowShell();
            return;
        }

        // The error text is set as well as the notice. Only the notice is cleared after the delay,
        // so the error stays until the next attempt.
        ErrorMessage = Strings.NotificationWrongUnlockCode;
        IsNotificationVisible = true;
        NotificationText = Strings.NotificationWrongUnlockCode;
        DialogService.TriggerHaptic();
        // The wrong-code notice stays up for 7000 ms before it clears. A second failed attempt in
        // that time starts its own delay, and only the newest delay clears the notice.
        var notice = ++_notices;
        // Example: failures at 0 ms and 3000 ms take values 1 and 2. The first wakes at 7000 ms,
        // sees 2 and returns. The second clears the notice at 10000 ms.
        await Task.Delay(7000);
        if (notice != _notices)
            return;
        IsNotificationVisible = false;
        NotificationText = string.Empty;
    }

    [RelayCommand]
    private void ShowResetWarning()
    {
        IsResetWarningVisible = true;
    }

    [RelayCommand]
    private void CancelReset()
    {
        IsResetWarningVisible = false;
    }

    [RelayCommand]
    private async Task ConfirmReset()
    {
        IsBusy = true;

        // There is no catch here. If the reset throws, IsBusy is still cleared, but setup mode and
        // the warning stay as they were.
        try
        {
            await ResetAppCore.ResetToLaunchStateAsync();
            IsSetupMode = true;
            IsResetWarningVisible = false;
            ErrorMessage = string.Empty;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task RestoreFromCloud()
    {
        IsBusy = true;
        ErrorMessage = string.Empty;

        try
        {
            var status = await _cloud.GetStatusAsync();
            if (!status.Exists)
            {
                // The status's own message is shown when there is one. Otherwise the generic
                // invalid-file text is used.
                ErrorMessage = string.IsNullOrEmpty(status.ErrorMessage) ? Strings.CloudBackupFileInvalid : status.ErrorMessage;
                DialogService.TriggerHaptic();
                return;
            }

            // The success text goes through ErrorMessage, so it appears where errors appear.
            await _cloud.RestoreAsync();
            IsSetupMode = false;
            ErrorMessage = Strings.CloudRestoreSuccess;
            DialogService.TriggerHaptic();
        }
        catch (Exception ex)
        {
            // The exception's message is placed into the CloudRestoreFailed format string.
            ErrorMessage = string.Format(Strings.CloudRestoreFailed, ex.Message);
            DialogService.TriggerHaptic();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static void ShowSetupWizard()
    {
        // With no window this does nothing. The wizard push is not awaited.
        var window = Application.Current?.Windows.FirstOrDefault();
        if (window != null)
        {
            var shell = new AppShell();
            window.Page = shell;
            _ = shell.Navigation.PushAsync(new Pages.SetupWizardPage());
        }
    }

    private static void ShowShell()
    {
        var window = Application.Current?.Windows.FirstOrDefault();
        // Unlike ShowSetupWizard, a missing window is an error here.
        if (window == null)
        {
            throw new InvalidOperationException("No window available");
        }

        var page = new AppShell();
        window.Page = page;
        // Navigation to the absolute Home route is started but not awaited.
        _ = page.GoToAsync("//Home");
    }
}
