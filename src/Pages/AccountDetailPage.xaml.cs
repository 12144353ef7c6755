/*
 * Resolves its view model from the app's service provider, copies the "id" navigation query into
 * it as an integer, and loads data each time the page appears once a positive id is set.
 */
using LeftForYou.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class AccountDetailPage : ContentPage
{
    public AccountDetailPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<AccountDetailViewModel>();
    }

    public string ItemId
    {
        set
        {
            // A non-numeric id is ignored, leaving the view model's previous ItemId.
            if (BindingContext is AccountDetailViewModel vm && int.TryParse(value, out var id))
            {
                vm.ItemId = id;
            }
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Skips loading until a positive id has arrived.
        if (BindingContext is AccountDetailViewModel vm && vm.ItemId > 0)
        {
            await vm.LoadAsync();
        }
    }
}
