/*
 * Shows a step's body text and, when links are enabled, adds a button for each URL found in it and
 * lets a tap on the label open the first URL. Setting either Body or LinksEnabled rebuilds the
 * view from the current values of both.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace LeftForYou.Controls;

public partial class StepBodyView : ContentView
{
    public StepBodyView()
    {
        InitializeComponent();
    }

    public static readonly BindableProperty BodyProperty = BindableProperty.Create(
        nameof(Body),
        typeof(string),
        typeof(StepBodyView),
        default(string),
        propertyChanged: OnBodyChanged
    );

    public string Body
    {
        set => SetValue(BodyProperty, value);
    }

    public static readonly BindableProperty LinksEnabledProperty = BindableProperty.Create(
        nameof(LinksEnabled),
        typeof(bool),
        typeof(StepBodyView),
        true,
        propertyChanged: OnBodyChanged
    );

    /// <summary>When false, URLs in the body are rendered as plain text (non-blue, non-clickable).</summary>
    public bool LinksEnabled
    {
        set => SetValue(LinksEnabledProperty, value);
    }

    static void OnBodyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        ((StepBodyView)bindable).Rebuild();
    }

    void Rebuild()
    {
        var body = (string?)GetValue(BodyProperty);
        BodyLabel.Text = body ?? "";
        // Everything from the previous rebuild is removed first, so repeated changes don't pile up
        // buttons or tap handlers.
        LinkRow.Children.Clear();
        BodyLabel.GestureRecognizers.Clear();
        BodyLabel.TextDecorations = TextDecorations.None;
        BodyLabel.TextColor = AppTheme.CardLabel;
        // With links off, the method stops after this reset, leaving plain text and no buttons.
        if (!(bool)GetValue(LinksEnabledProperty)) return;
        var urls = StepBodyText.UrlsInBody(body);
        var first = urls.FirstOrDefault();
        // Any URL at all makes the whole label blue and underlined, not just the URL's own text.
        BodyLabel.TextDecorations = string.IsNullOrEmpty(first)
            ? TextDecorations.None
            : TextDecorations.Underline;
        BodyLabel.TextColor = string.IsNullOrEmpty(first)
            ? AppTheme.CardLabel
            : Color.FromArgb("#1565C0");

        foreach (var link in urls)
        {
            var linkButton = new Button { Text = link };
            linkButton.Clicked += async (_, _) => await ExternalUrlLauncher.OpenAsync(link);
            LinkRow.Children.Add(linkButton);
        }

        // Attached even when there are no URLs; then first is null and the tap does nothing. With
        // two URLs, two buttons appear and a label tap opens only the first.
        var tapRecognizer = new TapGestureRecognizer();
        tapRecognizer.Tapped += async (_, _) =>
        {
            var url = first?.Trim() ?? "";
            if (url.Length > 0)
                await ExternalUrlLauncher.OpenAsync(url);
        };
        BodyLabel.GestureRecognizers.Add(tapRecognizer);
    }
}
