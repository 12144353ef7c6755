/*
 * Page that gets its view model from the app's service container and runs its refresh command each
 * time it appears.
 */
using LeftForYou.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

public partial class DocumentsPage : ContentPage
{
    public DocumentsPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<DocumentsViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Skips the refresh if the binding context has since been set to another type.
        if (BindingContext is DocumentsViewModel viewModel)
            await viewModel.RefreshCommand.ExecuteAsync(null);
    }
}
