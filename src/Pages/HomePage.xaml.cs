using Microsoft.Extensions.DependencyInjection;
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

/// <summary>Home landing page showing the next step and shortcuts to steps, accounts, files and contacts.</summary>
/// <remarks>
/// The page is a thin host: it resolves a <see cref="LeftForYou.ViewModels.HomeViewModel"/>
/// from the service provider as its BindingContext. Visible markup is installed through
/// <c>InitializeComponent</c>.
/// </remarks>
public partial class HomePage : ContentPage
{
    /// <summary>
    /// Initializes the page, installs its markup and then resolves the view-model binding.
    /// </summary>
    public HomePage()
    {
        // Markup is installed before the BindingContext is set, so the bindings resolve once,
        // against the resolved view-model.
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<HomeViewModel>();
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Reloads the step state through the view-model's refresh command each time the page appears.
    /// </remarks>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing runs on every return to this page, so the next step and progress are re-read
        // after changes made on other pages.
        if (BindingContext is HomeViewModel home)
        {
            await home.RefreshCommand.ExecuteAsync(null);
        }
    }
}
