using LeftForYou.Data;
using LeftForYou.Diagnostics;

namespace LeftForYou.Services;

/// <summary>
/// Loads the stakeholder's display name, falling back to the app name when
/// nothing is set. Also publishes the name to <see cref="ClientContext"/> so error
/// reports are attributed even before the user signs in.
/// </summary>
public sealed class BrandService
{
    private readonly AppDatabase _database;

    public BrandService(AppDatabase database)
    {
        _database = database;
    }

    public string DisplayName { get; private set; } = AppConfig.AppName;

    public void ApplyToChrome()
    {
        // The load is not awaited. DisplayName stays the app name until it finishes, and an
        // exception from the load is not seen by the caller.
        _ = LoadDisplayNameAsync();
    }

    private async Task LoadDisplayNameAsync()
    {
        var name = await _database.GetStakeholderDisplayNameAsync();

        // A blank or whitespace-only stored name falls back to the app name. Otherwise the name is
        // used trimmed.
        DisplayName = string.IsNullOrWhiteSpace(name)
            ? AppConfig.AppName
            : name.Trim();
        ClientContext.StakeholderDisplayName = DisplayName;
    }
}
