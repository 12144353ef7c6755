/*
 * Steps page that reloads its list each time it appears. Checkbox changes made by the user go to
 * the view model's completion command, and changes raised while the list is loading are ignored.
 */
using Microsoft.Maui.Controls;
using LeftForYou.ViewModels;

namespace LeftForYou.Pages
{
    public partial class StepsPage : ContentPage
    {
        private bool _listReady;

        public StepsPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reloads the list on each appearance; checkboxes set while it loads are not the user's.
            _listReady = false;
            await ((StepsViewModel)BindingContext).LoadAsync();
            _listReady = true;
        }

        private void OnStepChecked(object? sender, CheckedChangedEventArgs e)
        {
            // The step comes from the binding context of the checkbox's parent layout, so the
            // checkbox must sit directly inside a layout bound to a GuideStep; unchecking also
            // reaches the command.
            if (_listReady && sender is CheckBox cb && cb.Parent is Layout layout && layout.BindingContext is LeftForYou.Models.GuideStep step)
            {
                var vm = (StepsViewModel)BindingContext;
                _ = vm.NotifyCompleteCommand.ExecuteAsync(step);
            }
        }
    }
}
