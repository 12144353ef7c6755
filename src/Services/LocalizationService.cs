/*
 * Looks up interface strings in a resource manager for the chosen culture, keeps that choice in
 * Preferences, and flips layout direction for right-to-left languages. Every change goes through
 * SetCulture. It normalizes the code, sets the thread cultures and queues the direction change on
 * the main thread. It then starts a reload that returns to the root page and raises
 * PropertyChanged, so bound strings are read again through the indexer.
 */
using LeftForYou.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace LeftForYou.Services;

/// <summary>
/// Central UI copy + culture. Set <see cref="Instance"/>.<see cref="SetCulture(string, bool)"/> / <see cref="ApplySaved"/> and call
/// <see cref="ApplyFlowDirection"/> to flip layout without touching every view.
/// </summary>
public sealed class LocalizationService : INotifyPropertyChanged
{
    public const string PreferencesKey = "LeftForYou.UiLanguage";

    static readonly LocalizationService _instance = new();
    readonly ResourceManager _resources;
    /// <summary>
    /// Set while a reload runs, so a second culture change that arrives meanwhile skips its own
    /// reload.
    /// </summary>
    bool _reloadingUi;

    public static LocalizationService Instance => _instance;

    public CultureInfo Culture { get; private set; } = CultureInfo.GetCultureInfo(AppLanguages.DefaultCode);
    public IReadOnlyList<string> NativeNames { get; }
    /// <summary>
    /// Both lists follow the order of AppLanguages.All, so index i in NativeNames and in _codes is
    /// the same language.
    /// </summary>
    readonly IReadOnlyList<string> _codes;

    public string SelectedNativeName
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            if (value is null)
                return;
            // Maps a native name to its position; an unknown name yields null and so index 0,
            // English. Example: "Deutsch" is at 7, giving "de".
            SetCulture(_codes[AppLanguages.All
                .Select((l, i) =>
                    new
                    {
                        l, i
                    })
                .FirstOrDefault(t => NativeNames[t.i] == value)
                ?.i ?? 0]);
        }
    }

    public bool IsRightToLeft => Culture.TextInfo.IsRightToLeft;

    /// Binding: <c>Source={x:Static loc:LocalizationService.Instance}, Mode=OneWay, Path=[HomeTitle]</c>
    public string this[string key]
    {
        // Falls back to the key itself when no resource matches, so a missing string shows as its
        // key rather than blank.
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => _resources.GetString(key, Culture) ?? key;
    }

    public event PropertyChangedEventHandler? PropertyChanged
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        add => _propertyChanged += value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        remove => _propertyChanged -= value;
    }

    PropertyChangedEventHandler? _propertyChanged;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplySaved() => SetCulture(
        Preferences.Default.Get(PreferencesKey, AppLanguages.DefaultCode) ?? AppLanguages.DefaultCode);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCulture(string code, bool persist = true)
    {
        // Blank input becomes en, and " fr " becomes fr; the code check is case-sensitive, so "FR"
        // also falls back to en.
        code = string.IsNullOrWhiteSpace(code) ? AppLanguages.DefaultCode : code.Trim();
        if (!AppLanguages.All.Any(l => l.Code == code))
            code = AppLanguages.DefaultCode;

        Culture = CultureInfo.GetCultureInfo(code);
        if (persist)
            Preferences.Default.Set(PreferencesKey, code);

        // Sets both the current thread and the defaults for threads started later.
        CultureInfo.CurrentCulture = Culture;
        CultureInfo.CurrentUICulture = Culture;
        CultureInfo.DefaultThreadCurrentCulture = Culture;
        CultureInfo.DefaultThreadCurrentUICulture = Culture;

        MainThread.BeginInvokeOnMainThread(ApplyFlowDirection);

        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task ReloadShellAsync()
        {
            if (_reloadingUi)
                return;
            _reloadingUi = true;
            try
            {
                var page = Shell.Current
                           ?? Application.Current?.Windows.FirstOrDefault()?.Page;
                var navigation = page?.Navigation;
                if (navigation?.NavigationStack.Count > 1)
                    await navigation.PopToRootAsync();

                var shellType = Application.Current?.GetType().Namespace is { } appNamespace
                    ? Type.GetType($"{appNamespace}.AppShell", throwOnError: false)
                    : null;
                // Shell navigation is only attempted when an AppShell type exists in the app's
                // namespace and a shell is shown, which keeps non-Shell hosts from crashing.
                if (shellType?.Name == "AppShell" && Shell.Current is not null)
                    await Shell.Current.GoToAsync("//Home");

                // An empty property name tells listeners that every property changed, so each
                // indexer binding fetches its string again in the new culture.
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
            finally
            {
                // Cleared in finally so that a failed navigation does not block later reloads.
                _reloadingUi = false;
            }
        }
        // Not awaited, so SetCulture returns before navigation finishes, and the caller does not
        // see exceptions from the reload.
        _ = ReloadShellAsync();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyFlowDirection()
    {
#pragma warning disable CA1416
        // Right-to-left only for cultures whose TextInfo says so, here ar and he.
        var flow = IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        if (Shell.Current != null)
            Shell.Current.FlowDirection = flow;
        // Only the first window is flipped; the pages it shows later take its direction.
        if (Application.Current?.Windows.Count > 0)
            Application.Current!.Windows[0].FlowDirection = flow;
#pragma warning restore CA1416
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public LocalizationService()
    {
        _resources = LeftForYou.Strings.AppResources.ResourceManager;
        _codes = AppLanguages.All.Select(l => l.Code).ToList();
        NativeNames = new ReadOnlyCollection<string>(AppLanguages.All.Select(l => l.NativeName).ToList());
    }
}
