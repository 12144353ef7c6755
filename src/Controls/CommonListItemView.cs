/*
 * Builds a two-line list row in code: a bold title label over a smaller grey subtitle label, each
 * bound to one of the view's own bindable properties.
 */
namespace LeftForYou.Controls;

/// <summary>A list row's title with a muted line under it.</summary>
public sealed class CommonListItemView : ContentView
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(CommonListItemView), string.Empty);

    public static readonly BindableProperty SubtitleProperty =
        BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(CommonListItemView), string.Empty);

    public CommonListItemView()
    {
        var title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
        // The binding's source is the view itself, so the labels follow Title and Subtitle
        // whatever the row's BindingContext is; both properties default to an empty string.
        title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
        var subtitle = new Label { FontSize = 14, TextColor = Color.FromArgb("#5F6B63") };
        subtitle.SetBinding(Label.TextProperty, new Binding(nameof(Subtitle), source: this));
        Content = new VerticalStackLayout { Spacing = 2, Children = { title, subtitle } };
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }
}
