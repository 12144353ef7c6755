/*
 * Loads the settings page's markup, then binds it to the view model passed in.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class SettingsPage : ContentPage
{
    public SettingsPage(SettingsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
