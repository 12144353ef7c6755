/*
 * A page that resolves its view model from the service container, hands it the numeric "id" query
 * value, and loads categories whenever the page appears.
 */
using LeftForYou.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class AccountEditPage : ContentPage
{
    public AccountEditPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<AccountEditViewModel>();
    }

    public string ItemId
    {
        set
        {
            // A missing or non-numeric id is skipped, leaving the view model's ItemId unchanged.
            if (BindingContext is AccountEditViewModel viewModel && int.TryParse(value, out var id))
            {
                viewModel.ItemId = id;
            }
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is AccountEditViewModel viewModel)
        {
            // Runs on every appearance, so categories reload when navigating back here.
            await viewModel.LoadCategoriesAsync();
        }
    }
}
