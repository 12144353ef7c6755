using LeftForYou.Resources;

namespace LeftForYou.Services;

public static class GuideNavigation
{
    /// <summary>
    /// An id of zero or less opens a blank entry; an id that no longer exists also falls back to a
    /// blank one instead of failing.
    /// </summary>
    public static async Task OpenAccountAddEditAsync(int accountId)
    {
        // The page may be unregistered, so the user gets an alert instead of an exception.
        var page = AppCenter.ResolveOptional<Views.AccountAddEditView>();
        if (page is null)
        {
            await AppCenter.DialogService.AlertAsync(WorkflowText.InformationTitle, "THE ADD / EDIT ACCOUNT ENTRY PAGE COULD NOT BE FOUND.");
            return;
        }

        var repository = AppCenter.Repository;
        page.ReplaceInitialState(accountId <= 0 ? Models.AccountEntry.CreateDefault() : await repository.GetAccountAsync(accountId) ?? Models.AccountEntry.CreateDefault());
        await AppCenter.MainNavigationService.PushAsync(page, true);
    }

    /// <summary>
    /// Same id rules as accounts: zero or less, or an unknown id, gives a default contact.
    /// </summary>
    public static async Task OpenPersonAddEditAsync(int contactId)
    {
        var page = AppCenter.ResolveOptional<Views.PersonAddEditView>();
        if (page is null)
        {
            await AppCenter.DialogService.AlertAsync(WorkflowText.InformationTitle, "THE ADD / EDIT PERSON ENTRY PAGE COULD NOT BE FOUND.");
            return;
        }

        var repository = AppCenter.Repository;
        page.ReplaceInitialState(contactId <= 0 ? Models.PersonContact.CreateDefault() : await repository.GetPersonContactAsync(contactId) ?? Models.PersonContact.CreateDefault());
        await AppCenter.MainNavigationService.PushAsync(page, true);
    }

    public static async Task RefreshVisiblePageIfPossibleAsync()
    {
        var navigationPage = AppCenter.MainNavigationPage;
        var page = navigationPage?.CurrentPage;
        if (page is null)
        {
            return;
        }

        // Descends through nested navigation pages to the page actually shown; the self-reference
        // check stops an endless loop.
        while (page is NavigationPage top && top.CurrentPage is not null && !ReferenceEquals(top.CurrentPage, top))
        {
            page = top.CurrentPage;
        }

        // Pages that refresh themselves take precedence over reloading a list view model.
        if (page is LeftForYou.Views.IGuideRefreshableView refreshable)
        {
            await refreshable.RefreshAsync();
            return;
        }

        if (page is BindableObject bindable && bindable.BindingContext is LeftForYou.ViewModels.ListViewModelBase model)
        {
            await model.LoadAsync();
        }
    }
}
