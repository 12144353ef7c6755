/*
 * Builds the app's service container: one named HTTP client, singleton services that every page
 * shares, and view models built fresh on each request.
 */
using LeftForYou.Data;
using LeftForYou.Pages;
using LeftForYou.Services;
using LeftForYou.ViewModels;

namespace LeftForYou;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        // One API; with no address set, a send fails the way its caller already reports.
        builder.Services.AddHttpClient(AppConfig.ApiClientName, client =>
        {
            // The base address is set only when AppConfig gives a non-null one.
            if (AppConfig.ApiBaseAddress is { } address)
                client.BaseAddress = address;
        });

        // Singletons live for the whole app, so every view model gets the same AppDatabase, with
        // its one cached connection, and the same SessionService.
        builder.Services.AddSingleton<AppDatabase>();
        builder.Services.AddSingleton<SessionService>();
        builder.Services.AddSingleton<VaultCryptoService>();
        builder.Services.AddSingleton<VaultService>();
        builder.Services.AddSingleton<DialogService>();
        builder.Services.AddSingleton<BrandService>();
        builder.Services.AddSingleton<InstallIdService>();
        builder.Services.AddSingleton<DataBackupService>();
        builder.Services.AddSingleton<DocumentStorageService>();
        builder.Services.AddSingleton<CloudBackupService>();
        builder.Services.AddSingleton<AppFeedbackClient>();

        // Transient: each resolution builds a new view model, so none of them carries state from
        // an earlier visit to its page.
        builder.Services.AddTransient<GateViewModel>();
        builder.Services.AddTransient<SetupWizardViewModel>();
        builder.Services.AddTransient<HomeViewModel>();
        builder.Services.AddTransient<StepsViewModel>();
        builder.Services.AddTransient<StepEditViewModel>();
        builder.Services.AddTransient<AccountsViewModel>();
        builder.Services.AddTransient<AccountDetailViewModel>();
        builder.Services.AddTransient<AccountEditViewModel>();
        builder.Services.AddTransient<CategoriesViewModel>();
        builder.Services.AddTransient<ContactsViewModel>();
        builder.Services.AddTransient<ContactEditViewModel>();
        builder.Services.AddTransient<DocumentsViewModel>();
        builder.Services.AddTransient<DocumentViewViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();

        // Only these two pages are resolved from the container, and SetupWizardPage's constructor
        // receives its view model from here.
        builder.Services.AddTransient<SettingsPage>();
        builder.Services.AddTransient<SetupWizardPage>();

        return builder.Build();
    }
}
