using System.Net.Http.Json;
using System.Text.Json.Serialization;
#if !MACCATALYST
using System.Security.Cryptography;
using System.Text;
#endif
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace LeftForYou.Controls;

/// <summary>Inline feedback composer for direct builds only. On MacCatalyst (App Store) it is hidden.</summary>
public partial class FeedbackFormView : ContentView
{
    public FeedbackFormView()
    {
        InitializeComponent();
        HideForStoreBuild();
    }

    void HideForStoreBuild()
    {
#if MACCATALYST
        IsVisible = false;
        WidthRequest = 0;
        HeightRequest = 0;
#endif
    }

    async void OnSubmitClicked(object? sender, EventArgs e)
    {
#if MACCATALYST
        IsVisible = false;
        await Shell.Current.DisplayAlert("Feedback", "Feedback is only available in the direct (GitHub) build.", "OK");
        return;
#else
        var msg = (MessageEditor.Text ?? "").Trim();
        if (msg.Length == 0)
        {
            ShowStatus("Please write something first.", isError: true);
            return;
        }
        if (string.Equals(Prefs.FeedbackEndpointUrl, LfySecrets.UnconfiguredFeedbackUrl, StringComparison.Ordinal))
        {
            ShowStatus("Feedback is not configured yet (see FeedbackEndpoint.g.cs / FEEDBACK_KEY in Secrets.g.cs). Use GitHub Issues instead.", isError: true);
            return;
        }
        SubmitButton.IsEnabled = false;
        try
        {
            var keyHex = LfySecrets.GetFeedbackAppKeyHex();
            var pageUrl = Prefs.BaseWeb + "/menu#feedback";
            var payload = new
            {
                message = msg,
                pageUrl,
                device = AppInstall.DescribeDevice(),
                appBuild = AppInstall.VersionDisplay,
            };
            var json = System.Text.Json.JsonSerializer.Serialize(payload);
            var ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var sig = ComputeFeedbackSig($"{ts}.{json}", keyHex);
            using var req = new HttpRequestMessage(HttpMethod.Post, Prefs.FeedbackEndpointUrl);
            req.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            req.Headers.TryAddWithoutValidation("X-LFY-Key", keyHex);
            req.Headers.TryAddWithoutValidation("X-LFY-Ts", ts.ToString());
            req.Headers.TryAddWithoutValidation("X-LFY-Sig", sig);
            using var res = await Http.Shared.SendAsync(req);
            if (res.IsSuccessStatusCode)
            {
                MessageEditor.Text = "";
                ShowStatus("Thanks — your message was sent.", isError: false);
            }
            else
            {
                ShowStatus("Couldn't send feedback (server error). Use GitHub Issues or try again later.", isError: true);
            }
        }
        catch (OperationCanceledException)
        {
            ShowStatus("Couldn't reach the server — check your connection and try again.", isError: true);
        }
        catch
        {
            ShowStatus("Couldn't send feedback — try again or report on GitHub Issues.", isError: true);
        }
        finally
        {
            SubmitButton.IsEnabled = true;
        }
#endif
    }

    void ShowStatus(string text, bool isError)
    {
        StatusLabel.Text = text;
        StatusLabel.TextColor = isError
            ? Color.FromArgb("#B3261E")
            : Color.FromArgb("#2E7D32");
        StatusLabel.IsVisible = true;
    }

#if !MACCATALYST
    static string ComputeFeedbackSig(string data, string keyHex)
    {
        var key = Convert.FromHexString(keyHex);
        using var hmac = new HMACSHA256(key);
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
#endif
}
