/*
 * Shell page that takes its view model from the app's service provider and passes the "id"
 * navigation query value to it as an integer.
 */
using LeftForYou.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class DocumentViewPage : ContentPage
{
    public DocumentViewPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<DocumentViewViewModel>();
    }

    public string ItemId
    {
        set
        {
            // A value that doesn't parse as an int is ignored, leaving ItemId unchanged.
            if (BindingContext is DocumentViewViewModel vm && int.TryParse(value, out var id))
                vm.ItemId = id;
        }
    }
}
