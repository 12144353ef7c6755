/*
 * Shell navigation passes the "id" query value to ItemId, which hands it to LoadItem; each time
 * the page appears, it awaits Current's ActivateCommand if there is one.
 */
using LeftForYou.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class AccountDetailPage : ContentPage
{
    public AccountDetailPage()
    {
        InitializeComponent();
    }

    public string ItemId
    {
        set => LoadItem(value);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Activation is skipped when Current or its command is null.
        if (Current?.ActivateCommand is not null)
        {
            await Current.ActivateCommand.ExecuteAsync(null);
        }
    }
}
