/*
 * Creates the setup wizard page with a view model from App.Services.
 */
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class SetupWizardPage : ContentPage
{
	/// <summary>
	/// GetRequiredService throws when SetupWizardViewModel is not registered.
	/// </summary>
	public SetupWizardPage()
		: this(App.Services.GetRequiredService<SetupWizardViewModel>())
	{
	}
}
