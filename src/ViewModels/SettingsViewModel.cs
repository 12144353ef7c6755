/*
 * Backs the settings screen: it loads the stored profile into bindable properties, writes edits
 * back to the database, and runs the install id, cloud backup and restore, local erase and
 * editing-lock commands. RefreshAsync fills the fields, and while it runs the _loadingSettings and
 * _loadingInstallId flags keep the region autosave and ApplyInstallIdAsync from treating loaded
 * values as user edits. Long operations raise BusyCount, which drives IsBusy. Every profile save
 * or reload here calls BrandService.ApplyToChrome so the window chrome follows the saved values,
 * and RefreshAsync and SaveProfileAsync also re-read cloud status.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Models;
using LeftForYou.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace LeftForYou.ViewModels;

public partial class SettingsViewModel : BaseViewModel
{
    private readonly Data.AppDatabase _database;
    private readonly VaultService _vault;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    private readonly DataBackupService _backup;
    private readonly CloudBackupService _cloud;
    private readonly BrandService _brand;

    /// <summary>
    /// Choices offered to the phone region picker; the chosen name is turned into a code with
    /// PhoneRegionCatalog.ResolveOrDefault when saving, and a stored code is turned back into a
    /// display name on refresh.
    /// </summary>
    public IReadOnlyList<string> PhoneRegionNames { get; } = new[]
    {
        "阿根廷",
        "阿联酋",
        "巴西",
        "马来西亚",
        "菲律宾",
        "日本",
        "意大利",
        "法国",
        "泰国",
        "瑞士",
        "韩国",
        "美国",
        "老挝",
        "波兰",
        "柬埔寨",
        "台湾",
        "墨西哥",
        "葡萄牙",
        "印度",
        "俄罗斯",
        "越南",
        "英国",
        "中国香港",
        "卡塔尔",
    };

    public SettingsViewModel(
        Data.AppDatabase database,
        VaultService vault,
        SessionService session,
        DialogService dialogs,
        DataBackupService backup,
        CloudBackupService cloud,
        BrandService brand)
    {
        _database = database;
        _vault = vault;
        _session = session;
        _dialogs = dialogs;
        _backup = backup;
        _cloud = cloud;
        _brand = brand;
    }

    public string InstallIdHelpText =>
        "每台设备都会自动生成一个唯一码，用来隔离不同安装的本地数据和云端备份；你可以直接改写并保存成更好记的标识，比如\u201c我自己的 iPhone\u201d。注意：改短码不会让本机之前写入的便签串到新名字下面，切换时会保留旧数据。";

    public string CloudBackupHelpText => AppConfig.ApiBaseAddress is null
        ? "暂未配置云端 Worker。"
        : $"云端 Worker：{AppConfig.ApiBaseAddress}";

    /// <summary>
    /// Raises _applyingInstallId around the assignment so that ApplyInstallIdAsync, if the write
    /// triggers it, returns at once instead of treating the programmatic value as a user edit.
    /// </summary>
    private void WriteInstallIdToBox()
    {
        _applyingInstallId = true;
        InstallIdText = _cloud.InstallIdText;
        _applyingInstallId = false;
    }

    [ObservableProperty]
    private string recipientName = string.Empty;

    [ObservableProperty]
    private string authorName = string.Empty;

    [ObservableProperty]
    private string welcomeTitle = string.Empty;

    [ObservableProperty]
    private string welcomeMessage = string.Empty;

    [ObservableProperty]
    private string unlockHint = string.Empty;

    [ObservableProperty]
    private string newUnlockCode = string.Empty;

    [ObservableProperty]
    private string confirmUnlockCode = string.Empty;

    [ObservableProperty]
    private bool editingLocked;

    public string EditingLockButtonText => EditingLocked ? "解锁保存区" : "锁定保存区";

    [ObservableProperty]
    private string selectedPhoneRegionName = PhoneRegionCatalog.Default.DisplayName;

    /// <summary>
    /// True only while RefreshAsync assigns the loaded profile, so setting SelectedPhoneRegionName
    /// there does not schedule an autosave.
    /// </summary>
    private bool _loadingSettings;

    [ObservableProperty]
    private string installIdText = string.Empty;

    private bool _loadingInstallId;
    private bool _applyingInstallId;

    [ObservableProperty]
    private bool hasRemoteBackup;

    [ObservableProperty]
    private string cloudStatusText = string.Empty;

    /// <summary>
    /// Each change to the title re-applies branding immediately, before anything is saved.
    /// </summary>
    partial void OnWelcomeTitleChanged(string value) => _brand.ApplyToChrome();

    /// <summary>
    /// Swaps the first open window's page for the gate page, which sends the user back through
    /// unlock; with no window nothing happens.
    /// </summary>
    private static void ShowGate()
    {
        var window = Application.Current?.Windows.FirstOrDefault();
        if (window != null)
            window.Page = new Pages.GatePage();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        var profile = await _database.GetProfileAsync();
        // The flag goes up only after the await, so it shields just the assignments below; the
        // region change handler is the one that checks it.
        _loadingSettings = true;
        RecipientName = profile.RecipientName;
        AuthorName = profile.AuthorName;
        WelcomeTitle = profile.WelcomeTitle;
        WelcomeMessage = profile.WelcomeMessage;
        UnlockHint = profile.UnlockHint;
        SelectedPhoneRegionName = PhoneRegionCatalog.ResolveOrDefault(profile.PhoneRegionCode).DisplayName;
        EditingLocked = _session.EditingLocked;
        // Raised explicitly because OnEditingLockedChanged fires only when the value actually
        // differs from the current one.
        OnPropertyChanged(nameof(EditingLockButtonText));
        _loadingSettings = false;
        _brand.ApplyToChrome();

        _loadingInstallId = true;
        WriteInstallIdToBox();
        _loadingInstallId = false;

        await RefreshCloudStateAsync();
    }

    partial void OnEditingLockedChanged(bool value)
    {
        OnPropertyChanged(nameof(EditingLockButtonText));
    }

    partial void OnSelectedPhoneRegionNameChanged(string value)
    {
        if (_loadingSettings) return;
        SaveSettingsSoon();
    }

    [RelayCommand]
    private async Task ApplyInstallIdAsync()
    {
        // 避免在编辑框里逐字输入时，属性变化连续把半成品当成短码保存。
        if (_applyingInstallId || _loadingInstallId || BusyCount > 0) return;

        var requested = (InstallIdText ?? string.Empty).Trim();
        // An id that is unchanged after trimming just rewrites the box, dropping any surrounding
        // spaces, and skips the busy state and the dialog.
        if (string.Equals(requested, _cloud.InstallIdText, StringComparison.Ordinal))
        {
            WriteInstallIdToBox();
            return;
        }

        BusyCount += 1;
        try
        {
            // Only text that parses as a GUID is adopted; anything else keeps the current id, so
            // applied can differ from requested and the longer explanation is shown.
            if (Guid.TryParse(requested, out var id))
                _cloud.AdoptInstallId(id);
            var applied = _cloud.InstallIdText;
            WriteInstallIdToBox();
            // Once the vault has been set up, changing the id returns the user to the gate.
            if (await _vault.IsSetupAsync())
                ShowGate();

            await _dialogs.AlertAsync(
                "本机标识已保存",
                applied == requested
                    ? $"现在这台设备使用 {applied} 作为独立云端标识。"
                    : $"现在这台设备使用 {applied} 作为独立云端标识。当前本机数据不会改名；如果你希望新标识用来恢复同一批本机数据，请先在设备 A 备份，再到设备 B 改成和 A 相同的标识并恢复。",
                "好的～");
        }
        finally
        {
            BusyCount -= 1;
        }
    }

    [RelayCommand]
    private async Task CopyInstallIdAsync()
    {
        await Clipboard.Default.SetTextAsync(_cloud.InstallIdText);
        await _dialogs.AlertAsync("安装识别码已复制", _cloud.InstallIdText);
    }

    [RelayCommand]
    private async Task BackupToCloudAsync()
    {
        BusyCount += 1;
        try
        {
            // The exception is captured instead of rethrown, so the alert runs outside the catch
            // and BusyCount is still lowered in finally.
            string? error = null;
            try
            {
                await _cloud.BackupAsync();
            }
            catch (Exception ex)
            {
                error = WorkflowErrorDisplay.FromException(ex);
            }

            if (error is null)
            {
                await RefreshCloudStateAsync();
                await _dialogs.AlertAsync("云端保险", "已把今天的备份送到云端，小满在你这儿备了一份。");
            }
            else
            {
                await _dialogs.AlertAsync("云端保险", error ?? "小满这次没把云端备份送上去～");
            }
        }
        finally
        {
            BusyCount -= 1;
        }
    }

    [RelayCommand]
    private async Task RestoreFromCloudAsync()
    {
        // Refreshing first makes HasRemoteBackup reflect the server before the user is asked to
        // confirm.
        await RefreshCloudStateAsync();
        if (!HasRemoteBackup)
        {
            await _dialogs.AlertAsync("恢复云端保险", "这台设备云端暂时还没有备份文件～");
            return;
        }

        var confirm = await _dialogs.ConfirmAsync(
            "恢复云端保险",
            "将用云端保险覆盖本机数据库与附件。已有本机备份文件不会被删除。继续吗？",
            "覆盖并恢复",
            "先不要");
        if (!confirm) return;

        BusyCount += 1;
        try
        {
            (bool ok, string? message) result;
            try
            {
                await _cloud.RestoreAsync();
                // The message is the status text read at the start of this method, which is the
                // time of the backup being restored.
                result = (true, CloudStatusText);
            }
            catch (Exception ex)
            {
                result = (false, WorkflowErrorDisplay.FromException(ex));
            }

            if (result.ok)
            {
                // The local database has just been overwritten, so every field, the lock state and
                // the cloud status are reloaded from it.
                await RefreshAsync();
                await _dialogs.AlertAsync("云端恢复完成", $"已恢复：{result.message}");
            }
            else
            {
                await _dialogs.AlertAsync("恢复没成功", result.message ?? "云端备份暂时读不出来呀～");
            }
        }
        finally
        {
            BusyCount -= 1;
        }
    }

    [RelayCommand]
    private async Task EraseLocalGuideAsync()
    {
        if (EditingLocked)
        {
            await _dialogs.AlertAsync("保存区已锁定", "先解锁保存区，再删除本机这台设备上的攻略和设置。");
            return;
        }

        var confirm = await _dialogs.ConfirmAsync(
            "清除本机已输入内容",
            "会删除这台设备本地保存的攻略、便签与记忆（不包含首次 Airdrop 随包攻略）。云端保险和备份文件会保留。继续吗？",
            "清除，留下空白攻略",
            "先不要");
        if (!confirm) return;

        BusyCount += 1;
        try
        {
            await _database.ClearAllUserGuideContentAsync();
            // The profile is read back after clearing, and its unlock code is re-applied so the
            // vault matches the code the cleared database now holds.
            var profile = await _database.GetProfileAsync();
            await _vault.ApplyUnlockCodeAsync(profile.UnlockCode);

            await _dialogs.AlertAsync(
                "已清除本机内容",
                "本机现在是一份空白攻略，小满已锁定保存区。首次 Airdrop 随包的小抽屉也会在下次启动时被删除；若想迁移到新设备，请先点「上传到云端保险」或「备份到手机」。");

            if (await _vault.IsSetupAsync())
                ShowGate();
        }
        finally
        {
            BusyCount -= 1;
        }
    }

    [RelayCommand]
    private async Task SaveProfileAsync()
    {
        var profile = await _database.GetProfileAsync();
        var region = PhoneRegionCatalog.ResolveOrDefault(SelectedPhoneRegionName);
        var code = (NewUnlockCode ?? "").Trim();
        var confirm = (ConfirmUnlockCode ?? "").Trim();
        var now = DateTime.Now;

        // Example: "ab" and "ab " trim to equal values and pass; "a" and "a" match but are
        // rejected as too short; both blank skips the code change entirely.
        if (code.Length > 0 || confirm.Length > 0)
        {
            if (!string.Equals(code, confirm, StringComparison.Ordinal))
            {
                await _dialogs.AlertAsync("两次不一样呀", "新暗码和重复填写的要一模一样呀。");
                return;
            }
            if (code.Length > 0 && code.Length < 2)
            {
                await _dialogs.AlertAsync("暗码太短啦", "再长一点点～");
                return;
            }
            // The new code wraps the session's key, which a locked session no longer holds.
            if (!await _dialogs.RequireUnlockAsync()) return;
            profile.UnlockCode = code;
        }

        profile.RecipientName = RecipientName.Trim();
        profile.AuthorName = AuthorName.Trim();
        profile.WelcomeTitle = WelcomeTitle.Trim();
        profile.WelcomeMessage = WelcomeMessage.Trim();
        profile.UnlockHint = UnlockHint?.Trim() ?? "";
        profile.PhoneRegionCode = region.Code;
        // Unlike SaveProfileOnlyAsync, this path stamps UpdatedAt and may replace the unlock code.
        profile.EditingLocked = EditingLocked;
        profile.UpdatedAt = now;
        await _database.SaveProfileAsync(profile);
        _brand.ApplyToChrome();

        // The vault gets the new code only after the profile is stored, and both input boxes are
        // cleared so the code does not stay on screen.
        if (code.Length > 0 || confirm.Length > 0)
        {
            NewUnlockCode = string.Empty;
            ConfirmUnlockCode = string.Empty;
            await _vault.ApplyUnlockCodeAsync(profile.UnlockCode);
        }

        await RefreshCloudStateAsync();

        await _dialogs.AlertAsync("收藏", "已经悄悄存好啦～");
    }

    [RelayCommand]
    private async Task ToggleEditingLockAsync()
    {
        // Locking drops the session's key, so unlocking asks for the code again.
        if (EditingLocked && !await _dialogs.RequireUnlockAsync()) return;
        // The view model and the session are changed together, then persisted without touching
        // UpdatedAt or the unlock code.
        EditingLocked = !EditingLocked;
        _session.EditingLocked = EditingLocked;
        await SaveProfileOnlyAsync();
    }

    [RelayCommand]
    private async Task ChangeUnlockCodeAsync()
    {
        await SaveProfileAsync();
    }

    /// <summary>
    /// Copies the current fields onto the stored profile and shows no dialog; the lock toggle and
    /// the region autosave use it.
    /// </summary>
    private async Task SaveProfileOnlyAsync()
    {
        var profile = await _database.GetProfileAsync();
        profile.RecipientName = RecipientName.Trim();
        profile.AuthorName = AuthorName.Trim();
        profile.WelcomeTitle = WelcomeTitle.Trim();
        profile.WelcomeMessage = WelcomeMessage.Trim();
        profile.UnlockHint = UnlockHint?.Trim() ?? "";
        profile.PhoneRegionCode = PhoneRegionCatalog.ResolveOrDefault(SelectedPhoneRegionName).Code;
        profile.EditingLocked = EditingLocked;
        await _database.SaveProfileAsync(profile);
        _brand.ApplyToChrome();
    }

    /// <summary>How many cloud or install-id tasks are running; the buttons are disabled meanwhile.</summary>
    private int BusyCount
    {
        get => _busyCount;
        set
        {
            // A counter lets operations overlap: with two running the count is 2, and IsBusy stays
            // true until the second one finishes and the count is back at 0.
            _busyCount = value;
            IsBusy = value > 0;
        }
    }

    private int _busyCount;

    /// <summary>
    /// Starts the save without awaiting it, so the region change handler returns at once.
    /// </summary>
    private void SaveSettingsSoon() => _ = SaveProfileOnlyAsync();

    private async Task RefreshCloudStateAsync()
    {
        var status = await _cloud.GetStatusAsync();
        HasRemoteBackup = status.Exists;
        // With a backup, its time is shown in local short format, and a null UpdatedUtc leaves
        // that part empty; without one, the service's error message takes precedence over the
        // plain no-backup text.
        CloudStatusText = status.Exists
            ? $"Last backup: {status.UpdatedUtc?.ToLocalTime():g}"
            : string.IsNullOrEmpty(status.ErrorMessage) ? "No backup yet." : status.ErrorMessage;
    }

    [RelayCommand]
    private async Task OpenContactsAsync()
    {
        // Both management pages open through Shell routes with mode=manage in the query string.
        await Shell.Current!.GoToAsync($"{AppRoutes.Contacts}?mode=manage");
    }

    [RelayCommand]
    private async Task OpenCategoriesAsync()
    {
        await Shell.Current!.GoToAsync($"{AppRoutes.Categories}?mode=manage");
    }
}
