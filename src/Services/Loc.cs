namespace LeftForYou.Services;

/// <summary>A translated text in the current language.</summary>
public static class Loc
{
    public static string Get(string key) => LocalizationService.Instance[key];
}
