namespace LeftForYou.Services;

public static class HintService
{
    /// <summary>Trims a hint and folds its inner whitespace; null becomes empty.</summary>
    public static string Normalize(string? hint) =>
        string.Join(' ', (hint ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
}
