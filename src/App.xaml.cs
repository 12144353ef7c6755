using LeftForYou.Services;

namespace LeftForYou;

public partial class App : Application
{
    /// <summary>The app's service provider, for pages that XAML builds without parameters.</summary>
    public static IServiceProvider Services { get; private set; } = null!;

    public App(IServiceProvider services)
    {
        Services = services;
        InitializeComponent();
        LocalizationService.Instance.ApplySaved();
        services.GetRequiredService<BrandService>().ApplyToChrome();
    }

    // The saved language was applied in the constructor, before this window existed, so the
    // window takes its direction here.
    protected override Window CreateWindow(IActivationState? activationState) => new(new Pages.GatePage())
    {
        FlowDirection = LocalizationService.Instance.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
    };
}
