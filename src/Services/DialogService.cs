using LeftForYou.Resources;

namespace LeftForYou.Services;

public sealed class DialogService
{
    /// <summary>
    /// Returns false when no page is showing, as if the user cancelled.
    /// </summary>
    public Task<bool> ConfirmAsync(string title, string message)
    {
        return MainThread.InvokeOnMainThreadAsync(() => AppCenter.CenterPage?.DisplayAlert(title, message, WorkflowText.Confirm, WorkflowText.Cancel) ?? Task.FromResult(false));
    }

    /// <summary>
    /// Returns null when no page is showing, matching a cancelled prompt.
    /// </summary>
    public Task<string?> PromptTextAsync(string title, string message, string initial)
    {
        return MainThread.InvokeOnMainThreadAsync(() => AppCenter.CenterPage?.DisplayPromptAsync(title, message, accept: WorkflowText.Upload, cancel: WorkflowText.Cancel, initialValue: initial) ?? Task.FromResult<string?>(null));
    }
}
