namespace LeftForYou.Services;

public static class AppRefreshService
{
    /// <summary>Sends the page on show its Appearing again, so it reloads what it shows.</summary>
    public static Task RaiseChangedAsync() => MainThread.InvokeOnMainThreadAsync(() =>
    {
        var page = Shell.Current?.CurrentPage ?? Application.Current?.Windows.FirstOrDefault()?.Page;
        page?.SendDisappearing();
        page?.SendAppearing();
    });
}
