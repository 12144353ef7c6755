namespace LeftForYou.Services;

/// <summary>Moves between AppShell's sections and opens the pages that step links point at.</summary>
public static class GuideNavigation
{
    public static Task HomeAsync() => SectionAsync("Home");
    public static Task StepsAsync() => SectionAsync("Steps");
    public static Task AccountsAsync() => SectionAsync("Accounts");
    public static Task ContactsAsync() => SectionAsync("Contacts");
    public static Task FilesAsync() => SectionAsync("Files");
    public static Task SettingsAsync() => SectionAsync("Settings");

    /// <summary>The route of the section on show ("Home", "Steps", ...), or empty outside the shell.</summary>
    public static string CurrentSection() => Shell.Current?.CurrentItem?.CurrentItem?.CurrentItem?.Route ?? string.Empty;

    public static Task AccountDetailAsync(int id) => Shell.Current.GoToAsync($"{nameof(Pages.AccountDetailPage)}?id={id}");

    public static Task ContactDetailAsync(int id) => Shell.Current.GoToAsync($"{nameof(Pages.ContactEditPage)}?id={id}");

    private static Task SectionAsync(string route) => Shell.Current?.GoToAsync("//" + route) ?? Task.CompletedTask;
}
