/*
 * Connects the edit page to its resolved view model, which takes the numeric "id" navigation query
 * value and is asked to load each time the page appears.
 */
namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class ContactEditPage : ContentPage
{
	public ContactEditPage()
	{
		InitializeComponent();
		BindingContext = App.Services.GetRequiredService<ViewModels.ContactEditViewModel>();
	}

	public string ItemId
	{
		set
		{
			// A non-numeric id is ignored, leaving the view model's ItemId unchanged.
			if (BindingContext is ViewModels.ContactEditViewModel vm
				&& int.TryParse(value, out var id))
			{
				vm.ItemId = id;
			}
		}
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		if (BindingContext is ViewModels.ContactEditViewModel vm)
			await vm.LoadAsync();
	}
}
