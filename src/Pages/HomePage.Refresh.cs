/*
 * Home page that awaits its HomeViewModel's RefreshAsync whenever the page appears, after the base
 * appearing logic runs.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class HomePage : ContentPage
{
    public HomePage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((HomeViewModel)BindingContext).RefreshAsync();
    }
}
