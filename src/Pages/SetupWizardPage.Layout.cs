/*
 * Builds the setup wizard's page in code. Every step is laid out at once as a stack whose
 * visibility is bound to one of the view model's step flags, with shared back, next and skip
 * buttons below. Finishing the wizard pops the page.
 */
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

    /// <summary>
    /// The bindings here name view-model paths only, and they resolve once the constructor sets
    /// BindingContext to the view model.
    /// </summary>
    private void InitializeComponent()
    {
        var startButton = new Button { Text = "Start" };
        startButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.StartWizardCommand));

        var skipButton = new Button { Text = "Skip setup" };
        skipButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.SkipWizardCommand));

        var backButton = new Button { Text = "Back" };
        backButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.BackCommand));
        backButton.SetBinding(VisualElement.IsVisibleProperty, nameof(SetupWizardViewModel.ShowBack));

        var nextButton = new Button();
        nextButton.SetBinding(Button.TextProperty, nameof(SetupWizardViewModel.NextButtonText));
        nextButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.NextCommand));
        nextButton.SetBinding(VisualElement.IsVisibleProperty, nameof(SetupWizardViewModel.ShowStepNav));

        var skipStepButton = new Button { Text = "Skip" };
        skipStepButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.SkipRemainingCommand));
        skipStepButton.SetBinding(VisualElement.IsVisibleProperty, nameof(SetupWizardViewModel.ShowSkipRemaining));

        // Next on the done step raises WizardFinished.
        var finishButton = new Button { Text = "Go to Home" };
        finishButton.SetBinding(Button.CommandProperty, nameof(SetupWizardViewModel.NextCommand));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                BoundLabel(nameof(SetupWizardViewModel.ProgressText)),

                Step(nameof(SetupWizardViewModel.IsChoiceStep),
                    new Label { Text = "Set up your guide now, or skip and fill it in later." },
                    startButton,
                    skipButton),

                Step(nameof(SetupWizardViewModel.IsPrivacyStep),
                    BoundLabel(nameof(SetupWizardViewModel.PrivacyNoUploadText))),

                Step(nameof(SetupWizardViewModel.IsNamesStep),
                    BoundEntry(nameof(SetupWizardViewModel.RecipientName), "Who is this guide for?"),
                    BoundEntry(nameof(SetupWizardViewModel.AuthorName), "Your name")),

                Step(nameof(SetupWizardViewModel.IsEmailStep),
                    BoundLabel(nameof(SetupWizardViewModel.EmailWhyText)),
                    BoundEntry(nameof(SetupWizardViewModel.EmailAddress), "Email address"),
                    BoundEntry(nameof(SetupWizardViewModel.EmailPassword), "Email password"),
                    BoundEntry(nameof(SetupWizardViewModel.EmailWebsite), "Email website"),
                    BoundEntry(nameof(SetupWizardViewModel.EmailAccessNotes), "How to get in (notes)")),

                Step(nameof(SetupWizardViewModel.IsPhoneStep),
                    BoundLabel(nameof(SetupWizardViewModel.PhoneWhyText)),
                    BoundEntry(nameof(SetupWizardViewModel.PhoneDeviceName), "Phone (which device)"),
                    BoundEntry(nameof(SetupWizardViewModel.PhonePin), "Phone unlock PIN"),
                    BoundEntry(nameof(SetupWizardViewModel.PhoneAccessNotes), "How to get in (notes)")),

                Step(nameof(SetupWizardViewModel.IsAuthenticatorStep),
                    BoundLabel(nameof(SetupWizardViewModel.AuthenticatorWhyText)),
                    BoundLabel(nameof(SetupWizardViewModel.AuthenticatorHowText)),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorAppName), "Authenticator app"),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorDevice), "Device it is on"),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorPin), "Its PIN"),
                    BoundEntry(nameof(SetupWizardViewModel.AuthenticatorAccessNotes), "How to get in (notes)")),

                Step(nameof(SetupWizardViewModel.IsBankStep),
                    BoundEntry(nameof(SetupWizardViewModel.BankName), "Bank name"),
                    BoundEntry(nameof(SetupWizardViewModel.BankAccountNumber), "Account number"),
                    BoundEntry(nameof(SetupWizardViewModel.BankUsername), "Online banking username"),
                    BoundEntry(nameof(SetupWizardViewModel.BankPassword), "Online banking password"),
                    BoundEntry(nameof(SetupWizardViewModel.BankWebsite), "Bank website"),
                    BoundEntry(nameof(SetupWizardViewModel.BankAccessNotes), "How to get in (notes)")),

                Step(nameof(SetupWizardViewModel.IsUtilitiesStep),
                    BoundEntry(nameof(SetupWizardViewModel.ElectricAccount), "Electric account"),
                    BoundEntry(nameof(SetupWizardViewModel.ElectricAccessCode), "Electric password or code"),
                    BoundEntry(nameof(SetupWizardViewModel.ElectricWebsite), "Electric website"),
                    BoundEntry(nameof(SetupWizardViewModel.WaterAccount), "Water account"),
                    BoundEntry(nameof(SetupWizardViewModel.WaterAccessCode), "Water password or code"),
                    BoundEntry(nameof(SetupWizardViewModel.WaterWebsite), "Water website"),
                    BoundEntry(nameof(SetupWizardViewModel.GasAccount), "Gas account"),
                    BoundEntry(nameof(SetupWizardViewModel.GasAccessCode), "Gas password or code"),
                    BoundEntry(nameof(SetupWizardViewModel.GasWebsite), "Gas website"),
                    BoundEntry(nameof(SetupWizardViewModel.InternetAccount), "Internet account"),
                    BoundEntry(nameof(SetupWizardViewModel.InternetAccessCode), "Internet password or code"),
                    BoundEntry(nameof(SetupWizardViewModel.InternetWebsite), "Internet website")),

                Step(nameof(SetupWizardViewModel.IsDoneStep),
                    new Label { Text = "Your guide is set up. You can change all of it later." },
                    finishButton),

                new HorizontalStackLayout { backButton, nextButton, skipStepButton }
            }
        };
    }

    private static Label BoundLabel(string path)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, path);
        return label;
    }

    private static Entry BoundEntry(string path, string placeholder)
    {
        var entry = new Entry { Placeholder = placeholder };
        // Two-way, so whatever is typed is written back into the view model property.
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
