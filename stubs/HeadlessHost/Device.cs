// Stand-in for the MAUI platform: the device services (Essentials) that the app calls, printed or kept in the data folder.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

sealed class Device : IPreferences, IFileSystem, IClipboard, ILauncher, IBrowser, IPhoneDialer, IEmail, IFilePicker, IDeviceInfo, IAppInfo, IHapticFeedback
{
    readonly HeadlessApp host;
    readonly string dir, prefsFile;
    readonly Dictionary<string, Dictionary<string, string>> prefs;
    string? clip;

    public Device(HeadlessApp host, string dir)
    {
        this.host = host;
        this.dir = dir;
        prefsFile = Path.Combine(dir, "preferences.json");
        prefs = File.Exists(prefsFile) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(prefsFile))! : new();
        Directory.CreateDirectory(CacheDirectory);
    }

    /// <summary>Hands this device to each Essentials class (they throw on plain net10.0 until given one).</summary>
    public void Install()
    {
        foreach (var t in new[] { typeof(Preferences), typeof(FileSystem), typeof(Clipboard), typeof(Launcher), typeof(Browser), typeof(PhoneDialer),
            typeof(Email), typeof(FilePicker), typeof(DeviceInfo), typeof(AppInfo), typeof(HapticFeedback) })
            (t.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic) ?? t.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)!)
                .Invoke(null, [this]);
    }

    // Preferences, kept in DIR/preferences.json
    T Prefs<T>(string? shared, Func<Dictionary<string, string>, T> f, bool save = false)
    {
        lock (prefs)
        {
            if (!prefs.TryGetValue(shared ?? "", out var d)) prefs[shared ?? ""] = d = new();
            var r = f(d);
            if (save) File.WriteAllText(prefsFile, JsonSerializer.Serialize(prefs));
            return r;
        }
    }
    public bool ContainsKey(string key, string? sharedName = null) => Prefs(sharedName, d => d.ContainsKey(key));
    public void Remove(string key, string? sharedName = null) => Prefs(sharedName, d => d.Remove(key), true);
    public void Clear(string? sharedName = null) => Prefs(sharedName, d => { d.Clear(); return 0; }, true);
    public void Set<T>(string key, T value, string? sharedName = null) => Prefs(sharedName, d => value switch
    {
        null => d.Remove(key),
        DateTime t => (d[key] = t.ToBinary().ToString(CultureInfo.InvariantCulture)) != null,
        DateTimeOffset o => (d[key] = o.ToString("O", CultureInfo.InvariantCulture)) != null,
        IFormattable f => (d[key] = f.ToString(null, CultureInfo.InvariantCulture)) != null,
        _ => (d[key] = value.ToString()!) != null,
    }, true);
    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        var v = Prefs(sharedName, d => d.GetValueOrDefault(key));
        if (v == null) return defaultValue;
        var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        try
        {
            return (T)(t == typeof(DateTime) ? DateTime.FromBinary(long.Parse(v, CultureInfo.InvariantCulture))
                : t == typeof(DateTimeOffset) ? DateTimeOffset.Parse(v, CultureInfo.InvariantCulture)
                : Convert.ChangeType(v, t, CultureInfo.InvariantCulture));
        }
        catch (FormatException) { return defaultValue; }
    }

    // FileSystem: the data folder given on the command line
    public string CacheDirectory => Path.Combine(dir, "cache");
    public string AppDataDirectory => dir;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

    // Clipboard
    public bool HasText => !string.IsNullOrEmpty(clip);
    public event EventHandler<EventArgs>? ClipboardContentChanged;
    /// <summary>
    /// Unlike the MAUI clipboard, the text goes only to a field of this object and to the host's
    /// output; the system clipboard is never read or written.
    /// </summary>
    public Task SetTextAsync(string? text)
    {
        clip = text;
        host.Print($"CLIPBOARD {text}");
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
    public Task<string?> GetTextAsync() => Task.FromResult(clip);

    // Launcher and browser
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    /// <summary>
    /// Opening a URI only prints it and reports success, where the real launcher hands it to
    /// another app; CanOpenAsync likewise says true for every URI.
    /// </summary>
    public Task<bool> OpenAsync(Uri uri) { host.Print($"LAUNCH {uri}"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { host.Print($"LAUNCH {request.File?.FullPath}"); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => OpenAsync(uri);

    // Phone dialer and email
    public bool IsSupported => true;
    /// <summary>
    /// The number is printed rather than passed to a dialer, and IsSupported is true on any
    /// machine.
    /// </summary>
    public void Open(string number) => host.Print($"DIAL {number}");
    public bool IsComposeSupported => true;
    public Task ComposeAsync(EmailMessage? m)
    {
        var files = m?.Attachments?.Select(a => a.FullPath) ?? [];
        host.Print($"EMAIL {string.Join(", ", m?.To ?? [])} | {m?.Subject} | {m?.Body}{(files.Any() ? " | " + string.Join(", ", files) : "")}");
        return Task.CompletedTask;
    }

    // File picker: the next answer is the path
    public Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        // No picker is shown: the host's next answer is taken as the path, and a blank answer or
        // cancel gives null, as a cancelled real pick does.
        host.Print("PICK FILE");
        var path = host.NextAnswer();
        return Task.FromResult(string.IsNullOrWhiteSpace(path) || path == "cancel" ? null : new FileResult(Path.GetFullPath(path)));
    }
    /// <summary>
    /// At most one file comes back, unlike the real picker, which lets the user choose several.
    /// </summary>
    public async Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        await PickAsync(options) is { } f ? [f] : null;

    // Device and app info: a desktop
    public string Model => "Headless";
    public string Manufacturer => "Headless";
    string IDeviceInfo.Name => "Headless";
    string IDeviceInfo.VersionString => "1.0";
    Version IDeviceInfo.Version => new(1, 0);
    public DevicePlatform Platform => DevicePlatform.Create("Headless");
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Virtual;
    public string PackageName => "leftforyou";
    string IAppInfo.Name => "LeftForYou";
    string IAppInfo.VersionString => "1.0";
    Version IAppInfo.Version => new(1, 0);
    public string BuildString => "1";
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    public void ShowSettingsUI() => host.Print("LAUNCH settings");

    // Haptics
    public void Perform(HapticFeedbackType type) => host.Print("HAPTIC");
}
