/*
 * Gate page that awaits its GateViewModel's RefreshAsync each time the page appears.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class GatePage : ContentPage
{
    public GatePage() { InitializeComponent(); }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((GateViewModel)BindingContext).RefreshAsync();
    }
}
