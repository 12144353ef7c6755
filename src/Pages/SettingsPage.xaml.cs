/*
 * Builds the settings screen in code as a scrolling stack of labelled sections under a navigation
 * strip. Its entries, pickers and buttons bind by path to the page's binding context, while the
 * language picker binds to the shared localization service. Small helpers create translated or
 * bound labels, bound entries and command buttons, and take their styles from application
 * resources.
 */
using LeftForYou.Controls;
using LeftForYou.Services;
using LeftForYou.ViewModels;
using LeftForYou.Markup;
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace LeftForYou.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SettingsPage : ContentPage
{
    public SettingsPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        Style = Resource<Style>("PageStyle");
        SetBinding(TitleProperty, Translate("Nav_Settings"));

        var stack = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            Spacing = 4
        };

        // Language
        var languageLabel = TranslatedLabel("Settings_Language", "SectionLabel");
        languageLabel.Margin = new Thickness(0);
        stack.Children.Add(languageLabel);
        stack.Children.Add(TranslatedLabel("Settings_LanguageHelp", "MutedLabel"));

        var languagePicker = new Picker();
        languagePicker.SetBinding(Picker.TitleProperty, Translate("Settings_LanguagePicker"));
        languagePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("NativeNames", source: LocalizationService.Instance));
        languagePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedNativeName", source: LocalizationService.Instance));
        stack.Children.Add(languagePicker);

        // This guide
        stack.Children.Add(TranslatedLabel("Settings_ThisGuide", "SectionLabel"));
        stack.Children.Add(TranslatedLabel("Settings_Recipient", "FieldLabel"));
        stack.Children.Add(BoundEntry("RecipientName"));
        stack.Children.Add(TranslatedLabel("Settings_Author", "FieldLabel"));
        stack.Children.Add(BoundEntry("AuthorName"));
        stack.Children.Add(TranslatedLabel("Settings_HomeTitle", "FieldLabel"));
        stack.Children.Add(BoundEntry("WelcomeTitle"));
        stack.Children.Add(TranslatedLabel("Settings_HomeTitleHelp", "MutedLabel"));
        stack.Children.Add(TranslatedLabel("Settings_Letter", "FieldLabel"));

        var letterEditor = new Editor { HeightRequest = 140 };
        letterEditor.SetBinding(Editor.TextProperty, new Binding("WelcomeMessage"));
        stack.Children.Add(letterEditor);

        var saveLetterButton = CommandButton(Translate("Settings_SaveLetter"), "SaveProfileCommand", "LinkButton");
        saveLetterButton.Margin = new Thickness(0, 12, 0, 0);
        stack.Children.Add(saveLetterButton);

        // Phone numbers
        stack.Children.Add(TranslatedLabel("Settings_PhoneNumbers", "SectionLabel"));
        stack.Children.Add(TranslatedLabel("Settings_PhoneHelp", "MutedLabel"));

        var countryPicker = new Picker();
        countryPicker.SetBinding(Picker.TitleProperty, Translate("Settings_Country"));
        countryPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("PhoneRegionNames"));
        countryPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedPhoneRegionName"));
        stack.Children.Add(countryPicker);

        var contactsButton = CommandButton(Translate("Settings_PeopleToCall"), "OpenContactsCommand", "QuietButton");
        contactsButton.Margin = new Thickness(0, 8, 0, 0);
        stack.Children.Add(contactsButton);
        stack.Children.Add(CommandButton(Translate("Settings_AccountCategories"), "OpenCategoriesCommand", "QuietButton"));
        stack.Children.Add(CommandButton(new Binding("EditingLockButtonText"), "ToggleEditingLockCommand", "QuietButton"));

        // Unlock code
        stack.Children.Add(TranslatedLabel("Settings_UnlockCode", "SectionLabel"));
        stack.Children.Add(TranslatedLabel("Settings_UnlockHelp", "MutedLabel"));
        stack.Children.Add(TranslatedLabel("Settings_Hint", "FieldLabel"));
        stack.Children.Add(BoundEntry("UnlockHint"));
        stack.Children.Add(TranslatedLabel("Settings_NewCode", "FieldLabel"));

        var newCodeEntry = BoundEntry("NewUnlockCode");
        newCodeEntry.IsPassword = true;
        stack.Children.Add(newCodeEntry);
        stack.Children.Add(TranslatedLabel("Settings_TypeAgain", "FieldLabel"));

        var confirmCodeEntry = BoundEntry("ConfirmUnlockCode");
        confirmCodeEntry.IsPassword = true;
        stack.Children.Add(confirmCodeEntry);

        var changeCodeButton = CommandButton(Translate("Settings_ChangeCode"), "ChangeUnlockCodeCommand", "QuietButton");
        changeCodeButton.Margin = new Thickness(0, 12, 0, 0);
        stack.Children.Add(changeCodeButton);

        // This install
        stack.Children.Add(TranslatedLabel("Settings_ThisInstall", "SectionLabel"));
        stack.Children.Add(BoundLabel("InstallIdHelpText", "MutedLabel"));
        stack.Children.Add(TranslatedLabel("Settings_InstallId", "FieldLabel"));

        var installIdEntry = BoundEntry("InstallIdText");
        installIdEntry.Placeholder = "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx";
        installIdEntry.SetBinding(Entry.ReturnCommandProperty, new Binding("ApplyInstallIdCommand"));
        installIdEntry.Unfocused += OnInstallIdUnfocused;
        stack.Children.Add(installIdEntry);

        var useInstallIdButton = CommandButton(Translate("Settings_UseInstallId"), "ApplyInstallIdCommand", "QuietButton");
        useInstallIdButton.SetBinding(IsEnabledProperty, NotBusyBinding());
        stack.Children.Add(useInstallIdButton);
        stack.Children.Add(CommandButton(Translate("Settings_CopyInstallId"), "CopyInstallIdCommand", "QuietButton"));

        // Cloud backup
        stack.Children.Add(TranslatedLabel("Settings_CloudBackup", "SectionLabel"));
        stack.Children.Add(BoundLabel("CloudBackupHelpText", "MutedLabel"));

        var cloudStatusLabel = BoundLabel("CloudStatusText", "MutedLabel");
        cloudStatusLabel.Margin = new Thickness(0, 8, 0, 0);
        stack.Children.Add(cloudStatusLabel);

        var backupButton = CommandButton(Translate("Settings_BackupThisGuide"), "BackupToCloudCommand", "LinkButton");
        backupButton.SetBinding(IsEnabledProperty, NotBusyBinding());
        backupButton.Margin = new Thickness(0, 12, 0, 0);
        stack.Children.Add(backupButton);

        var restoreButton = CommandButton(Translate("Settings_RestoreFromBackup"), "RestoreFromCloudCommand", "QuietButton");
        restoreButton.SetBinding(IsEnabledProperty, NotBusyBinding());
        restoreButton.Margin = new Thickness(0, 8, 0, 0);
        stack.Children.Add(restoreButton);

        // Erase
        stack.Children.Add(TranslatedLabel("Settings_EraseSection", "SectionLabel"));
        stack.Children.Add(TranslatedLabel("Settings_EraseHelp", "MutedLabel"));

        var eraseButton = CommandButton(Translate("Settings_EraseButton"), "EraseLocalGuideCommand", "DangerButton");
        eraseButton.SetBinding(IsEnabledProperty, NotBusyBinding());
        eraseButton.Margin = new Thickness(0, 12, 0, 24);
        stack.Children.Add(eraseButton);

        stack.Children.Add(new FeedbackFormView());

        var scroll = new ScrollView { Content = stack };
        Grid.SetRow(scroll, 1);

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        grid.Children.Add(new MainNavStrip());
        grid.Children.Add(scroll);

        Content = grid;
    }

    /// <summary>
    /// Requires Application.Current to exist and to hold this key with the right type when the page
    /// is built; otherwise building the page fails.
    /// </summary>
    private static T Resource<T>(string key) => (T)Application.Current!.Resources[key];

    private static BindingBase Translate(string key) =>
        new TranslateExtension { Key = key }.ProvideValue(null!);

    /// <summary>
    /// Through the "Invert" converter, buttons given this binding are disabled while IsBusy is
    /// true.
    /// </summary>
    private static Binding NotBusyBinding() =>
        new Binding("IsBusy", converter: Resource<IValueConverter>("Invert"));

    private static Label TranslatedLabel(string key, string styleKey)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, Translate(key));
        label.Style = Resource<Style>(styleKey);
        return label;
    }

    private static Label BoundLabel(string path, string styleKey)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, new Binding(path));
        label.Style = Resource<Style>(styleKey);
        return label;
    }

    private static Entry BoundEntry(string path)
    {
        var entry = new Entry();
        entry.SetBinding(Entry.TextProperty, new Binding(path));
        return entry;
    }

    private static Button CommandButton(BindingBase text, string commandPath, string styleKey)
    {
        var button = new Button();
        button.SetBinding(Button.TextProperty, text);
        button.SetBinding(Button.CommandProperty, new Binding(commandPath));
        button.Style = Resource<Style>(styleKey);
        return button;
    }
}
