/*
 * Contacts list page that runs its view model's refresh command every time the page appears.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class ContactsPage : ContentPage
{
    public ContactsPage() { InitializeComponent(); }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((ContactsViewModel)BindingContext).RefreshCommand.ExecuteAsync(null);
    }
}
