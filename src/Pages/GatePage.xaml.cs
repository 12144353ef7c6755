/*
 * Page whose view model comes from the app's service container; each appearance awaits that view
 * model's prepare command.
 */
using LeftForYou.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

public partial class GatePage : ContentPage
{
    public GatePage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<GateViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Skips preparation if the binding context was replaced by something else.
        if (BindingContext is not GateViewModel vm)
        {
            return;
        }

        await vm.PrepareCommand.ExecuteAsync(null);
    }
}
