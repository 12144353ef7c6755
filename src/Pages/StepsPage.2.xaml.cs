using Microsoft.Maui.Controls;
using LeftForYou.ViewModels;

namespace LeftForYou.Pages
{
    public partial class StepsPage : ContentPage
    {
        public StepsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads the list on each appearance without awaiting, so navigation is not blocked.
            _ = ((StepsViewModel)BindingContext).LoadAsync();
        }

        private void OnStepChecked(object? sender, CheckedChangedEventArgs e)
        {
            // The step comes from the checkbox's parent layout, so the checkbox must sit directly
            // inside the templated layout.
            if (sender is CheckBox cb && cb.Parent is Layout layout && layout.BindingContext is LeftForYou.Models.GuideStep step)
            {
                var vm = (StepsViewModel)BindingContext;
                _ = vm.NotifyCompleteCommand.ExecuteAsync(step);
            }
        }
    }
}
