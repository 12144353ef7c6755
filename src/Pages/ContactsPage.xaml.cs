/*
 * Resolves its view model from the app's service container at construction, then runs that view
 * model's refresh command each time the page appears.
 */
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

public partial class ContactsPage : ContentPage
{
    public ContactsPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<ViewModels.ContactsViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The type check skips the refresh if the binding context has been replaced with some
        // other object.
        if (BindingContext is ViewModels.ContactsViewModel vm)
            await vm.RefreshCommand.ExecuteAsync(null);
    }
}
