/*
 * On desktop, builds a cream horizontal strip of six icon-only buttons. Each button is tied to a
 * section name, a pair of icon files and a GuideNavigation delegate. AddButton records every
 * button in _buttons, and ApplyCurrentHighlight compares each recorded section with
 * GuideNavigation.CurrentSection to swap the background and icon. The constructor highlights once
 * after every button exists; nothing here re-highlights on navigation, so callers must call
 * ApplyCurrentHighlight again.
 */
using LeftForYou.Services;

namespace LeftForYou.Controls;

public sealed class MainNavStrip : ContentView
{
    private static readonly Color Cream = Color.FromArgb("#F4EFE4");
    private static readonly Color MainGreen = Color.FromArgb("#3D5A45");

    /// <summary>
    /// Each entry keeps the section key, the button, its image and both icon file names, so
    /// highlighting can restyle a button without rebuilding it.
    /// </summary>
    private readonly List<(string Section, Border Button, Image Image, string Icon, string IconOn)> _buttons = new();

    public MainNavStrip()
    {
        IsVisible = DesktopShell.IsDesktop;
        // Off desktop the control stays hidden with no content and an empty _buttons list, so
        // ApplyCurrentHighlight loops over nothing.
        if (!IsVisible)
            return;

        var row = new HorizontalStackLayout
        {
            Spacing = 8,
            Padding = new Thickness(12, 10)
        };

        AddButton(row, "Home", "Nav_Home",
            "nav_home.png", "nav_home_on.png", GuideNavigation.HomeAsync);
        AddButton(row, "Steps", "Nav_Steps",
            "nav_steps.png", "nav_steps_on.png", GuideNavigation.StepsAsync);
        AddButton(row, "Accounts", "Nav_Accounts",
            "nav_accounts.png", "nav_accounts_on.png", GuideNavigation.AccountsAsync);
        AddButton(row, "Contacts", "Nav_Contacts",
            "nav_contacts.png", "nav_contacts_on.png", GuideNavigation.ContactsAsync);
        AddButton(row, "Files", "Nav_Files",
            "nav_files.png", "nav_files_on.png", GuideNavigation.FilesAsync);
        AddButton(row, "Settings", "Nav_Settings",
            "nav_settings.png", "nav_settings_on.png", GuideNavigation.SettingsAsync);

        // Buttons start with the cream background and inactive icon, so this call is what marks
        // the current section on first display.
        ApplyCurrentHighlight();

        Content = new Border
        {
            BackgroundColor = Cream,
            StrokeThickness = 0,
            Padding = 0,
            Content = row
        };
    }

    public void ApplyCurrentHighlight()
    {
        var current = GuideNavigation.CurrentSection();
        foreach (var entry in _buttons)
        {
            // The comparison is exact and case-sensitive: "Home" matches only "Home". If the
            // current section matches no entry, every button shows as inactive.
            var active = string.Equals(entry.Section, current, StringComparison.Ordinal);
            entry.Button.BackgroundColor = active ? MainGreen : Cream;
            entry.Image.Source = active ? entry.IconOn : entry.Icon;
        }
    }

    private void AddButton(HorizontalStackLayout row, string section, string labelKey,
        string icon, string iconOn, Func<Task> navigate)
    {
        var image = new Image
        {
            Source = icon,
            WidthRequest = 28,
            HeightRequest = 28,
            Aspect = Aspect.AspectFit
        };
        var border = new Border
        {
            BackgroundColor = Cream,
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = 8
            },
            Padding = 10,
            Content = image,
            WidthRequest = 48,
            HeightRequest = 48
        };
        // The label is the only text on an icon-only button, so it feeds both screen readers and
        // the tooltip; both are bound so they are read again when the language changes.
        border.SetBinding(SemanticProperties.DescriptionProperty, new Binding($"[{labelKey}]", source: LocalizationService.Instance));
        border.SetBinding(ToolTipProperties.TextProperty, new Binding($"[{labelKey}]", source: LocalizationService.Instance));
        // The button is a Border, so a tap gesture runs the section's navigation delegate instead
        // of a Click handler.
        border.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () => await navigate())
        });
        // Entries are added in the same order as the visual row.
        _buttons.Add((section, border, image, icon, iconOn));
        row.Add(border);
    }
}
