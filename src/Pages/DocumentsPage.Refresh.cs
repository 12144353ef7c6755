/*
 * Documents list page that awaits its view model's refresh command every time the page is shown.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class DocumentsPage : ContentPage
{
    public DocumentsPage() { InitializeComponent(); }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((DocumentsViewModel)BindingContext).RefreshCommand.ExecuteAsync(null);
    }
}
