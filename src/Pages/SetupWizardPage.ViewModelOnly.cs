/*
 * Builds the wizard page's components, then binds them to the supplied view model.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class SetupWizardPage : ContentPage
{
    public SetupWizardPage(SetupWizardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
