/*
 * Page whose view model comes from the app's service container and is refreshed each time the page
 * appears.
 */
using LeftForYou.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

public partial class AccountsPage : ContentPage
{
    public AccountsPage()
    {
        InitializeComponent();
        // Throws if no view model is registered.
        BindingContext = App.Services.GetRequiredService<AccountsViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is AccountsViewModel vm)
            await vm.RefreshCommand.ExecuteAsync(null);
    }
}
