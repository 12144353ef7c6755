/*
 * Lists the interface languages the app offers, each with its culture code, its own name and its
 * English name.
 */
namespace LeftForYou.Models;

public sealed record AppLanguage(string Code, string NativeName, string EnglishName);

public static class AppLanguages
{
    public const string DefaultCode = "en";

    /// <summary>
    /// Order matters: LocalizationService indexes this list by position, and ar and he are the
    /// right-to-left entries.
    /// </summary>
    public static readonly IReadOnlyList<AppLanguage> All =
    [
        new("en", "English", "English"),
        new("es", "Español", "Spanish"),
        new("fr", "Français", "French"),
        new("ar", "العربية", "Arabic"),
        new("he", "עברית", "Hebrew"),
        new("it", "Italiano", "Italian"),
        new("nl", "Nederlands", "Dutch"),
        new("de", "Deutsch", "German"),
        new("no", "Norsk", "Norwegian"),
        new("sv", "Svenska", "Swedish")
    ];
}
