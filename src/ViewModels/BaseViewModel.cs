/*
 * Holds state every page model shares: busy and refreshing flags, a title and a status message,
 * plus a guard that keeps one busy operation running at a time.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LeftForYou.ViewModels;

public abstract partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private string title = string.Empty;

    [ObservableProperty]
    private string status = string.Empty;

    [ObservableProperty]
    private bool isRefreshing;

    /// <summary>Reads what the page shows; pages call it when they appear.</summary>
    public virtual Task LoadAsync() => Task.CompletedTask;

    protected void ShowStatus(string message) => Status = message;

    /// <summary>Runs the work with IsBusy set, unless work is already running.</summary>
    protected async Task RunBusyAsync(Func<Task> work)
    {
        // A second call while busy returns at once without running its work.
        if (IsBusy)
            return;
        IsBusy = true;
        try
        {
            await work();
        }
        finally
        {
            // Cleared in finally, so a throwing task does not leave the page stuck busy.
            IsBusy = false;
        }
    }
}
