using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class SetupWizardPage : ContentPage
{
	/// <summary>
	/// Throws at construction if the container lacks a wizard view model.
	/// </summary>
	public SetupWizardPage()
	{
		InitializeComponent();
		// InitializeComponent must run first so XAML bindings attach to this context.
		BindingContext = App.Services.GetRequiredService<SetupWizardViewModel>();
	}
}
