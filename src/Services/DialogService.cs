using LeftForYou.Models;
using LeftForYou.Resources;

namespace LeftForYou.Services;

public sealed record DocumentPromptResult(string Title, string Category, string PersonName);

public sealed class DialogService
{
    /// <summary>The colour of a destructive notice.</summary>
    public const string Danger = "#B3261E";

    private readonly VaultService _vault;
    private readonly SessionService _session;

    public DialogService(VaultService vault, SessionService session)
    {
        _vault = vault;
        _session = session;
    }

    private static Page? CenterPage => Shell.Current?.CurrentPage ?? Application.Current?.Windows.FirstOrDefault()?.Page;

    /// <summary>
    /// Returns false when no page is showing, as if the user cancelled.
    /// </summary>
    public Task<bool> ConfirmAsync(string title, string message)
    {
        return MainThread.InvokeOnMainThreadAsync(() => CenterPage?.DisplayAlert(title, message, WorkflowText.Confirm, WorkflowText.Cancel) ?? Task.FromResult(false));
    }

    public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel)
    {
        return MainThread.InvokeOnMainThreadAsync(() => CenterPage?.DisplayAlert(title, message, accept, cancel) ?? Task.FromResult(false));
    }

    /// <summary>
    /// Returns null when no page is showing, matching a cancelled prompt.
    /// </summary>
    public Task<string?> PromptTextAsync(string title, string message, string initial)
    {
        return MainThread.InvokeOnMainThreadAsync(() => CenterPage?.DisplayPromptAsync(title, message, accept: WorkflowText.Upload, cancel: WorkflowText.Cancel, initialValue: initial) ?? Task.FromResult<string?>(null));
    }

    public Task AlertAsync(string title, string message, string cancel = WorkflowText.Confirm)
    {
        return MainThread.InvokeOnMainThreadAsync(() => CenterPage?.DisplayAlert(title, message, cancel) ?? Task.CompletedTask);
    }

    /// <summary>A short notice that needs no answer.</summary>
    public Task FlashAsync(string title, string message) => AlertAsync(title, message);

    /// <summary>
    /// Shows the notice for a few seconds: true when it closes by itself or with OK, false when
    /// the user taps Undo.
    /// </summary>
    public async Task<bool> UndoWindowAsync(string title, string message, Color color)
    {
        var answer = MainThread.InvokeOnMainThreadAsync(() => CenterPage?.DisplayAlert(title, message, WorkflowText.Confirm, WorkflowText.Undo) ?? Task.FromResult(true));
        var closed = await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(4)));
        return closed != answer || await answer;
    }

    /// <summary>True when the guide is unlocked, asking for the access code when it is locked.</summary>
    public async Task<bool> RequireUnlockAsync()
    {
        if (_session.IsUnlocked)
            return true;

        var code = await MainThread.InvokeOnMainThreadAsync(() => CenterPage?.DisplayPromptAsync("Unlock", "Enter your access code to make changes.", accept: WorkflowText.Confirm, cancel: WorkflowText.Cancel) ?? Task.FromResult<string?>(null));
        if (code is null)
            return false;
        if (await _vault.UnlockAsync(code))
            return true;

        TriggerHaptic();
        await AlertAsync("Unlock", Strings.AppResources.NotificationWrongUnlockCode);
        return false;
    }

    /// <summary>
    /// Opens the contact page, where the contact is added or edited and saved; nothing comes back
    /// to save here.
    /// </summary>
    public async Task<PersonContact?> PromptContactAsync(string title, PersonContact? contact = null)
    {
        await Shell.Current.GoToAsync($"{nameof(Pages.ContactEditPage)}?id={contact?.Id ?? 0}");
        return null;
    }

    /// <summary>Asks for a new document's title (required), category and person; null when cancelled.</summary>
    public async Task<DocumentPromptResult?> PromptDocumentAsync(string title)
    {
        var name = (await PromptTextAsync(title, "Title", string.Empty))?.Trim();
        if (string.IsNullOrEmpty(name))
            return null;
        var category = await PromptTextAsync(title, "Category (optional)", string.Empty);
        if (category is null)
            return null;
        var person = await PromptTextAsync(title, "Whose document is it? (optional)", string.Empty);
        if (person is null)
            return null;
        return new DocumentPromptResult(name, category.Trim(), person.Trim());
    }

    public static void TriggerHaptic()
    {
        try
        {
            HapticFeedback.Default.Perform(HapticFeedbackType.LongPress);
        }
        catch (FeatureNotSupportedException)
        {
        }
    }
}
