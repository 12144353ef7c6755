using LeftForYou.Services;

namespace LeftForYou.Controls;

/// <summary>
/// In-app feedback form, rendered as a card-styled section.
///
/// The actual HTTP work is deferred to <see cref="AppFeedbackClient"/>; this
/// view is responsible for the UI bits (validation, status copy, busy state)
/// and for collecting the current page title from the visual tree.
/// </summary>
public partial class FeedbackFormView : ContentView
{
    public FeedbackFormView()
    {
        InitializeComponent();
    }

    private async void OnSubmitClicked(object? sender, EventArgs e)
    {
        // A null editor text is treated as empty so the checks below never see null.
        var message = MessageEditor.Text ?? string.Empty;

        // Whitespace-only messages are rejected before any request, and the editor stays editable.
        if (string.IsNullOrWhiteSpace(message))
        {
            ShowStatus(Loc.Get("Feedback_Empty"), isError: true);
            return;
        }

        // Lock the UI for the duration of the request so a double-tap can't
        // double-submit, and the user can see something is happening.
        SubmitButton.IsEnabled = false;
        MessageEditor.IsReadOnly = true;

        try
        {
            // The client is resolved on each submit, so it must be registered with App.Services.
            var client  = App.Services.GetRequiredService<AppFeedbackClient>();
            var pageTitle = ResolvePageTitle();
            var status  = await client.SubmitAsync(message, pageTitle);
            // Only the returned status string decides success, because SubmitAsync reports
            // failures as text instead of throwing.
            var ok      = IsSuccess(status);

            ShowStatus(status, isError: !ok);

            // Only clear what the user typed when the backend confirmed receipt.
            // Genuine network errors leave the message in place so they can
            // retry without retyping.
            if (ok) MessageEditor.Text = string.Empty;
        }
        catch (Exception)
        {
            // A thrown exception leaves the message in the editor so the user can send it again.
            ShowStatus(Loc.Get("Feedback_Network"), isError: true);
        }
        finally
        {
            // This runs on every path, so the form never stays locked after a failure.
            SubmitButton.IsEnabled = true;
            MessageEditor.IsReadOnly = false;
        }
    }

    private string ResolvePageTitle()
    {
        // Walk up to the ContentPage so the recipient sees which screen
        // produced the message.
        var title = FindParentPage()?.Title;
        if (!string.IsNullOrWhiteSpace(title)) return title;
        // The Shell route location is used when no page title is available.
        var location = Shell.Current?.CurrentState?.Location?.ToString();
        if (!string.IsNullOrWhiteSpace(location)) return location;
        return Loc.Get("Common_Unknown");
    }

    private ContentPage? FindParentPage()
    {
        // The parent chain is tried first. The Shell's current page is used only when this view is
        // not under a ContentPage.
        for (Element? e = this; e != null; e = e.Parent)
            if (e is ContentPage cp) return cp;
        return Shell.Current?.CurrentPage as ContentPage;
    }

    private void ShowStatus(string text, bool isError)
    {
        StatusLabel.Text      = text;
        StatusLabel.TextColor = isError
            ? Microsoft.Maui.Graphics.Color.FromArgb("#8B3A3A")
            : Microsoft.Maui.Graphics.Color.FromArgb("#2C4233");
        StatusLabel.IsVisible = true;
    }

    /// <summary>
    /// Distinguishes a confirmed receipt (the thank-you message or the
    /// duplicate variant) from an error, so the form keeps the user's text
    /// on a real failure.
    /// </summary>
    private static bool IsSuccess(string status) =>
        status.StartsWith(Loc.Get("Feedback_Thanks"), StringComparison.OrdinalIgnoreCase) ||
        status.Contains("already received",          StringComparison.OrdinalIgnoreCase) ||
        status.StartsWith(Loc.Get("Feedback_Duplicate"), StringComparison.OrdinalIgnoreCase);
}
