using Microsoft.Maui.Controls;
using LeftForYou.ViewModels;

namespace LeftForYou.Pages
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // 每次打开设置页自动检查更新
            _ = ((SettingsViewModel)BindingContext).CheckForAppUpdateCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Saves the install identifier prefix whenever the entry loses focus, not on every
        /// keystroke.
        /// </summary>
        private void OnInstallIdUnfocused(object sender, FocusEventArgs e)
        {
            if (sender is Entry entry && BindingContext is SettingsViewModel vm)
            {
                vm.SaveInstallIdPrefixCommand.Execute(null);
            }
        }
    }
}
