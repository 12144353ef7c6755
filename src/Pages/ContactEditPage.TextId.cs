/*
 * Contact edit page that passes the "id" navigation query value to its ContactEditViewModel and
 * loads that view model each time the page appears.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class ContactEditPage : ContentPage
{
    public ContactEditPage()
    {
        InitializeComponent();
    }

    public string ItemId
    {
        set
        {
            // The value is dropped if the binding context is any other type.
            if (BindingContext is ContactEditViewModel vm)
                vm.ItemId = value;
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is ContactEditViewModel vm)
        {
            if (string.IsNullOrEmpty(vm.ItemId))
                vm.ItemId = "new";
            await vm.LoadAsync();
        }
    }
}
