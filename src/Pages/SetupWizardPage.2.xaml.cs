using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SetupWizardPage : ContentPage
{
    /// <summary>
    /// Subscribes to WizardFinished without ever unsubscribing, so the view model keeps this page
    /// reachable for as long as the view model lives.
    /// </summary>
    public SetupWizardPage(SetupWizardViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        vm.WizardFinished += OnWizardFinished;
    }

    private async void OnWizardFinished()
    {
        // Pops from the first window's page navigation stack, so this page must have been pushed
        // there, not shown modally.
        await Application.Current!.Windows[0].Page!.Navigation.PopAsync();
    }

    private void InitializeComponent()
    {
        var startButton = new Button();
        startButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.StartWizardCommand));

        var skipButton = new Button();
        skipButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.SkipWizardCommand));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                BoundLabel(nameof(SetupWizardViewModel.ProgressText)),

                Step(nameof(SetupWizardViewModel.IsChoiceStep),
                    startButton,
                    skipButton),

                Step(nameof(SetupWizardViewModel.IsPrivacyStep),
                    BoundLabel(nameof(SetupWizardViewModel.PrivacyNoUploadText))),

                Step(nameof(SetupWizardViewModel.IsNamesStep),
                    BoundEntry(nameof(SetupWizardViewModel.RecipientName)),
                    BoundEntry(nameof(SetupWizardViewModel.AuthorName))),

                Step(nameof(SetupWizardViewModel.IsEmailStep),
                    BoundLabel(nameof(SetupWizardViewModel.EmailWhyText)),
                    BoundEntry(nameof(SetupWizardViewModel.EmailAddress)),
                    BoundEntry(nameof(SetupWizardViewModel.EmailPassword)),
                    BoundEntry(nameof(SetupWizardViewModel.EmailWebsite)),
                    BoundEntry(nameof(SetupWizardViewModel.EmailAccessNotes))),

                Step(nameof(SetupWizardViewModel.IsPhoneStep),
                    BoundLabel(nameof(SetupWizardViewModel.PhoneWhyText)),
                    BoundEntry(nameof(SetupWizardViewModel.PhoneDeviceName)),
                    BoundEntry(nameof(SetupWizardViewModel.PhonePin)),
                    BoundEntry(nameof(SetupWizardViewModel.PhoneAccessNotes))),

                Step(nameof(SetupWizardViewModel.IsAuthenticatorStep),
                    BoundLabel(nameof(SetupWizardViewModel.AuthenticatorWhyText)),
                    BoundLabel(nameof(SetupWizardViewModel.AuthenticatorHowText)),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorAppName)),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorDevice)),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorPin)),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorAccessNotes))),

                Step(nameof(SetupWizardViewModel.IsBankStep),
                    BoundEntry(nameof(SetupWizardViewModel.BankName)),
                    BoundEntry(nameof(SetupWizardViewModel.BankAccountNumber)),
                    BoundEntry(nameof(SetupWizardViewModel.BankUsername)),
                    BoundEntry(nameof(SetupWizardViewModel.BankPassword)),
                    BoundEntry(nameof(SetupWizardViewModel.BankWebsite)),
                    BoundEntry(nameof(SetupWizardViewModel.BankAccessNotes))),

                Step(nameof(SetupWizardViewModel.IsUtilitiesStep),
                    BoundEntry(nameof(SetupWizardViewModel.ElectricAccount)),
                    BoundEntry(nameof(SetupWizardViewModel.ElectricAccessCode)),
                    BoundEntry(nameof(SetupWizardViewModel.ElectricWebsite)),
                    BoundEntry(nameof(SetupWizardViewModel.WaterAccount)),
                    BoundEntry(nameof(SetupWizardViewModel.WaterAccessCode)),
                    BoundEntry(nameof(SetupWizardViewModel.WaterWebsite)))
            }
        };
    }

    private static Label BoundLabel(string path)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, path);
        return label;
    }

    private static Entry BoundEntry(string path)
    {
        var entry = new Entry();
        entry.SetBinding(Entry.TextProperty, path, BindingMode.TwoWay);
        return entry;
    }

    private static VerticalStackLayout Step(string visiblePath, params View[] children)
    {
        var step = new VerticalStackLayout();
        // Only the step whose flag is true shows; all steps stay built and bound.
        step.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
        foreach (var child in children)
        {
            step.Children.Add(child);
        }
        return step;
    }
}
