using System.Net.Http.Json;
using System.Text.Json;
using LeftForYou.Diagnostics;

namespace LeftForYou.Services;

/// <summary>
/// Posts user-reported error feedback to the LeftForYou API.
///
/// This client is deliberately defensive: a failed or unreachable feedback POST must never
/// throw out of the error-logging path. Callers treat <c>null</c> as "could not submit".
/// </summary>
public sealed class AppFeedbackClient
{
    /// <summary>
    /// Web defaults write camelCase names and read case-insensitively, so a "status" field in the
    /// reply fills Status.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;

    public AppFeedbackClient(IHttpClientFactory httpClientFactory)
    {
        _http = httpClientFactory.CreateClient(AppConfig.ApiClientName);
    }

    /// <summary>
    /// Submits a feedback report and returns its server-side status.
    /// Returns <c>null</c> when the report could not be
    /// delivered — e.g. no network, or the API is unreachable or rejects it.
    /// </summary>
    public async Task<string?> SubmitAsync(
        string? message,
        string? pageTitle,
        CancellationToken cancellationToken = default)
    {
        // The entry, account and tab ids are read at submission time, so the report carries
        // whatever is current then.
        var context = ClientContext.Current;
        var report = new
        {
            message = message?.Trim(),
            area = pageTitle?.Trim(),
            platform = DeviceInfo.Current.Platform.ToString(),
            appVersion = AppInfo.VersionString,
            build = AppInfo.BuildString,
            entryId = context.EntryId,
            accountId = context.AccountId,
            tabId = context.TabId,
            pageTitle,
        };

        try
        {
            using var response = await _http
                .PostAsJsonAsync(AppConfig.FeedbackPath, report, JsonOptions, cancellationToken)
                .ConfigureAwait(false);
            // Any non-success status returns null without reading the body.
            if (!response.IsSuccessStatusCode)
                return null;

            var result = await response.Content
                .ReadFromJsonAsync<StatusDto>(JsonOptions, cancellationToken)
                .ConfigureAwait(false);
            // A JSON null body, or a body without a status field, also yields null.
            return result?.Status;
        }
        catch (Exception)
        {
            // Offline, DNS failure, timeout, or malformed response. Never let this propagate.
            return null;
        }
    }

    // Only the field this client needs.
    private sealed class StatusDto
    {
        public string? Status { get; set; }
    }
}
