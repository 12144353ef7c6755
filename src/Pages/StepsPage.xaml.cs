/*
 * Shows the steps from a service-resolved StepsViewModel, reloads them each time the page appears,
 * and saves a step when its checkbox changes.
 */
using LeftForYou.Models;
using LeftForYou.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

public partial class StepsPage : ContentPage
{
    private bool _listReady;

    public StepsPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<StepsViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Checkbox changes raised while the refresh runs are ignored until this flag is set back
        // to true.
        _listReady = false;
        if (BindingContext is StepsViewModel vm)
            await vm.RefreshCommand.ExecuteAsync(null);
        _listReady = true;
    }

    async void OnStepChecked(object? sender, CheckedChangedEventArgs e)
    {
        if (!_listReady)
            return;
        // The checkbox's own binding context is the step it belongs to.
        if (sender is CheckBox cb && cb.BindingContext is GuideStep step && BindingContext is StepsViewModel vm)
            await vm.PersistCommand.ExecuteAsync(step);
    }
}
