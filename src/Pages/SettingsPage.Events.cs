/*
 * Each appearance of the settings page starts the view model's refresh without awaiting it. When
 * the install-ID entry loses focus, the view model's apply command runs.
 */
using Microsoft.Maui.Controls;
using LeftForYou.ViewModels;

namespace LeftForYou.Pages
{
    public partial class SettingsPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _ = ((SettingsViewModel)BindingContext).RefreshCommand.ExecuteAsync(null);
        }

        private void OnInstallIdUnfocused(object sender, FocusEventArgs e)
        {
            if (sender is Entry entry && BindingContext is SettingsViewModel vm)
            {
                vm.ApplyInstallIdCommand.Execute(null);
            }
        }
    }
}
