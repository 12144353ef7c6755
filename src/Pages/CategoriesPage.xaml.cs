/*
 * Page that takes its view model from the app's service container and reloads its data each time
 * it is shown.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class CategoriesPage : ContentPage
{
    public CategoriesPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<CategoriesViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The type check skips the refresh if another object has replaced the binding context.
        if (BindingContext is CategoriesViewModel vm)
            await vm.RefreshCommand.ExecuteAsync(null);
    }
}
