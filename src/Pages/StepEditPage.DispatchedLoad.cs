/*
 * Step editing page that takes an id from Shell query routing and hands it to its view model. On
 * each appearance it logs a diagnostic event and reloads the picker items.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class StepEditPage : ContentPage
{
    public StepEditPage()
    {
        InitializeComponent();
    }

    public string ItemId
    {
        // The setter only queues the load on the dispatcher, so it runs after the routing
        // assignment returns; the route value goes in with a null second argument.
        set => Dispatcher.Dispatch(async () =>
        {
            await ((StepEditViewModel)BindingContext).ApplyRouteParamsAsync(value, null);
        });
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Dispatcher.Dispatch(async () =>
        {
            SessionLogger.Event(
                "step_edit_page_appearing",
                $"{InstallIdentity.DiagTag},BindingContextType={BindingContext?.GetType().Name ?? "null"}");
            await ((StepEditViewModel)BindingContext).RefreshPickerItemsAsync();
        });
    }
}
