namespace LeftForYou.Services;

public static class AppConfig
{
    public const string AppName = "LeftForYou";

    /// <summary>The named HttpClient for the API; its base address comes from ApiBaseAddressVariable.</summary>
    public const string ApiClientName = "LeftForYouApi";

    /// <summary>
    /// The environment variable that holds the API's base address. With none set, sends fail
    /// and the callers report that as they already do.
    /// </summary>
    public const string ApiBaseAddressVariable = "LEFTFORYOU_API_URL";

    public const string FeedbackPath = "api/feedback";

    public const string DefaultCountryCode = "US";

    public const string PhoneFormatExample = "(555) 123-4567";

    public const bool IndexHistoryEnabled = true;

    public static Uri? ApiBaseAddress =>
        Uri.TryCreate(Environment.GetEnvironmentVariable(ApiBaseAddressVariable)?.TrimEnd('/') + "/", UriKind.Absolute, out var uri)
            ? uri
            : null;
}
