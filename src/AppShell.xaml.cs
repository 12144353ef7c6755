/*
 * Registers the routes of the detail and edit pages that Shell pushes over its sections, and after
 * every navigation records the current section in the shared client context. AppRoutes holds the
 * route strings that callers navigate with.
 */
using LeftForYou.Diagnostics;
using LeftForYou.Pages;
using LeftForYou.Services;

namespace LeftForYou;

/// <summary>The six sections, and the routes of the pages pushed over them.</summary>
public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute(nameof(StepEditPage), typeof(StepEditPage));
        Routing.RegisterRoute(nameof(AccountDetailPage), typeof(AccountDetailPage));
        // This page is reached as "accountedit" rather than by its type name, so navigation to it
        // has to go through AppRoutes.AccountEdit.
        Routing.RegisterRoute(AppRoutes.AccountEdit, typeof(AccountEditPage));
        Routing.RegisterRoute(AppRoutes.Categories, typeof(CategoriesPage));
        Routing.RegisterRoute(nameof(ContactEditPage), typeof(ContactEditPage));
        Routing.RegisterRoute(nameof(DocumentViewPage), typeof(DocumentViewPage));
    }

    protected override void OnNavigated(ShellNavigatedEventArgs args)
    {
        base.OnNavigated(args);
        ClientContext.Current.TabId = GuideNavigation.CurrentSection();
    }
}

public static class AppRoutes
{
    public const string AccountEdit = "accountedit";
    public const string Categories = nameof(CategoriesPage);
    public const string Contacts = "//Contacts";
}
