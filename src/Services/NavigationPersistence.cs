namespace LeftForYou.Services;

public static class NavigationPersistence
{
    /// <summary>Goes to a route with its parameters as a query, so the page's query properties get them.</summary>
    public static Task NavigateToAsync(Func<ShellNavigationState, Task> goTo, string route, IDictionary<string, object> parameters) =>
        goTo(route + "?" + string.Join("&", parameters.Select(p => $"{p.Key}={Uri.EscapeDataString(Convert.ToString(p.Value) ?? string.Empty)}")));

    public static Task NavigateBackAsync(Func<ShellNavigationState, Task> goTo) => goTo("..");
}
